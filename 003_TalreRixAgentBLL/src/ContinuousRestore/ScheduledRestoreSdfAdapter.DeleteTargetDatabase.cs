using System.Data;
using System.Data.SqlServerCe;
using System.Data.Linq;
using System.Linq;
using LinqToSql;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using System.Xml.Serialization;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        public bool DeleteTargetDatabase(int targetDatabaseId)
        {
            bool bWereChanges = false;
            // Zero means no source was found. A target with no linked revision, or one whose
            // revision has a null source, leaves the source tables untouched.
            int iSourceDatabaseId = 0;

            // The lookup runs before the transaction and takes the first revision linked to the
            // target. Its source id then drives the source cleanup inside the transaction.
            var query = (from r in Context.SchRestore_Revisions
                         join r2d in Context.SchRestore_Rev2TargetDbs
                             on r.Id equals r2d.RevisionId
                         where r2d.TargetDatabaseId == targetDatabaseId
                         // really should be distinct or last or single, but we delete all rev2db entries for the target
                         select r
                ).FirstOrDefault();

            if (query != null)
            {
                // we should have zero or one source database ids
                if (query.SourceDatabaseId.HasValue)
                {
                    iSourceDatabaseId = query.SourceDatabaseId.Value;
                }
            }


            // All four deletes share one transaction. Rows that refer to others go first: links,
            // then revisions, then the source, then the target.
            _SettingsSR.Engine.ExecuteInTransaction(transaction =>
                {
                    // remove the rev2target records that point to the database
                    IDbCommand cmd =
                        _SettingsSR.Engine.CreateCommand(transaction,
                        "DELETE FROM SchRestore_Rev2TargetDbs WHERE TargetDatabaseId = @TargetDatabaseId");
                    AddParameter(cmd, "@TargetDatabaseId", targetDatabaseId);
                    cmd.ExecuteNonQuery();

                    // this part will primarily be for cleaning unused scheduled restore db data
                    if (iSourceDatabaseId > 0)
                    {
                        // in the case of scheduled restore, there should only be one or zero per schedule

                        // remove rev records
                        cmd =
                            _SettingsSR.Engine.CreateCommand(transaction,
                            "DELETE FROM SchRestore_Revisions WHERE SourceDatabaseId = @SourceDatabaseId");
                        AddParameter(cmd, "@SourceDatabaseId", iSourceDatabaseId);
                        // Every revision of that source is deleted, not only the ones linked to
                        // this target. This happens before the source row itself is removed.
                        cmd.ExecuteNonQuery();

                        // remove the source db
                        cmd =
                            _SettingsSR.Engine.CreateCommand(transaction,
                            "DELETE FROM SchRestore_SourceDatabases WHERE Id = @SourceDatabaseId");
                        AddParameter(cmd, "@SourceDatabaseId", iSourceDatabaseId);
                        cmd.ExecuteNonQuery();

                    }

                    // delete the target database
                    cmd =
                        _SettingsSR.Engine.CreateCommand(transaction,
                        "DELETE FROM SchRestore_TargetDatabases WHERE Id = @TargetDatabaseId");
                    AddParameter(cmd, "@TargetDatabaseId", targetDatabaseId);
                    // Only the target row decides the result, so this returns false when the
                    // target was already gone, even if link, revision or source rows were deleted
                    // above.
                    bWereChanges = cmd.ExecuteNonQuery() > 0;
                });
            return bWereChanges;
        }

        /// <summary>
        /// The parameter comes from the command's own provider, so the same code serves any
        /// IDbCommand the engine returns.
        /// </summary>
        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            IDbDataParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }
    }
}
