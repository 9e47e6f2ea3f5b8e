/*
 * Runs one schema upgrade of the agent's SQL Server Compact database inside a single transaction.
 * The schedule table is rebuilt, and each database is linked to each schedule of its instance
 * through a new DatabaseToSchedule table. A new Files table gets one row per distinct file of the
 * old revisions, and Revisions is rebuilt to point at it. The steps must run in the order Execute
 * calls them. The revision storage types and the Revisions identity seed are set only after the
 * schema script has created the new tables and columns, and the stored version is updated last.
 */
using System;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    class UpgraderTo31: BaseUpdater, IOneStepUpgrader
    {
        /// <summary>
        /// Fixed at true for this step; this overrides the BaseUpdater member.
        /// </summary>
        public override bool NeedShrink
        {
            get { return true; }
        }

        public UpgraderTo31(SqlCeConnection conn, int version): base(conn, version)
        {
        }
        /// <summary>
        /// Returns an empty string on success. If any step throws, the whole transaction is rolled
        /// back, so no partial schema change is left behind, and the exception message and stack
        /// trace are returned instead of thrown.
        /// </summary>
        public string Execute()
        {
            using (var t = Connection.BeginTransaction())
            {
                try
                {
                    // Must run first, because the next two steps use the Files table, the
                    // RevStorageType column and the rebuilt Revisions table that this script
                    // creates.
                    UpgradeSchema(t);

                    SetRevStorageTypeForFullRevisions(t);

                    SetIdentity(t);
                    UpdateVersion(t);

                    t.Commit();
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    return ex.Message + "\r\n" + ex.StackTrace;
                }
            }
        }

        /// <summary>
        /// Revisions was refilled with its old Ids under IDENTITY_INSERT, so this moves the
        /// identity seed past the highest copied Id. For example, a max Id of 41 gives IDENTITY(42,
        /// 1).
        /// </summary>
        public void SetIdentity(SqlCeTransaction transaction)
        {
            using (var cmd = Connection.CreateCommand())
            {
                cmd.CommandText = @"select max(Id) from Revisions";
                cmd.Transaction = transaction;
                var id = cmd.ExecuteScalar();
                // An empty Revisions table makes max(Id) return DBNull rather than an int, so
                // ident falls back to 0 and the seed becomes 1.
                var ident = id is int ? Convert.ToInt32(id) : 0;
                ident++;
                cmd.CommandText = string.Format("alter table Revisions alter column Id IDENTITY({0}, 1)", ident);
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// The schema script copied every revision with RevStorageType 2. Here the revision with
        /// the lowest Id for each file is marked 1 and the rest keep 2. For example, if file 7 has
        /// revisions 10, 12 and 15, only revision 10 becomes 1. If Files is empty, nothing is
        /// updated.
        /// </summary>
        void SetRevStorageTypeForFullRevisions(SqlCeTransaction transaction)
        {
            List<int> fileIds = new List<int>();
            using (SqlCeCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "select id from Files";
                cmd.Transaction = transaction;

                // The Ids are collected into a list first, and the reader is closed before any
                // UPDATE runs on the same connection.
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        fileIds.Add((int)r["id"]);
                    }
                }
            }

            string script;
            foreach (var id in fileIds)
            {
                script = string.Format(@" 
UPDATE Revisions
SET    RevStorageType = 1
WHERE  ID  IN (SELECT TOP 1 ID
                      FROM   Revisions
                      WHERE  FileId = {0}
                      ORDER  BY id ASC)  ", id);

                ExecuteScript(script, transaction);
            }
        }

        /// <summary>
        /// Takes the old schema to the new one in one script. The script is split on ';' and each
        /// non-empty piece runs as its own command in the transaction, so no statement or literal
        /// in it may contain a semicolon. Inside the script, NeedBackup and NeedUpload are copied
        /// into DatabaseToSchedule before they are dropped from Databases. Files is filled from
        /// Revisions before Revisions is rebuilt to join against it. The Events foreign key is
        /// dropped before the old Revisions table and re-added after the rename.
        /// </summary>
        void UpgradeSchema(SqlCeTransaction transaction)
        {
            // Every old schedule is copied under the name 'Backup Schedule 1' with RevBackupType 1
            // and gets a new identity Id. Each revision keeps its Id and gets RevBackupType 1. Its
            // FileId comes from the file with the same name, database and pass phrase, where two
            // NULL pass phrases count as a match.
            string script = @"
---------------------------------------------------------------------------------------------------
--Schedules
sp_rename 'Schedules', 'Schedules2';

CREATE TABLE [Schedules] (
 [Id]       [int]    IDENTITY(1, 1) NOT NULL,
 [Status]      [int]    NOT NULL CONSTRAINT [DF__Schedules__Status] DEFAULT ((1)),
 [Name]    [nvarchar](256) NOT NULL,
 [StartDate]      [datetime]   NOT NULL,
 [InstanceId]     [int]    NOT NULL,
 [WinAuth]      [bit]    NOT NULL,
 [BackupLogin]     [nvarchar](128),
 [BackupPwd]      [nvarchar](128),
 [BackupRootPath]    [nvarchar](256),
 [CreateSubFolder]    [bit]    NOT NULL,
 [BackupFileTemplate]   [nvarchar](256),
 [Compress]      [bit]    NOT NULL,
 [Encrypt]      [bit]    NOT NULL,
 [CryptoProvider]    [nvarchar](256),
 [CryptoProviderType]   [int]    NOT NULL,
 [CryptoAlgorithmId]    [int]    NOT NULL,
 [HashAlgorithmId]    [int]    NOT NULL,
 [PassPhrase]     [nvarchar](256),
 [Schedule]      [nvarchar](4000),
 [CreateNewStorage]    [int]    NOT NULL,
 [HowManyFilesCanBeStored]  [int]    NOT NULL,
 [RevBackupType]     [tinyint]    NOT NULL
);

insert into Schedules ([InstanceId], [Name], [WinAuth], [BackupLogin], [BackupPwd], [BackupRootPath], [CreateSubFolder], [BackupFileTemplate], [Compress], [Encrypt], [CryptoProvider], [CryptoProviderType], [CryptoAlgorithmId], [HashAlgorithmId], [PassPhrase], [Schedule], [CreateNewStorage], [HowManyFilesCanBeStored], [StartDate], [Status], [RevBackupType])
select [InstanceId],  'Backup Schedule 1', [WinAuth], [BackupLogin], [BackupPwd], [BackupRootPath], [CreateSubFolder], [BackupFileTemplate], [Compress], [Encrypt], [CryptoProvider], [CryptoProviderType], [CryptoAlgorithmId], [HashAlgorithmId], [PassPhrase], [Schedule], [CreateNewStorage], [HowManyFilesCanBeStored], [StartDate], [Status], 1
from Schedules2;

drop table [Schedules2];
ALTER TABLE [Schedules] ADD  CONSTRAINT [PK_Schedules] PRIMARY KEY ([Id]);
ALTER TABLE [Schedules] ADD CONSTRAINT [FK_Schedules_SqlServers] FOREIGN KEY ([InstanceId]) REFERENCES [SqlServers] ([Id]);
---------------------------------------------------------------------------------------------------
--DatabaseToSchedule
CREATE TABLE [DatabaseToSchedule] (
 [DatabaseId] [int]  NOT NULL,
 [ScheduleId] [int]  NOT NULL,
 [NeedBackup] [bit]  NOT NULL,
 [NeedUpload] [bit]  NOT NULL
);

insert into [DatabaseToSchedule] 
select d.Id, sch.Id, d.NeedBackup, d.NeedUpload from Databases d
inner join [Schedules] sch on d.InstanceId = sch.InstanceId;

ALTER TABLE [DatabaseToSchedule] ADD CONSTRAINT [PK_DatabaseToSchedule] PRIMARY KEY ([DatabaseId],[ScheduleId]);
ALTER TABLE [DatabaseToSchedule] ADD CONSTRAINT  [FK_DatabaseToSchedule_Databases] FOREIGN KEY ([DatabaseId]) REFERENCES [Databases] ([Id]);
ALTER TABLE [DatabaseToSchedule] ADD CONSTRAINT  [FK_DatabaseToSchedule_Schedules] FOREIGN KEY ([ScheduleId]) REFERENCES [Schedules] ([Id]);
---------------------------------------------------------------------------------------------------
--Databases
ALTER TABLE [Databases] DROP COLUMN  [NeedBackup];
ALTER TABLE [Databases] DROP COLUMN  [NeedUpload];
---------------------------------------------------------------------------------------------------
--Files
CREATE TABLE [Files] (
 [Id]       [int]    IDENTITY(1, 1) NOT NULL,
 [DatabaseId]     [int]    NOT NULL,
 [FileName]      [nvarchar](256)  NOT NULL,
 [PassPhrase]     [nvarchar](256)  NULL
);
insert into Files (DatabaseId,  FileName, PassPhrase)
select distinct DatabaseId,  FileName, PassPhrase from Revisions;
ALTER TABLE [Files] ADD CONSTRAINT [PK_Files] PRIMARY KEY  ([Id]);
ALTER TABLE [Files] ADD CONSTRAINT [FK_Files_Databases] FOREIGN KEY ([DatabaseId]) REFERENCES [Databases] ([Id]);
---------------------------------------------------------------------------------------------------
--Revisions
--всё таки необходимо пересоздать таблицу с ревизиями
--create temp table tmp_Revisions-----------------------------------------------------------
CREATE TABLE [tmp_Revisions] (
 [Id]       [int]     IDENTITY(1, 1) NOT NULL,
 [Guid]       [uniqueidentifier]  NOT NULL,
 [FileId]      [int]     NOT NULL,
 [DatabaseId]     [int]     NOT NULL,
 [NeedUpload]     [bit]     NOT NULL,
 [BackupStatus]     [tinyint]    NOT NULL,
 [UploadStatus]     [tinyint]    NOT NULL,
 [ValidationStatus]    [tinyint]    NOT NULL,
 [ChecksumEnc]     [bigint]    NOT NULL,
 [ChecksumWasSent]    [bit]     NOT NULL,
 [Online] [bit] NOT NULL,
 [StartCreateTS]     [datetime]    NULL,
 [FinishCreateTS]    [datetime]    NULL,
 [StartUploadTS]     [datetime]    NULL,
 [FinishUploadTS]    [datetime]    NULL,
 [TimeZoneOffset]    [bigint]    NOT NULL,
 [Maker]       [tinyint]    NOT NULL,
 [RevisionSize]     [bigint]    NOT NULL,
 [BackupSize]     [bigint]    NOT NULL,
 [ValidationStatusOnServer]  [tinyint]    NOT NULL,
 [RevBackupType]     [tinyint]    NOT NULL,
 [RevStorageType]    [tinyint]    NOT NULL

);
--SET IDENTITY_INSERT [tmp_Revisions] ON----------------------------------------------
SET IDENTITY_INSERT [tmp_Revisions] ON;
--copy existing data into new table tmp_Revisions-------------------------------------------
INSERT INTO [tmp_Revisions]([Id], [Guid], [FileId], [DatabaseId], [NeedUpload], [BackupStatus], [UploadStatus], [ValidationStatus], [ChecksumEnc], [ChecksumWasSent], [Online], [StartCreateTS], [FinishCreateTS], [StartUploadTS], [FinishUploadTS], [TimeZoneOffset], [Maker], [RevisionSize], [BackupSize], [ValidationStatusOnServer], [RevBackupType], RevStorageType) 
SELECT
 r.[Id],
 r.[Guid],
 f.Id,
 r.[DatabaseId],
 r.[NeedUpload],
 r.[BackupStatus],
 r.[UploadStatus],
 r.[ValidationStatus],
 r.[ChecksumEnc],
 r.[ChecksumWasSent],
 r.[Online],
 r.[StartCreateTS],
 r.[FinishCreateTS],
 r.[StartUploadTS],
 r.[FinishUploadTS],
 r.[TimeZoneOffset],
 r.[Maker],
 r.[RevisionSize],
 r.[BackupSize],
 r.[ValidationStatusOnServer],
 1,
 2
FROM [Revisions] r
inner join Files f on r.[FileName] = f.[FileName] AND r.DatabaseId = f.DatabaseId AND (r.PassPhrase = f.PassPhrase OR (r.PassPhrase IS NULL AND f.PassPhrase IS NULL));
--SET IDENTITY_INSERT [tmp_Revisions] OFF---------------------------------------------
SET IDENTITY_INSERT [tmp_Revisions] OFF;
--Drop foreign key on Revisions
ALTER TABLE [Events] DROP CONSTRAINT [FK_Events_Revisions];
--Drop Revisions
DROP TABLE [Revisions];
--rename
EXEC sp_rename N'tmp_Revisions', N'Revisions';
--dbo.Revisions: add primary key PK_Revisions-----------------------------------------------
ALTER TABLE [Revisions] ADD CONSTRAINT [PK_Revisions] PRIMARY KEY ([Id]);
--dbo.Revisions: add foreign key FK_Revisions_Storages--------------------------------------
ALTER TABLE [Revisions] ADD CONSTRAINT [FK_Revisions_Files] FOREIGN KEY ([FileId]) REFERENCES [Files] ([Id]);
--dbo.Revisions: add foreign key FK_Revisions_Databases-------------------------------------
ALTER TABLE [Revisions] ADD CONSTRAINT [FK_Revisions_Databases] FOREIGN KEY ([DatabaseId]) REFERENCES [Databases] ([Id]);
--create FK on revisions
ALTER TABLE [Events] ADD CONSTRAINT [FK_Events_Revisions] FOREIGN KEY ([RevisionId]) REFERENCES [Revisions]([Id]) ON DELETE NO ACTION ON UPDATE NO ACTION;
";
            // RemoveEmptyEntries drops the empty pieces between adjacent semicolons. The Trim
            // check below also skips the whitespace-only tail after the last ';'.
            var scripts = script.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string s;
            foreach (var scr in scripts)
            {
                s = scr.Trim();
                if (String.IsNullOrEmpty(s)) continue;
                ExecuteScript(s, transaction);
            }
        }
    }
}
