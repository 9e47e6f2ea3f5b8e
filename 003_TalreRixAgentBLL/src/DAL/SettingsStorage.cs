/*
 * Keeps the agent's local settings in a SQL Server Compact (.sdf) file and exposes it through one
 * shared instance. Data access is split across many factory objects that all share the base
 * class's Engine. Each factory is created on first access, and some take other factories as
 * constructor arguments, so reading one property can create several. Scalar settings such as
 * AgentID, Login and Token are read and written through the Configuration factory's items. The
 * history cleanup methods run raw DELETE statements in transactions, in an order that removes
 * referencing rows before the rows they point to.
 */
#region Using directives
	using System;
	using System.IO;
	using System.Data;
	using System.Data.SqlServerCe;
	using System.Data.Linq;
	using System.Threading;

	using TalreRix.AgentBLL.DAL.Factories;
	using TalreRix.AgentBLL.DalFactories;
	using TalreRix.SharedLocalBLL.DAL;
	using TalreRix.RepositoryBLL.Utils;
	using TalreRix.RepositoryBLL.Interfaces;
	using TalreRix.AgentBLL.DalServiceObjects;
	using TalreRix.AgentBLL.DalServiceObjects.Upgraders;

	using TalreRix.StorageSharedTypes;
	using TalreRix.SharedLocalBLL.Ums.UmsLight;
	using TalreRix.SharedLocalBLL.UmsLight;
	using System.Runtime.ExceptionServices;
	using System.Security;
	using TalreRix.SharedLocalBLL;

#endregion

namespace TalreRix.AgentBLL.DAL
{
	/// <summary>
	/// Adds the factory set, the singleton access and the cleanup routines to BaseSettingsStorage.
	/// Schema creation and InitData are driven by the base class.
	/// </summary>
	public class SettingsStorage : BaseSettingsStorage, ISdfInfoRetriver, IAuthCredentials
	{
		public const int CURRENT_SCHEMA_VERSION = 65;

		#region Factories
		/// <summary>
		/// Every factory property below follows the same pattern: it is null until first read, then
		/// built once against Engine and reused for the life of this instance.
		/// </summary>
		public SqlServersInfoDbFactory SqlServers
		{
			get
			{
				if (_SqlServersFactory == null)
					_SqlServersFactory = new SqlServersInfoDbFactory(Engine);

				return _SqlServersFactory;
			}
		}
		private SqlServersInfoDbFactory _SqlServersFactory = null;

		public RevisionInfoDbFactory Revisions
		{
			get
			{
				// Revisions depends on Rev2Locations and LargeTexts, so the first read of
				// Revisions also creates those two factories if they do not exist yet.
				if (_RevisionInfoFactory == null)
					_RevisionInfoFactory = new RevisionInfoDbFactory(Engine, Rev2Locations, LargeTexts);

				return _RevisionInfoFactory;
			}
		}
		private RevisionInfoDbFactory _RevisionInfoFactory = null;

		public Rev2UploadLocationsDbFactory Rev2Locations
		{
			get
			{
				if ( _Rev2LocFactory == null )
					_Rev2LocFactory = new Rev2UploadLocationsDbFactory( Engine );

				return _Rev2LocFactory;
			}
		}
		private Rev2UploadLocationsDbFactory _Rev2LocFactory = null;

		public DatabaseDbFactory Databases
		{
			get
			{
				if (_DatabasesFactory == null)
					_DatabasesFactory = new DatabaseDbFactory(Engine);

				return _DatabasesFactory;
			}
		}
		private DatabaseDbFactory _DatabasesFactory = null;

		public ConfigurationFactory Configuration
		{
			get
			{
				if (_ConfigurationFactory == null)
					_ConfigurationFactory = new ConfigurationFactory(Engine);

				return _ConfigurationFactory;
			}
		}
		private ConfigurationFactory _ConfigurationFactory = null;

