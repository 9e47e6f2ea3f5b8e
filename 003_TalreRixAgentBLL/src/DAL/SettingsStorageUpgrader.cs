/*
 * Brings an existing settings .sdf file up to a target schema version, one version step at a time.
 * TryUpgradeStructure opens the file and reads the stored version from configuration option 8. It
 * stops early if the stored version is newer than the target or already equal to it. Otherwise it
 * copies the file to StorageBackups and removes backups older than 90 days. It then resolves an
 * upgrader for every step before running any of them and runs them in order, stopping at the first
 * error. MainUpgradeStorage supplies the upgraders: a coded class for certain versions, otherwise
 * an embedded SQL script run by SdfScriptExecutor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlServerCe;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.AgentBLL.DalServiceObjects;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL.Utils;
using System.Runtime.ExceptionServices;
using System.Security;
using TalreRix.SharedLocalBLL;
using System.Reflection;
using TalreRix.AgentBLL.DalServiceObjects.Upgraders;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DAL
{
	/// <summary>
	/// Possible outcomes: (false, empty, ReadyForWork) means already current; (true, empty,
	/// ReadyForWork) means upgraded; false with a message and UpgradeYourself or UnknownError means
	/// failure.
	/// </summary>
	public class SettingsStorageUpgradeResult
	{
		public readonly bool WasProceeded;
		public readonly string ErrorMessage;
		public readonly EventId ErrorCode;

		public SettingsStorageUpgradeResult(bool wasProceeded, string error, EventId errorCode)
		{
			WasProceeded = wasProceeded;
			ErrorMessage = error;
			ErrorCode = errorCode;
		}
	}

	public class SettingsStorageUpgrader
	{
		/// <summary>
		/// Set during TryUpgradeStructure and read by BackupPrevStorageFile to name the backup
		/// file.
		/// </summary>
		public int PreviousVersion { get; private set; }
		private readonly int _CurrentVersion;
		private readonly string FileName;
		private readonly IUpgradeStorage ScriptStorage;
		private readonly IErrorManager _ErrorManager;

		public SettingsStorageUpgrader(IErrorManager errorManager, string filename, IUpgradeStorage scriptStorage, int currentVersion)
		{
			_ErrorManager = errorManager;
			FileName = filename;
			ScriptStorage = scriptStorage;
			_CurrentVersion = currentVersion;
		}

		public SettingsStorageUpgradeResult TryUpgradeStructure()
		{
			bool shrinkNeeded = false;
			string connectionString;
			SettingsStorageUpgradeResult result;
			SqlCeConnection connection;

			var upgradeResult = TryConnectToStorage(out connection);
			// TryConnectToStorage returns a result in every path. Only its exception path carries
			// a message, so a reported open error alone does not stop the upgrade here.
			if (upgradeResult != null && !String.IsNullOrEmpty(upgradeResult.ErrorMessage))
				return upgradeResult;

			using (SqlCeConnection dbConnection = connection)
			{
				connectionString = dbConnection.ConnectionString;
				var engine = new SyncCeEngine(dbConnection);
				var configFactory = new ConfigurationFactory(engine);
				try
				{
					PreviousVersion = GetStoredVersion(configFactory);
				}
				catch (Exception)
				{
					// If the version cannot be read at all, the file is treated as version 1. A
					// value that is present but not numeric makes GetStoredVersion return 0
					// instead.
					PreviousVersion = 1;
				}
				if (PreviousVersion > _CurrentVersion)
				{
					string error =
						String.Format("The local settings storage version {0} is not supported in this version of the GalviRen Backup Agent service.",
									 PreviousVersion);

					result = new SettingsStorageUpgradeResult( false, error, EventId.UpgradeYourself );
					return result;
				}

				if (PreviousVersion == _CurrentVersion)
				{
					return new SettingsStorageUpgradeResult( false, String.Empty, EventId.ReadyForWork);
				}

				BackupPrevStorageFile();

				// The backup folder exists at this point because BackupPrevStorageFile creates it,
				// so Directory.GetFiles will not fail on a missing folder.
				DeleteOldBackups(new TimeSpan(90, 0, 0, 0, 0));

				List<IOneStepUpgrader> allUpgrademnts = new List<IOneStepUpgrader>();
				// Example: stored version 63 and target 65 collect the upgraders for 64 and 65. If
				// either is missing, the method returns before any step has changed the file.
				for (int version = PreviousVersion; version < _CurrentVersion; version++)
				{
					IOneStepUpgrader upgrader = GetStepUpgrader( dbConnection, version + 1);
					if (upgrader == null)
					{
						string error =
							String.Format(
								"The \"Update script not found\" error occurred when updating local settings storage from version {0} to version {1}.",
								version, version + 1);
						result = new SettingsStorageUpgradeResult(false, error, EventId.UpgradeYourself);
						return result;
					}

					allUpgrademnts.Add(upgrader);
				}

				foreach (IOneStepUpgrader upgrader in allUpgrademnts)
				{
					string error = upgrader.Execute();
					if (!String.IsNullOrEmpty(error))
					{
						result = new SettingsStorageUpgradeResult(false, error, EventId.UpgradeYourself);
						return result;
					}
					if ( shrinkNeeded == false && upgrader.NeedShrink == true )
						shrinkNeeded = true;
				}
			}

			// Runs after the using block has disposed the connection, and uses the saved
			// connection string.
			if ( shrinkNeeded )
				BaseSettingsStorage.Shrink(connectionString);

			return new SettingsStorageUpgradeResult( true, String.Empty, EventId.ReadyForWork ); // was ok
		}

		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets the catch below also handle corrupted-state
		/// exceptions thrown while the file is opened.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		[SecurityCritical]
		private SettingsStorageUpgradeResult TryConnectToStorage(out SqlCeConnection connection)
		{
			try
			{
				string errorMessage;
				connection = SettingsStorageHelper.TryOpenConnection(FileName, out errorMessage);

				if (!String.IsNullOrEmpty(errorMessage))
					_ErrorManager.AddError(ErrorSeverityType.Major, errorMessage);

				return new SettingsStorageUpgradeResult(false, String.Empty, EventId.ReadyForWork);
			}
			catch (Exception exc)
			{
				connection = null;

				var excResult = ExceptionProcessing.GetFriendlyMessage(exc);
				string message = excResult.NeedSendReport ? ErrorManager.PrepareErrorText(exc, string.Empty) : excResult.Message;
				return new SettingsStorageUpgradeResult( false, message, EventId.UnknownError );
			}
		}

		private void BackupPrevStorageFile()
		{
			string backupFolder = GetBackupFolder();
			if (!Directory.Exists(backupFolder))
				Directory.CreateDirectory(backupFolder);
			// Example: FileName settings.sdf with PreviousVersion 64 gives
			// StorageBackups\settings_64.sdf. A backup taken again from the same version
			// overwrites the older one.
			string backupFile = String.Format(@"{0}\{1}_{2}{3}", backupFolder, Path.GetFileNameWithoutExtension(FileName), PreviousVersion, Path.GetExtension(FileName));
			File.Copy(FileName, backupFile, true); // if same - overwrite

		}

		private void DeleteOldBackups(TimeSpan period)
		{
			string backupFolder = GetBackupFolder();
			// Matches only files named like the backups above, such as settings_*.sdf. Age is
			// measured from each file's last write time.
			string filter = String.Format("{0}_*{1}", Path.GetFileNameWithoutExtension(FileName), Path.GetExtension(FileName));
			DateTime now = DateTime.Now;
			foreach (string fileName in Directory.GetFiles(backupFolder, filter))
			{
				var fileInfo = new FileInfo(fileName);
				if (now - fileInfo.LastWriteTime > period)
					File.Delete(fileName);
			}
		}

		private string GetBackupFolder()
		{
			return Path.Combine( Path.GetDirectoryName(FileName), "StorageBackups" );
		}

		private int GetStoredVersion(ConfigurationFactory factory)
		{
			string sie = factory.GetOption(8);
			int iVerion;
			if (!int.TryParse(sie, out iVerion))
				iVerion = 0;
			return iVerion;
		}


		private IOneStepUpgrader GetStepUpgrader(SqlCeConnection connection, int toVersion)
		{
			// A coded upgrader from GetSpecialUpgrader takes precedence over a script for the same
			// version. A null return from both means the step cannot be performed.
			var updateScriptFileName = ScriptStorage.GetSpecialUpgrader(connection, toVersion);
			if (updateScriptFileName != null)
				return updateScriptFileName;

			string scriptText = ScriptStorage.GetScriptUpgradingTo(toVersion);
			if (String.IsNullOrEmpty(scriptText))
				return null;

			return new SdfScriptExecutor(connection, scriptText, toVersion);
		}
	}

	public class MainUpgradeStorage : BaseUpgradeStorage
	{
		public MainUpgradeStorage()
			: base( Assembly.GetExecutingAssembly(), "TalreRix.AgentBLL.DalServiceObjects.UpgradeScripts" )
		{
		}

		/// <summary>
		/// Only the target versions listed here get a coded upgrader. Every other version returns
		/// null, so GetStepUpgrader falls back to the embedded script.
		/// </summary>
		public override IOneStepUpgrader GetSpecialUpgrader(SqlCeConnection connection, int toVersion)
		{
			if (toVersion == 7)
				return new UpgraderTo7(connection, toVersion);

			if (toVersion == 15)
				return new UpgraderTo15(connection, toVersion);

			if (toVersion == 23)
				return new UpgraderTo23_identity_problem(connection, toVersion);

			if (toVersion == 26)
				return new UpgraderTo25_instance_names(connection, toVersion);

			if (toVersion == 28)
				return new UpgraderTo28(connection, toVersion);

			if (toVersion == 29)
				return new UpgraderTo29(connection, toVersion);

			if (toVersion == 31)
				return new UpgraderTo31(connection, toVersion);

			if (toVersion == 32)
				return new UpgraderTo32(connection, toVersion);

			if (toVersion == 34)
				return new UpgraderTo34(connection, toVersion);

			if (toVersion == 36)
				return new UpgraderTo36(connection, toVersion);

			if (toVersion == 40)
				return new UpgraderTo40(connection, toVersion);

			if (toVersion == 46)
				return new UpgraderTo46(connection, toVersion);

			if (toVersion == 54)
				return new UpgraderTo54(connection, toVersion);

			return null;
		}
	}
}
