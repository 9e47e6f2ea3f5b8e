CREATE TABLE [ConfigurationItems] (
	[Id] [int] NOT NULL PRIMARY KEY,
	[Name] [nvarchar](256) NOT NULL,
	[Value] [ntext] NULL
)
GO
CREATE TABLE [SqlServers] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Status] [int] NOT NULL,
	[DateCreated] [datetime] NOT NULL,
	[Name] [nvarchar](256) NOT NULL,
	[DisplayName] [nvarchar](256) NOT NULL,
	[InstanceName] [nvarchar](128) NOT NULL,
	[WinAuth] [bit] NOT NULL,
	[Login] [nvarchar](512) NULL,
	[Password] [nvarchar](512) NULL,
	[ServerLoginsInfo] [ntext] NULL
)
GO
CREATE TABLE [Databases] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[InstanceId] [int] NOT NULL,
	[Name] [nvarchar](128) NOT NULL,
	[SkipUploadRevisionType] [tinyint] NOT NULL
)
GO
CREATE TABLE [Schedules] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[GroupId] [int] NOT NULL,
	[Status] [int] NOT NULL,
	[Name] [nvarchar](256) NOT NULL,
	[StartDate] [datetime] NOT NULL,
	[LastRunDate] [datetime] NULL,
	[InstanceId] [int] NOT NULL,
	[WinAuth] [bit] NOT NULL,
	[BackupLogin] [nvarchar](512) NULL,
	[BackupPwd] [nvarchar](512) NULL,
	[BackupRootPath] [nvarchar](1024) NULL,
	[CreateSubFolder] [bit] NOT NULL,
	[BackupFileTemplate] [nvarchar](256) NULL,
	[Compress] [bit] NOT NULL,
	[Encrypt] [bit] NOT NULL,
	[UseDeduplication] [bit] NOT NULL,
	[CryptoProvider] [nvarchar](256) NULL,
	[CryptoProviderType] [int] NOT NULL,
	[CryptoAlgorithmId] [int] NOT NULL,
	[HashAlgorithmId] [int] NOT NULL,
	[PassPhrase] [nvarchar](512) NULL,
	[Schedule] [nvarchar](4000) NULL,
	[CreateNewStorage] [int] NOT NULL,
	[RevBackupType] [tinyint] NOT NULL,
	[AllRevsToSingleFile] [bit] NOT NULL,
	[StoredBackupsetCount] [int] NOT NULL,
	[PreBackupScript] [ntext] NULL,
	[PreBackupScriptEnabled] [bit] NOT NULL
)
GO
CREATE TABLE [DatabaseToSchedule] (
	[DatabaseId] [int] NOT NULL,
	[GroupId] [int] NOT NULL,
	[NextRevMustBeFull] [bit] NOT NULL,
	CONSTRAINT [PK_DatabaseToSchedule] PRIMARY KEY ([DatabaseId], [GroupId])
)
GO
CREATE TABLE [Files] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[DatabaseId] [int] NOT NULL,
	[FileName] [nvarchar](1024) NOT NULL,
	[PassPhrase] [nvarchar](512) NULL
)
GO
CREATE TABLE [Revisions] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Guid] [uniqueidentifier] NOT NULL,
	[FileId] [int] NOT NULL,
	[DatabaseId] [int] NOT NULL,
	[BackupStatus] [tinyint] NOT NULL,
	[ValidationStatus] [tinyint] NOT NULL,
	[ChecksumEnc] [bigint] NOT NULL,
	[Online] [bit] NOT NULL,
	[StartCreateTS] [datetime] NULL,
	[FinishCreateTS] [datetime] NULL,
	[TimeZoneOffset] [bigint] NOT NULL,
	[Maker] [int] NOT NULL,
	[RevisionSize] [bigint] NOT NULL,
	[BackupSize] [bigint] NOT NULL,
	[RevBackupType] [tinyint] NOT NULL,
	[RevStorageType] [tinyint] NOT NULL,
	[DbFilesHash] [int] NOT NULL,
	[BackupsetId] [int] NOT NULL
)
GO
CREATE TABLE [Events] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[RevisionId] [int] NOT NULL,
	[EventId] [int] NOT NULL,
	[Message] [ntext] NULL,
	[Action] [tinyint] NOT NULL,
	[EventType] [tinyint] NOT NULL,
	[Date] [datetime] NOT NULL,
	[TimeZoneOffset] [bigint] NOT NULL,
	[Crc32] [int] NOT NULL
)
GO
CREATE TABLE [Errors] (
	[Crc32] [int] NOT NULL PRIMARY KEY,
	[Message] [ntext] NOT NULL,
	[EventId] [int] NOT NULL,
	[EventType] [tinyint] NOT NULL,
	[Area] [tinyint] NOT NULL
)
GO
CREATE TABLE [Error2Days] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[LinkId] [int] NULL,
	[LinkType] [int] NOT NULL,
	[Crc32] [int] NOT NULL,
	[Date] [datetime] NOT NULL,
	[Count] [int] NOT NULL,
	[Dismissed] [bit] NOT NULL,
	[WasRepaired] [bit] NOT NULL,
	[LastTime] [datetime] NOT NULL
)
GO
CREATE TABLE [NotificationSettings] (
	[Id] [int] NOT NULL PRIMARY KEY,
	[Status] [int] NOT NULL,
	[SendOnSuccess] [bit] NOT NULL,
	[OnSuccessUseDefaultEmails] [bit] NOT NULL,
	[OnSuccessSpecifiedEmailList] [nvarchar](1024) NULL,
	[ScheduleOnSuccess] [nvarchar](4000) NULL,
	[SendOnError] [bit] NOT NULL,
	[ReactToWarnings] [bit] NOT NULL,
	[OnErrorUseDefaultEmails] [bit] NOT NULL,
	[OnErrorSpecifiedEmailList] [nvarchar](1024) NULL
)
GO
CREATE TABLE [EmailSettings] (
	[Id] [int] NOT NULL PRIMARY KEY,
	[Status] [int] NOT NULL,
	[DateCreated] [datetime] NOT NULL,
	[DeliveryMode] [int] NOT NULL,
	[SmtpSettings] [nvarchar](1024) NULL,
	[DefaultEmailList] [nvarchar](1024) NULL
)
GO
CREATE TABLE [NotificationsQueue] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Status] [int] NOT NULL,
	[DateCreated] [datetime] NOT NULL,
	[MessageType] [int] NOT NULL,
	[ErrorId] [int] NULL,
	[AttemptCount] [int] NOT NULL,
	[ToEmail] [nvarchar](1024) NULL
)
GO
CREATE TABLE [TaskQueue] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[ResultLog] [nvarchar](4000) NULL,
	[DateStarted] [datetime] NULL,
	[DateFinished] [datetime] NULL,
	[TaskType] [tinyint] NOT NULL,
	[RootId] [int] NOT NULL,
	[CurrentState] [nvarchar](4000) NULL,
	[CurrentAction] [nvarchar](4000) NOT NULL,
	[PostActions] [nvarchar](4000) NULL
)
GO
CREATE TABLE [UploadLocations] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[Type] [tinyint] NOT NULL,
	[Parameters] [nvarchar](4000) NULL
)
GO
INSERT INTO [UploadLocations] ([DateCreated], [Status], [Type], [Parameters]) VALUES (getdate(), 1, 1, '')
GO
CREATE TABLE [Revision2UploadLocations] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[RevisionId] [int] NOT NULL,
	[LocationId] [int] NOT NULL,
	[StartUploadTS] [datetime] NULL,
	[FinishUploadTS] [datetime] NULL,
	[Online] [bit] NOT NULL,
	[ChecksumWasSent] [bit] NOT NULL,
	[ValidationStatusOnServer] [tinyint] NOT NULL,
	[CloudExpirationDate] [datetime] NULL,
	[XmlParameters] [nvarchar](4000) NOT NULL
)
GO
CREATE TABLE [Schedule2UploadLocations] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[DateCreated] [datetime] NOT NULL,
	[Status] [int] NOT NULL,
	[GroupId] [int] NOT NULL,
	[LocationId] [int] NOT NULL,
	[Parameters] [nvarchar](4000) NOT NULL
)
GO
CREATE TABLE [LargeTexts] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Hash] [int] NOT NULL,
	[Type] [tinyint] NOT NULL,
	[Value] [ntext] NOT NULL
)
GO
CREATE TABLE [UpgradeWarnings] (
	[Id] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Status] [int] NOT NULL,
	[Message] [nvarchar](1024) NOT NULL
)
GO