		public ScheduleInfoDbFactory Schedules
		{
			get
			{
				// A new DatabaseToScheduleDbFactory is passed in directly and is not cached in a
				// field. Databases and Schedule2Locations are taken from their shared properties.
				if (_SchedulesFactory == null)
					_SchedulesFactory = new ScheduleInfoDbFactory(Engine, Databases, new DatabaseToScheduleDbFactory(Engine), Schedule2Locations);

				return _SchedulesFactory;
			}
		}
		private ScheduleInfoDbFactory _SchedulesFactory = null;

		public LargeTextsDbFactory LargeTexts
		{
			get
			{
				if (_LargeTexts == null)
					_LargeTexts = new LargeTextsDbFactory(Engine);

				return _LargeTexts;
			}
		}
		private LargeTextsDbFactory _LargeTexts = null;

		public RevRegistratorFactory RevRegistrator
		{
			get
			{
				// Reading RevRegistrator creates SqlServers, Databases, Revisions (and with it
				// Rev2Locations and LargeTexts), Events, Files and UploadLocations if they are
				// still null. It also passes along _ErrorManager from the base class.
				if (_RevRegistrator == null)
					_RevRegistrator = new RevRegistratorFactory(Engine, _ErrorManager, SqlServers, Databases, Revisions, Rev2Locations, Events, Files, UploadLocations);

				return _RevRegistrator;
			}
		}
		private RevRegistratorFactory _RevRegistrator = null;


		public EventInfoDbFactory Events
		{
			get
			{
				if (_EventInfoDbFactory == null)
					_EventInfoDbFactory = new EventInfoDbFactory(Engine);

				return _EventInfoDbFactory;
			}
		}
		private EventInfoDbFactory _EventInfoDbFactory = null;

		public ErrorItemFactory LastErrors
		{
			get
			{
				if (_ErrorItemFactory == null)
					_ErrorItemFactory = new ErrorItemFactory(Engine);

				return _ErrorItemFactory;
			}
		}
		private ErrorItemFactory _ErrorItemFactory = null;



		public FilesDbFactory Files
		{
			get
			{
				if (_FilesFactory == null)
					_FilesFactory = new FilesDbFactory(Engine);

				return _FilesFactory;
			}
		}
		private FilesDbFactory _FilesFactory = null;

		public NotificationSettingsFactory Notifications
		{
			get
			{
				// Notifications shares the EmailSettings factory instead of building its own copy.
				if (_Notifications == null)
					_Notifications = new NotificationSettingsFactory(Engine, EmailSettings);

				return _Notifications;
			}
		}
		/// <summary>
		/// Notification settings.
		/// </summary>
		private NotificationSettingsFactory _Notifications = null;

		/// <summary>
		/// Email notification settings.
		/// </summary>
		public EmailSettingsFactory EmailSettings
		{
			get
			{
				if (_EmailSettings == null)
					_EmailSettings = new EmailSettingsFactory(Engine);

				return _EmailSettings;
			}
		}
		private EmailSettingsFactory _EmailSettings = null;

		public NotificationQueueFactory MissedNotifications
		{
			get
			{
				if (_MissedNotifications == null)
					_MissedNotifications = new NotificationQueueFactory(Engine);

				return _MissedNotifications;
			}
		}
		private NotificationQueueFactory _MissedNotifications = null;

		public TaskQueueFactory TaskQueue
		{
			get
			{
				if (_TaskQueue == null)
					_TaskQueue = new TaskQueueFactory(Engine);

				return _TaskQueue;
			}
		}
		private TaskQueueFactory _TaskQueue = null;

		public UploadLocationsDbFactory UploadLocations
		{
			get
			{
				if (_UploadLocations == null)
					_UploadLocations = new UploadLocationsDbFactory(Engine);

				return _UploadLocations;
			}
		}
		private UploadLocationsDbFactory _UploadLocations = null;

