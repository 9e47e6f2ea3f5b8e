/*
 * Reseeds the identity columns of Revisions and Events in one transaction, so that new Ids start
 * just above the largest Id each table already holds, and then records version 2.3. On success it
 * returns an empty string. On failure it rolls back and returns the exception message followed by
 * its stack trace.
 */
using System;
using System.Data.SqlServerCe;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    #region version 2.3
    public class UpgraderTo23_identity_problem : BaseUpdater, IOneStepUpgrader
    {
        public UpgraderTo23_identity_problem(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        public string Execute()
        {
            SqlCeTransaction transaction = Connection.BeginTransaction();

            try
            {
                using (SqlCeCommand command = Connection.CreateCommand())
                {
                    command.CommandText = "select max(Id) from Revisions";
                    object obj = command.ExecuteScalar();
                    // max(Id) on an empty table yields DBNull, not an Int32, so the count falls
                    // back to 0 and the seed becomes 1. For example, a largest Id of 57 gives a
                    // seed of 58.
                    int maxRevke = (obj is Int32) ? Convert.ToInt32(obj) : 0;
                    ++maxRevke;

                    command.CommandText = "select max(Id) from Events";
                    obj = command.ExecuteScalar();
                    int maxEvke = (obj is Int32) ? Convert.ToInt32(obj) : 0;
                    ++maxEvke;

                    // The seed is formatted straight into the DDL, because it comes from an
                    // integer computed above.
                    command.CommandText = string.Format("alter table Revisions alter column Id IDENTITY({0}, 1)", maxRevke);
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();

                    command.CommandText = string.Format("alter table Events alter column Id IDENTITY({0}, 1)", maxEvke);
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();

                    // Called before Commit, so a failed version update also undoes both reseeds.
                    UpdateVersion(transaction);
                }

                transaction.Commit();
                return string.Empty;
            }
            catch (Exception exception)
            {
                transaction.Rollback();
                return exception.Message + "\r\n" + exception.StackTrace;
            }
        }
    }
    #endregion
}
