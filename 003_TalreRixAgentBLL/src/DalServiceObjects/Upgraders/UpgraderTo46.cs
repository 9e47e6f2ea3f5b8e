/*
 * Moves upload state out of Revisions and Schedules into separate upload-location tables, and
 * email settings out of NotificationSettings into a new EmailSettings table. Execute runs, in one
 * transaction, ScriptSet1, then a set-wise copy of revisions whose upload status is 2 or 4, then
 * one parameterized insert per remaining qualifying revision, then ScriptSet2, which drops the old
 * columns. The drops must come last because every earlier step reads those columns. On any
 * exception the transaction rolls back and the prepared error text is returned; success returns an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Crypting;
using System.Data.Common;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
	public class UpgraderTo46: BaseUpdater, IOneStepUpgrader
	{
		private SettingsCrypter _SettingsCrypter = new SettingsCrypter();

		/// <summary>
		/// The first UploadLocations row goes into a freshly created identity table seeded at 1, so
		/// it gets Id 1, the LocationId every later insert here uses. EmailSettings row 1 takes
		/// EmailOnSuccess as the default list; the error path uses the default list when
		/// EmailOnError equals it and otherwise keeps EmailOnError as its own list, while a NULL on
		/// either side leaves the flag 0 and the list NULL. Schedule2UploadLocations gets one row
		/// per distinct group and parameter string, with passphrase attributes only when the
		/// schedule's Encrypt is 0.
		/// </summary>
		private string ScriptSet1 =
@"
INSERT ConfigurationItems VALUES(15, 'Servers and logins', '');
INSERT ConfigurationItems VALUES(16, 'Download revision path template', '');

CREATE TABLE [EmailSettings]
(
	[Id] int PRIMARY KEY,
	[Status] int NOT NULL,
	[DateCreated] datetime NOT NULL,
	[DeliveryMode] int NOT NULL,
	[SmtpSettings] nvarchar(1024) NULL,
	[DefaultEmailList] nvarchar(1024) NULL
);

CREATE TABLE [TaskQueue] (
  [Id] int NOT NULL  IDENTITY (1,1) CONSTRAINT PK_TaskQueue PRIMARY KEY,
  [DateCreated] datetime NOT NULL,
  [Status] int NOT NULL,
  [ResultLog] nvarchar(4000) NULL,
  [DateStarted] datetime NULL,
  [DateFinished] datetime NULL,
  [TaskType] tinyint NOT NULL,
  [RootId] int NOT NULL,
  [CurrentState] nvarchar(4000) NULL,
  [CurrentAction] nvarchar(4000) NOT NULL,
  [PostActions] nvarchar(4000) NULL
);

CREATE TABLE [UploadLocations]
(
	[Id] int NOT NULL  IDENTITY (1, 1) CONSTRAINT PK_UploadLocations PRIMARY KEY,
	[DateCreated] datetime NOT NULL,
	[Status] int NOT NULL,
	[Type] tinyint NOT NULL,
	[Parameters] nvarchar(4000) NOT NULL
);

INSERT UploadLocations
	(DateCreated, Status, Type, Parameters)
VALUES
	(getdate(), 1, 1, '');

CREATE TABLE [Revision2UploadLocations]
(
	[Id] int NOT NULL IDENTITY (1, 1) CONSTRAINT PK_Revision2UploadLocations PRIMARY KEY,
	[DateCreated] datetime NOT NULL,
	[Status] int NOT NULL,
	RevisionId int NOT NULL,
	[LocationId] int NOT NULL,
	[StartUploadTS] datetime,
	[FinishUploadTS] datetime,
	[Online] bit not null,
	[ChecksumWasSent] bit NOT NULL,
	[ValidationStatusOnServer] tinyint NOT NULL,
	[CloudExpirationDate] datetime NULL,
	[XmlParameters] nvarchar(4000) NOT NULL,
	CONSTRAINT FK_r2l_Revisions FOREIGN KEY ([RevisionId]) REFERENCES [Revisions]([Id])
);

CREATE INDEX [IX_Revision2UploadLocations_RevisionId] ON [Revision2UploadLocations] ([RevisionId] ASC);

CREATE TABLE [Schedule2UploadLocations]
(
	[Id] int NOT NULL  IDENTITY (1, 1) CONSTRAINT PK_Schedule2UploadLocations PRIMARY KEY,
	[DateCreated] datetime NOT NULL,
	[Status] int NOT NULL,
	[GroupId] int NOT NULL,
	[LocationId] int NOT NULL,
	[Parameters] nvarchar(4000) NOT NULL,
	CONSTRAINT FK_sh2l_Locations FOREIGN KEY ([LocationId]) REFERENCES [UploadLocations]([Id])
);

CREATE TABLE [LargeTexts]
(
	[Id] int IDENTITY (1, 1) CONSTRAINT PK_LargeTexts PRIMARY KEY,
	[Hash] int NOT NULL UNIQUE,
	[Type] tinyint NOT NULL,
	[Value] ntext NOT NULL
);

INSERT EmailSettings
SELECT
	  1 as [Id]
	, 1 as [Status]
	, getdate() as [DateCreated]
	, [DeliveryMode]
	, [SmtpSettings]
	, [EmailOnSuccess] as [DefaultEmailList]
FROM NotificationSettings;

ALTER TABLE [Schedules] ADD COLUMN [UseDeduplication] bit NOT NULL DEFAULT 0;
ALTER TABLE [Schedules] ALTER COLUMN [UseDeduplication] DROP DEFAULT;

ALTER TABLE NotificationSettings ADD COLUMN OnSuccessUseDefaultEmails bit NOT NULL default 1;
ALTER TABLE NotificationSettings ALTER COLUMN OnSuccessUseDefaultEmails drop default;
ALTER TABLE NotificationSettings ADD COLUMN OnSuccessSpecifiedEmailList nvarchar(256) NULL;
ALTER TABLE NotificationSettings ADD COLUMN OnErrorUseDefaultEmails bit NOT NULL default 0;
ALTER TABLE NotificationSettings ALTER COLUMN OnErrorUseDefaultEmails drop default;
ALTER TABLE NotificationSettings ADD COLUMN OnErrorSpecifiedEmailList nvarchar(256) NULL;

UPDATE NotificationSettings
SET
	OnErrorUseDefaultEmails = CASE WHEN EmailOnSuccess = EmailOnError THEN 1 ELSE 0 END,
	OnErrorSpecifiedEmailList = CASE WHEN EmailOnSuccess <> EmailOnError THEN EmailOnError ELSE NULL END;

INSERT [Schedule2UploadLocations]
(
	[DateCreated],
	[Status],
	[GroupId],
	[LocationId],
	[Parameters]
)
SELECT distinct
	getdate() as DateCreated,
	1 as [Status],
	sch.[GroupId],
	1 as [LocationId],
	'<root expirationPeriod=''' + convert(nvarchar(5), sch.CloudExpirationPeriodInDays) + '''' +
	case when sch.Encrypt = 0 then ' encryptOnFly=''1'' passphrase2=''' + sch.Passphrase + ''' ' else '' end + '/>'
	as [Parameters]
FROM Schedules sch
inner join DatabaseToSchedule d2sch on d2sch.GroupId = sch.GroupId and d2sch.NeedUpload = 1;
";

		/// <summary>
		/// Copies revisions with UploadStatus 2 or 4 with empty XmlParameters, taking DateCreated
		/// from StartCreateTS or the current date when it is NULL; revisions with BackupStatus 3 or
		/// without NeedUpload are left out.
		/// </summary>
		private string Script_UpdateUploadedRevisions =
@"
INSERT [Revision2UploadLocations]
(
	[DateCreated],
	[Status],
	RevisionId,
	[LocationId],
	[StartUploadTS],
	[FinishUploadTS],
	[Online],
	[ChecksumWasSent],
	[ValidationStatusOnServer],
	[CloudExpirationDate],
	[XmlParameters]
)
SELECT
	COALESCE(r.[StartCreateTS], getdate()) as DateCreated,
	r.[UploadStatus],
	r.Id as RevisionId,
	1,
	r.[StartUploadTS],
	r.[FinishUploadTS],
	1 as [Online],
	r.[ChecksumWasSent],
	r.[ValidationStatusOnServer],
	r.[CloudExpirationDate],
	'' as [XmlParameters]
FROM Revisions r
WHERE
		r.NeedUpload = 1
	and	r.BackupStatus <> 3
	and	r.UploadStatus in (2, 4)
ORDER BY r.Id
";

		/// <summary>
		/// Drops the upload and email columns the earlier steps read from, and adds
		/// Revisions.DbFilesHash with the add-default-then-drop-default pattern so existing rows
		/// get 0.
		/// </summary>
		private string ScriptSet2 =
@"
ALTER TABLE [Schedules] DROP COLUMN [CloudExpirationPeriodInDays];

ALTER TABLE DatabaseToSchedule DROP COLUMN [NeedUpload];

ALTER TABLE Revisions DROP COLUMN NeedUpload;
ALTER TABLE Revisions DROP COLUMN UploadStatus;
ALTER TABLE Revisions DROP COLUMN ChecksumWasSent;
ALTER TABLE Revisions DROP COLUMN StartUploadTS;
ALTER TABLE Revisions DROP COLUMN FinishUploadTS;
ALTER TABLE Revisions DROP COLUMN ValidationStatusOnServer;
ALTER TABLE Revisions DROP COLUMN CloudExpirationDate;
ALTER TABLE Revisions ADD COLUMN [DbFilesHash] int NOT NULL DEFAULT 0;
ALTER TABLE Revisions ALTER COLUMN [DbFilesHash] DROP DEFAULT;

ALTER TABLE NotificationSettings DROP COLUMN DeliveryMode;
ALTER TABLE NotificationSettings DROP COLUMN SmtpSettings;
ALTER TABLE NotificationSettings DROP COLUMN EmailOnSuccess;
ALTER TABLE NotificationSettings DROP COLUMN EmailOnError;
";

		/// <summary>
		/// Selects the complement of Script_UpdateUploadedRevisions, UploadStatus outside 2 and 4,
		/// joined on Maker = GroupId, so only revisions whose maker group has a schedule with
		/// RevBackupType 1 are picked up; the schedule columns feed each row's XmlParameters.
		/// </summary>
		private string Script_GetUploadingRevisions =
@"
select
	r.Id as RevisionId,
	r.UploadStatus,
	r.StartCreateTS,
	r.StartUploadTS,
	r.FinishUploadTS,
	r.ChecksumWasSent,
	r.ValidationStatusOnServer,
	r.CloudExpirationDate,
	sch.Encrypt,
	sch.CloudExpirationPeriodInDays,
	sch.PassPhrase
from Revisions r
inner join Schedules sch on r.Maker = sch.GroupId and sch.RevBackupType = 1
where
		r.NeedUpload = 1
	and	r.BackupStatus <> 3
	and	r.UploadStatus not in (2, 4)
order by r.Id
";

		public UpgraderTo46(SqlCeConnection conn, int newVersion): base(conn, newVersion)
		{

		}

		public string Execute()
		{
			string sResult = string.Empty;
			using (SqlCeTransaction transaction = Connection.BeginTransaction())
			{
				try
				{
					// ScriptSet1 must run before the revision copies, which reference the new
					// Revision2UploadLocations table and LocationId 1.
					ExecuteScriptSet(ScriptSet1, transaction);
					ExecuteScriptSet(Script_UpdateUploadedRevisions, transaction);

					UpdateUploadingRevisions(transaction);

					ExecuteScriptSet(ScriptSet2, transaction);
					UpdateVersion(transaction);
					transaction.Commit();
				}
				catch (Exception ex)
				{
					// Errors are returned, not rethrown, so the caller gets a non-empty string and
					// the database keeps its pre-upgrade state.
					sResult = ErrorManager.PrepareErrorText(ex, string.Empty);
					transaction.Rollback();
				}
			}
			return sResult;
		}

		/// <summary>
		/// Works in two phases: every qualifying row is turned into a SqlQueryPart while the reader
		/// is open, and only after the reader is disposed are the inserts executed, each with its
		/// own command.
		/// </summary>
		private void UpdateUploadingRevisions(SqlCeTransaction transaction)
		{
			// 1. extract data
			List<SqlQueryPart> alParts = new List<SqlQueryPart>();
			using (SqlCeCommand dataCmd = Connection.CreateCommand())
			{
				dataCmd.Transaction = transaction;
				dataCmd.CommandText = Script_GetUploadingRevisions;
				using (SqlCeDataReader dataReader = dataCmd.ExecuteReader())
				{
					while (dataReader.Read())
					{
						SqlQueryPart qp = GetInsertRevScript(dataReader);
						alParts.Add(qp);
					}
				}
			}

			// 2. perform query
			foreach (SqlQueryPart qp in alParts)
			{
				using (SqlCeCommand qCmd = Connection.CreateCommand())
				{
					qCmd.Transaction = transaction;
					qCmd.CommandText = qp.Text;
					// The values collected by AddParameter are attached to the command to fill the
					// @ placeholders in the INSERT text.
					qp.ApplyParametersToCmd(qCmd);
					qCmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Builds one parameterized INSERT for a revision outside the set-wise copy, with
		/// LocationId and Online fixed at 1.
		/// </summary>
		private SqlQueryPart GetInsertRevScript(SqlCeDataReader dataReader)
		{
			// A NULL StartCreateTS falls back to the local current time, where the set-wise copy
			// uses the database's getdate().
			DateTime dtStartCreateTS = dataReader["StartCreateTS"] is System.DBNull ?
				DateTime.Now : Convert.ToDateTime(dataReader["StartCreateTS"]);

			// prepare parameters
			GalviRenTaskInfo upTaskInfo = new GalviRenTaskInfo();
			upTaskInfo.ExpirationPeriod = Convert.ToInt32(dataReader["CloudExpirationPeriodInDays"]);
			// Encryption on the fly is the inverse of the schedule's Encrypt flag, matching
			// ScriptSet1: Encrypt 0 gives EncryptOnFly true and copies the passphrase, Encrypt 1
			// leaves the passphrase empty.
			upTaskInfo.EncryptOnFly = !Convert.ToBoolean(dataReader["Encrypt"]);
			upTaskInfo.Passphrase = upTaskInfo.EncryptOnFly ? Convert.ToString(dataReader["Passphrase"]) : string.Empty;
			string sXmlParameters = upTaskInfo.ToXml();

			// insert command
			string sql = @"
INSERT [Revision2UploadLocations]
(
	[DateCreated],
	[Status],
	RevisionId,
	[LocationId],
	[StartUploadTS],
	[FinishUploadTS],
	[Online],
	[ChecksumWasSent],
	[ValidationStatusOnServer],
	[CloudExpirationDate],
	[XmlParameters]
)
VALUES
(
	@DateCreated,
	@Status,
	@RevisionId,
	1,
	@StartUploadTS,
	@FinishUploadTS,
	1,
	@ChecksumWasSent,
	@ValidationStatusOnServer,
	@CloudExpirationDate,
	@XmlParameters
)
";
			SqlQueryPart qp = new SqlQueryPart(sql);
			qp.AddParameter("DateCreated", dtStartCreateTS);
			qp.AddParameter("Status", Convert.ToInt32(dataReader["UploadStatus"]));
			qp.AddParameter("RevisionId", Convert.ToInt32(dataReader["RevisionId"]));
			
			// These columns are passed straight from the reader, so a NULL arrives as DBNull
			// rather than being converted.
			qp.AddParameter("StartUploadTS", dataReader["StartUploadTS"]);
			qp.AddParameter("FinishUploadTS", dataReader["FinishUploadTS"]);
			qp.AddParameter("ChecksumWasSent", dataReader["ChecksumWasSent"]);
			qp.AddParameter("ValidationStatusOnServer", dataReader["ValidationStatusOnServer"]);
			qp.AddParameter("CloudExpirationDate", dataReader["CloudExpirationDate"]);

			qp.AddParameter("XmlParameters", sXmlParameters);

			return qp;
		}
	}
}