		public Schedule2UploadLocationDbFactory Schedule2Locations
		{
			get
			{
				if (_Schedule2Locations == null)
					_Schedule2Locations = new Schedule2UploadLocationDbFactory(Engine);

				return _Schedule2Locations;
			}
		}
		private Schedule2UploadLocationDbFactory _Schedule2Locations = null;


		#endregion

		#region singletone
		static private SettingsStorage self = null;

		/// <summary>
		/// Creates the shared instance on first access, using the file under the local app-data
		/// folder from GetDefaultFileName.
		/// </summary>
		static public SettingsStorage Inst
		{
			get
			{
				if (self == null)
				{
					string filename = GetDefaultFileName();
					self = new SettingsStorage(filename);
				}

				return self;
			}
		}

		/// <summary>
		/// Overrides stored credentials only when debug mode is active, and only with values that
		/// are set: a Guid.Empty agent ID or an empty string leaves the stored value alone. Writes
		/// go through Inst, so they reach the Configuration store of the shared instance.
		/// </summary>
		private static void ApplyDebugOptions()
		{
			var debugConfig = new DebugConfig();
			if (debugConfig.IsDebugActiveted)
			{
				if (debugConfig.AgentId != Guid.Empty)
					Inst.AgentID = debugConfig.AgentId;

				if (!String.IsNullOrEmpty(debugConfig.AuthServiceURL))
					Inst.AuthenticationServiceURL = debugConfig.AuthServiceURL;

				if (!String.IsNullOrEmpty(debugConfig.Login))
					Inst.Login = debugConfig.Login;

				if (!String.IsNullOrEmpty(debugConfig.Password))
					Inst.Password = debugConfig.Password;
			}
		}

		static private SettingsStorage selfTest = null;

		/// <summary>
		/// Uses settings.sdf in the temp folder and deletes any existing copy before the first
		/// creation, so each process starts from an empty database. Later reads reuse the same
		/// instance without deleting again.
		/// </summary>
		static public SettingsStorage InstTest
		{
			get
			{
				if (selfTest == null)
				{
					string filename = Path.Combine(Path.GetTempPath(), "settings.sdf");

					if (File.Exists(filename))
						File.Delete(filename);

					selfTest = new SettingsStorage(filename);
				}

				return selfTest;
			}
		}
		#endregion

		public static string GetDefaultFileName()
		{
			return Path.Combine(TalreRix.RepositoryBLL.AppInfo.AppDataLocal, @"settings.sdf");
		}

		/// <summary>
		/// Name of the embedded resource that holds the schema script the base class runs.
		/// </summary>
		protected override string GetDbSchemaFile()
		{
			return "TalreRix.AgentBLL.DalServiceObjects.DbSchema.sql";
		}

		/// <summary>
		/// Returns this agent's ID.
		/// </summary>
		public Guid AgentID
		{
			get
			{
				// Each get and set of these properties goes straight to the matching Configuration
				// item. They hold no value of their own.
				return Configuration.AgentID.GetValue();
			}
			set
			{
				Configuration.AgentID.SetValue(value);
			}
		}

		/// <summary>
		/// (obsolete, use AccountType in schedule upload setting)
		/// Upload only the revisions with the latest date to storage (not applied to differential backups)
		/// </summary>
		public bool UploadOnlyLastRevision
		{
			get
			{
				return Configuration.UploadOnlyLastRevision.GetValue();
			}
			set
			{
				Configuration.UploadOnlyLastRevision.SetValue( value );
			}
		}

		/// <summary>
		/// Wanted upload speed for schedules with do not limit bandwidth flag unchecked
		/// </summary>
		public int WantedUploadSpeed
		{
			get
			{
				return Configuration.WantedUploadSpeed.GetValue();
			}
			set
			{
				Configuration.WantedUploadSpeed.SetValue( value );
			}
		}

		#region UMS
		/// <summary>
		/// User name
		/// </summary>
		public string Login
		{
			get
			{
				return Configuration.Login.GetValue();
			}
			set
			{
				Configuration.Login.SetValue( value );
			}
		}

