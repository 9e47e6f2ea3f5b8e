CREATE TABLE [ConfigurationItems] (
	[Id] [int] NOT NULL PRIMARY KEY,
	[Name] [nvarchar](256) NOT NULL,
	[Value] [ntext] NULL
)
GO
CREATE TABLE [SchRestore_Tasks] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[SqlServerId] [int] NOT NULL,
	[Parameters] [ntext] NOT NULL,
	[TargetDbNameTemplate] [nvarchar](256) NULL
)
GO
CREATE TABLE [SchRestore_SourceDatabases] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[TaskId] [int] NOT NULL,
	[SqlServerName] [nvarchar](128) NOT NULL,
	[DatabaseName] [nvarchar](128) NOT NULL,
	[CloudDatabaseId] [int] NULL
)
GO
CREATE TABLE [SchRestore_TargetDatabases] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Status] [int] NOT NULL,
	[DateCreated] [datetime] NOT NULL,
	[SqlServerId] [int] NOT NULL,
	[TaskId] [int] NOT NULL,
	[SourceSqlServerName] [nvarchar](128) NOT NULL,
	[SourceDatabaseName] [nvarchar](128) NOT NULL,
	[DatabaseName] [nvarchar](128) NULL,
	[IsActive] [int] NOT NULL,
	[CloudDatabaseId] [int] NULL,
	[Parameters] [ntext] NULL
)
GO
CREATE TABLE [SchRestore_Revisions] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[DownloadStatus] [int] NOT NULL,
	[TaskId] [int] NOT NULL,
	[Guid] [uniqueidentifier] NOT NULL,
	[FileName] [nvarchar](256) NOT NULL,
	[BackupCreationStarted] [datetime] NULL,
	[RevBackupType] [tinyint] NULL,
	[RevStorageType] [tinyint] NULL,
	[RevisionSize] [bigint] NULL,
	[SizeToDownload] [bigint] NULL,
	[SourceDatabaseId] [int] NULL,
	[IsGoingToBeDeleted] [bit] NOT NULL
)
GO
CREATE TABLE [SchRestore_Rev2TargetDbs] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[DateStarted] [datetime] NULL,
	[DateEnded] [datetime] NULL,
	[RestoreStatus] [int] NOT NULL,
	[RevisionId] [int] NOT NULL,
	[TargetDatabaseId] [int] NOT NULL
)
GO
