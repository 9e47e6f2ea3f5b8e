/*
 * Reads and writes the notification settings, a row in NotificationSettings holding the on-success
 * and on-error report options. Apply replaces the stored settings in one transaction by calling
 * Delete and then Insert, which always writes Id 1. Select reads the first row. When asked, it
 * also fills in EmailSettings through the injected EmailSettingsFactory on the same transaction.
 */
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DAL.Factories
{
    public class NotificationSettingsFactory : BaseDbFactory
    {
        /// <summary>
        /// Used only by Select, to load the email settings that go with the notification settings.
        /// </summary>
        private readonly EmailSettingsFactory _EmailSettingsFactory;

        public NotificationSettingsFactory(SyncCeEngine connection, EmailSettingsFactory emailSettingsFactory)
            : base(connection)
        {
            _EmailSettingsFactory = emailSettingsFactory;
        }

        /// <summary>
        /// Delete runs with an empty filter before Insert, inside the same transaction. The order
        /// matters because Insert always uses Id 1.
        /// </summary>
        public void Apply(TransNotificationSettings settings)
        {
            ExecuteInTransaction((oTransaction) =>
                                   {
                                       Delete(string.Empty, oTransaction);
                                       Insert(settings, oTransaction);
                                   });
        }

        /// <summary>
        /// Property names differ from column names: SendSummaryReports goes to SendOnSuccess,
        /// SummaryReportsScheduleXml to ScheduleOnSuccess, and ErrorReportsIncludeWarnings to
        /// ReactToWarnings. ReadSettings maps them back, so the two must change together.
        /// </summary>
        private void Insert(TransNotificationSettings settings, SqlCeTransaction transaction)
        {
            const string cmdText =

 @"
INSERT INTO [NotificationSettings]
    ([Id]
    ,[Status]

    ,[SendOnSuccess]
	,[OnSuccessUseDefaultEmails]
	,[OnSuccessSpecifiedEmailList]
    ,[ScheduleOnSuccess]

    ,[SendOnError]
	,[ReactToWarnings]
	,[OnErrorUseDefaultEmails]
	,[OnErrorSpecifiedEmailList]
)
VALUES
    (@Id
    ,@Status

	,@SendOnSuccess
	,@OnSuccessUseDefaultEmails
	,@OnSuccessSpecifiedEmailList
    ,@ScheduleOnSuccess

    ,@SendOnError
	,@ReactToWarnings
	,@OnErrorUseDefaultEmails
	,@OnErrorSpecifiedEmailList
)
";
            using (IDbCommand cmd = CreateCommand(transaction, cmdText))
            {
                AddParameterWithValue(cmd, "@Id", 1);
                AddParameterWithValue(cmd, "@Status", settings.Status);
                AddParameterWithValue(cmd, "@SendOnSuccess", settings.SendSummaryReports);
                AddParameterWithValue(cmd, "@OnSuccessUseDefaultEmails", settings.SummaryReportsUseDefaultEmails);
                // Null email lists and schedule XML are stored as empty strings, so they read back
                // as empty rather than null.
                AddParameterWithValue(cmd, "@OnSuccessSpecifiedEmailList", settings.SummaryReportsSpecifiedEmailList ?? string.Empty);
                AddParameterWithValue(cmd, "@ScheduleOnSuccess", settings.SummaryReportsScheduleXml ?? string.Empty);
                AddParameterWithValue(cmd, "@SendOnError", settings.SendErrorReports);
                AddParameterWithValue(cmd, "@ReactToWarnings", settings.ErrorReportsIncludeWarnings);
                AddParameterWithValue(cmd, "@OnErrorUseDefaultEmails", settings.ErrorReportsUseDefaultEmails);
                AddParameterWithValue(cmd, "@OnErrorSpecifiedEmailList", settings.ErrorReportsSpecifiedEmailList ?? string.Empty);

                TryExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Returns null when the table has no row, and uses only the first row read when there are
        /// several. EmailSettings stays unset unless extractEmailSettings is true and a row was
        /// found.
        /// </summary>
        public TransNotificationSettings Select(bool extractEmailSettings)
        {
            TransNotificationSettings oSettings = null;

            const string sSql = "SELECT * FROM [NotificationSettings]";

            ExecuteInTransaction(transaction =>
            {

                using (IDbCommand cmd = CreateCommand(transaction, sSql))
                {
                    using (IDataReader reader = TryExecuteReader(cmd))
                    {
                        if (reader.Read())
                        {
                            oSettings = ReadSettings(reader);
                        }
                    }
                }

                if (oSettings != null)
                {
                    if (extractEmailSettings)
                    {
                        // Loaded within the same transaction as the settings row.
                        oSettings.EmailSettings = _EmailSettingsFactory.Select(transaction);
                    }
                }

            });

            return oSettings;
        }

        /// <summary>
        /// Convert.ToString turns a DBNull column into an empty string, while Convert.ToInt32 and
        /// Convert.ToBoolean throw on one, so those columns must hold values.
        /// </summary>
        private TransNotificationSettings ReadSettings(IDataReader reader)
        {
            return new TransNotificationSettings
                    {
                        Status = System.Convert.ToInt32(reader["Status"]),
                        SendSummaryReports = System.Convert.ToBoolean(reader["SendOnSuccess"]),
                        SummaryReportsUseDefaultEmails = System.Convert.ToBoolean(reader["OnSuccessUseDefaultEmails"]),
                        SummaryReportsSpecifiedEmailList = System.Convert.ToString(reader["OnSuccessSpecifiedEmailList"]),
                        SummaryReportsScheduleXml = System.Convert.ToString(reader["ScheduleOnSuccess"]),
                        SendErrorReports = System.Convert.ToBoolean(reader["SendOnError"]),
                        ErrorReportsIncludeWarnings = System.Convert.ToBoolean(reader["ReactToWarnings"]),
                        ErrorReportsUseDefaultEmails = System.Convert.ToBoolean(reader["OnErrorUseDefaultEmails"]),
                        ErrorReportsSpecifiedEmailList = System.Convert.ToString(reader["OnErrorSpecifiedEmailList"])
                    };
        }

        protected override string TableName
        {
            get { return "NotificationSettings"; }
        }
    }
}