		/// <summary>
		/// Password.
		/// </summary>
		public string Password
		{
			get
			{
				return Configuration.Password.GetValue();
			}
			set
			{
				Configuration.Password.SetValue( value );
			}
		}

		/// <summary>
		/// Auth token
		/// </summary>
		public string Token
		{
			get
			{
				return Configuration.Token.GetValue();
			}
			set
			{
				Configuration.Token.SetValue( value );
			}
		}

		public int AttemptCount
		{
			get
			{
				return Configuration.AttemptCount.GetValue();
			}
			set
			{
				Configuration.AttemptCount.SetValue( value );
			}
		}

		public string AuthenticationServiceURL
		{
			get
			{
				return Configuration.AuthenticationServiceURL.GetValue();
			}
			set
			{
				Configuration.AuthenticationServiceURL.SetValue( value );
			}
		}

		public int DefaultServiceExceptionTimeout
		{
			get
			{
				return Configuration.DefaultServiceExceptionTimeout.GetValue();
			}
			set
			{
				Configuration.DefaultServiceExceptionTimeout.SetValue(value);
			}
		}

		/// <summary>
		/// In sec
		/// </summary>
		public int SoapExceptionTimeout = 30;

		#endregion

		/// <summary>
		/// All opening and creation of the database file is left to BaseSettingsStorage.
		/// </summary>
		public SettingsStorage(string filename)
			: base(filename)
		{}

		protected override void InitData(SqlCeTransaction transaction)
		{
			// Runs inside the transaction the base class passes in, so default configuration rows
			// are committed together with the rest of initialisation.
			Configuration.InitDefaultConfigurationItems(transaction);
		}

		#region public methods
		public LocalRevisionInfo GetLastRevisionFor(string instance, string database)
		{
			return Revisions.GetLastRevisionFor(instance, database);
		}

		public UmsConnectionSettings GetUmsConnectionSettings()
		{
			// Reads five Configuration items one after another, outside any shared transaction.
			return UmsConnectionSettings.Create( AuthenticationServiceURL, AgentID, Login, Password, Token );
		}

