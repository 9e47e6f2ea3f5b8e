CREATE TABLE [ConfigurationItems] (
	[Id] [int] NOT NULL PRIMARY KEY,
	[Name] [nvarchar](256) NOT NULL,
	[Value] [ntext] NULL
)
GO
CREATE TABLE [FileSet_Tasks] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Compress] [bit] NOT NULL,
	[Passphrase] [nvarchar](512) NULL,
	[Template] [nvarchar](1024) NULL,
	[RescanPeriod] [int] NOT NULL,
	[RescanPeriodType] [int] NOT NULL,
	[ExpireAfterDays] [int] NOT NULL
)
GO
CREATE TABLE [FileSet_Files] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[TaskId] [int] NOT NULL,
	[EntityType] [int] NOT NULL,
	[LastModified] [datetime] NOT NULL,
	[FileSize] [bigint] NOT NULL,
	[Name] [nvarchar](1024) NOT NULL,
	[Path] [nvarchar](4000) NOT NULL,
	[ParentId] [int] NOT NULL
)
GO
CREATE TABLE [DownloadTasks] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[OverwriteMode] [int] NOT NULL,
	[SourceAgentId] [uniqueidentifier] NOT NULL,
	[Passphrase] [nvarchar](512) NULL
)
GO
CREATE TABLE [DownloadFilesQueue] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[Size] [bigint] NOT NULL,
	[LastModified] [datetime] NOT NULL,
	[TargetPath] [nvarchar](4000) NOT NULL,
	[StorageId] [int] NOT NULL,
	[BlobId] [nvarchar](1024) NOT NULL,
	[Decompress] [bit] NOT NULL,
	[PassphraseHash] [nvarchar](512) NULL,
	[Attributes] [int] NOT NULL
)
GO