		/// <summary>
		/// Deletes history older than boundDate in steps of one hour, starting from a revision's
		/// StartCreateTS, so that no single transaction has to delete the whole backlog.
		/// </summary>
		public void DeleteOldHistory(DateTime boundDate)
		{
			LocalRevisionInfo firstRevisionForDeletion = null;

			Engine.ExecuteInTransaction((transaction) =>
			{
				// Runs in its own short transaction. A null result means no revision was found,
				// and the loop then makes a single pass at boundDate.
				firstRevisionForDeletion = Revisions.SelectOne(transaction, JoinType.None,
					new SqlQueryPart(), "StartCreateTS");
			}
			);

			const int bigPathInHours = 1;
			// Example: StartCreateTS 10:00 UTC and boundDate 12:30 give a first bound of 11:00,
			// then 12:00, then 13:00, which is clamped to 12:30. That makes three passes with a
			// 1-second pause between them. If StartCreateTS + 1h is not before boundDate, a single
			// pass runs at boundDate.
			var nextDeleteBoundDate = firstRevisionForDeletion != null
										  && firstRevisionForDeletion.StartCreateTS.Utc.AddHours(bigPathInHours) < boundDate
										  ? firstRevisionForDeletion.StartCreateTS.Utc.AddHours(bigPathInHours)
										  : boundDate;
			while (nextDeleteBoundDate <= boundDate )
			{
				Engine.ExecuteInTransaction((transaction) =>
				{
					// Events and Revision2UploadLocations rows that point to old revisions are
					// removed before Revisions itself. Files are removed only once no revision
					// points to them, so the order of this array matters.
					string[] allCommandsForHistoryDeleteStatementFormat =
					{
						"DELETE FROM NotificationsQueue WHERE DateCreated < @Date",
						"DELETE FROM Events WHERE Date < @Date OR RevisionId IN (SELECT Id FROM Revisions WHERE StartCreateTS < @Date)",
						"DELETE FROM Error2Days WHERE Date < @Date",
						"DELETE FROM Revision2UploadLocations WHERE DateCreated < @Date OR RevisionId IN (SELECT Id FROM Revisions WHERE StartCreateTS < @Date)",
						"DELETE FROM Revisions WHERE StartCreateTS < @Date",
						"DELETE FROM Files WHERE DateCreated < @Date AND NOT EXISTS (SELECT TOP 1 Id FROM Revisions WHERE FileId = Files.Id)",
						"DELETE FROM TaskQueue WHERE DateCreated < @Date"
					};

					// One command is reused for every statement. @Date is bound once and only
					// CommandText changes. The counts returned by TryExecuteNonQuery are not
					// checked.
					var commandForDeletion = Engine.CreateCommand(transaction, string.Empty);
					Engine.AddParameterWithValue(commandForDeletion, "@Date", nextDeleteBoundDate);
					foreach ( string commandText in allCommandsForHistoryDeleteStatementFormat )
					{
						commandForDeletion.CommandText = commandText;
						Engine.TryExecuteNonQuery(commandForDeletion);
					}
				});

				// This exit is the only way out once the bound reaches boundDate. The clamp below
				// makes sure the loop lands on boundDate exactly rather than skipping past it.
				if ( nextDeleteBoundDate == boundDate )
					break;

				nextDeleteBoundDate = nextDeleteBoundDate.AddHours(bigPathInHours);
				if ( nextDeleteBoundDate > boundDate )
					nextDeleteBoundDate = boundDate;

				// Sleeps between passes but not after the last one, because the break above comes
				// first.
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Delete backup history related to database
		/// </summary>
		/// <param name="databaseId"></param>
		/// <returns>true if database history was gone, false if here are some used by schedule in Db (attached) </returns>
		internal bool DeleteBackupHistory(int databaseId)
		{
			// Events and Error2Days rows linked to the database are always deleted. Revision
			// links, revisions, files and the database row are kept while any DatabaseToSchedule
			// row still refers to the database.
			bool bWasDeleted = false;

			Engine.ExecuteInTransaction((transaction) =>
			{
				IDbCommand commandForDeletion = Engine.CreateCommand(transaction, string.Empty);
				Engine.AddParameterWithValue(commandForDeletion, "@Id", databaseId);

				var allStatements = new string[]
				{
					"DELETE FROM Events WHERE RevisionId in (SELECT Id FROM Revisions WHERE DatabaseId = @Id)",
					"DELETE FROM Error2Days WHERE LinkType = 1 and LinkId = @Id",
					"DELETE FROM Revision2UploadLocations WHERE RevisionId in (SELECT Id FROM Revisions WHERE DatabaseId = @Id) AND NOT EXISTS (SELECT TOP 1 DatabaseId FROM DatabaseToSchedule WHERE DatabaseId = @Id)",
					"DELETE FROM Revisions WHERE DatabaseId = @Id AND NOT EXISTS (SELECT TOP 1 DatabaseId FROM DatabaseToSchedule WHERE DatabaseId = @Id)" ,
					"DELETE FROM Files WHERE DatabaseId = @Id AND NOT EXISTS (SELECT TOP 1 DatabaseId FROM DatabaseToSchedule WHERE DatabaseId = @Id)",
					"DELETE FROM Databases WHERE Id = @Id AND NOT EXISTS (SELECT TOP 1 DatabaseId FROM DatabaseToSchedule WHERE DatabaseId = @Id)"
				};

				foreach (var statement in allStatements)
				{
					commandForDeletion.CommandText = statement;
					// Overwritten on each pass, so the return value reflects only the last
					// statement, the Databases delete. It is true only when that row was actually
					// removed.
					bWasDeleted = Engine.TryExecuteNonQuery(commandForDeletion) > 0;
				}
			});

			return bWasDeleted;
		}

		#endregion
	}
}
