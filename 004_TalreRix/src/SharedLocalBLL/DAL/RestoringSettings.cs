/*
 * Holds the options for one restore: recovery mode, standby file, replace and replication flags,
 * data files, stop settings, and automatic renaming of files to a new database name.
 * ValidateAdvancedOptions checks combinations of these options. GetRenameFilesOptionContent
 * decides whether automatic renaming can be offered, and with which tooltip. UpdateFilenames and
 * ResetAutomaticallyRenamedFiles apply and undo that renaming on the RestoreAs paths of DataFiles.
 */
using System;
using System.Linq;
using System.IO;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class RestoringSettings
    {
        public RestoreRecoveryType RecoveryMode;
        public string StandbyFile;
		public bool Replace;
		public bool KeepReplication;
        public bool RestrictedUser;

		public BackupFileInfoForRestore[] DataFiles;

		public bool UseStopSettings { get; set; }
		public string StopAt;
        public string StopAtMark;
        public string StopBeforeMark;
        public bool RestoreSingleRevision;
        
        public string OriginalDatabaseName;
        public bool ChangeFilenamesWithDbName;

        public RestoringSettings()
        {
        }

        /// <summary>
        /// Copies every field, and DataFiles is passed through
        /// BackupFileInfoForRestore.ConvertOrCopyArray. A null settings argument throws
        /// NullReferenceException.
        /// </summary>
        public RestoringSettings(RestoringSettings settings)
        {
            RecoveryMode = settings.RecoveryMode;
            Replace = settings.Replace;
			KeepReplication = settings.KeepReplication;
            RestrictedUser = settings.RestrictedUser;
            DataFiles = BackupFileInfoForRestore.ConvertOrCopyArray(settings.DataFiles, string.Empty, string.Empty);
            UseStopSettings = settings.UseStopSettings;
            StopAt = settings.StopAt;
            StopAtMark = settings.StopAtMark;
            StopBeforeMark = settings.StopBeforeMark;
            StandbyFile = settings.StandbyFile;
            RestoreSingleRevision = settings.RestoreSingleRevision;
            OriginalDatabaseName = settings.OriginalDatabaseName;
            ChangeFilenamesWithDbName = settings.ChangeFilenamesWithDbName;
        }

        /// <summary>
        /// Returns an empty string when the options are valid, otherwise the first problem found,
        /// and the standby file is checked first. Example: Standby with a file and KeepReplication
        /// set returns The KEEP_REPLICATION and STANDBY options cannot be used simultaneously.
        /// </summary>
        public string ValidateAdvancedOptions()
        {
            if (RecoveryMode == RestoreRecoveryType.Standby && string.IsNullOrEmpty(this.StandbyFile))
                return "Please specify a standby file.";
            
			if (this.KeepReplication && RecoveryMode != RestoreRecoveryType.Recovery)
                return string.Format("The KEEP_REPLICATION and {0} options cannot be used simultaneously.",
                    RecoveryTypeToString(RecoveryMode));

			return string.Empty;
        }

        /// <summary>
        /// Supplies the option keyword for the KEEP_REPLICATION message; an unlisted value throws
        /// NotImplementedException carrying its number.
        /// </summary>
        private string RecoveryTypeToString(RestoreRecoveryType type)
        {
            switch (type)
            {
                case RestoreRecoveryType.Recovery:
                    return "RECOVERY";
                case RestoreRecoveryType.NoRecovery:
                    return "NORECOVERY";
                case RestoreRecoveryType.Standby:
                    return "STANDBY";
                default:
                    throw new NotImplementedException(((int)type).ToString());
            }
        }

        /// <summary>
        /// A zero value means renaming may be offered, and each set bit records one reason against
        /// it.
        /// </summary>
        [Flags]
        private enum ChangeFilenameAvailability
        {
            Unknown = 0,
            CanUse = 0x0,
            IncorrectDataFilenames = 0x2,
        }

        /// <summary>
        /// Renaming is enabled only when OriginalDatabaseName is set and every data file's name
        /// starts with it, ignoring case; null DataFiles counts as passing. Example: original name
        /// Sales with Sales.mdf and Sales_log.ldf is enabled, while adding data1.ndf disables it
        /// and adds a sentence to the tooltip. With no original name, renaming is disabled and the
        /// tooltip gets no extra sentence.
        /// </summary>
        public Pair<bool, string> GetRenameFilesOptionContent()
        {
            bool enabled;

            ChangeFilenameAvailability availability = ChangeFilenameAvailability.CanUse;
            if(!string.IsNullOrEmpty(this.OriginalDatabaseName))
            {
                #region check data filenames
                bool isAllowedDataFilenames = true;
                if(DataFiles != null)
                    foreach (var file in DataFiles)
                    {
                        string fname = Path.GetFileName(file.PhysicalName);
                        if(!fname.StartsWith(this.OriginalDatabaseName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            isAllowedDataFilenames = false;
                            break;
                        }
                    }
                if(!isAllowedDataFilenames)
                    availability |= ChangeFilenameAvailability.IncorrectDataFilenames;
                #endregion 

                enabled = availability == ChangeFilenameAvailability.CanUse;
            }
            else
                enabled = false;
            

            string tooltip = GetTooltipForChangeFilenames(availability);

            return new Pair<bool, string>(enabled, tooltip);
        }
        
        /// <summary>
        /// Builds the base sentence with AppInfo.NameForEnvironment and appends the file-name hint
        /// only when IncorrectDataFilenames is set.
        /// </summary>
        private string GetTooltipForChangeFilenames(ChangeFilenameAvailability flags)
        {
            string tooltip = string.Format("If this option is enabled, {0} automatically renames data and transaction log files according to a specified database name.",
                                AppInfo.NameForEnvironment);
            
            if ((flags & ChangeFilenameAvailability.IncorrectDataFilenames) != 0)
                tooltip += "\r\nTo automatically rename database files, original file names should start from original database name.";

            return tooltip;
        }

        /// <summary>
        /// Does nothing unless force is true or ChangeFilenamesWithDbName is set. Each file's
        /// RestoreAs is replaced by the path SubstituteDbInFilename returns. The method returns at
        /// the first error, so earlier files keep their new paths and later ones keep their old
        /// ones.
        /// </summary>
        public string UpdateFilenames(bool force, string newDbName)
        {
            if (!force && !this.ChangeFilenamesWithDbName)
                return string.Empty;

            if(DataFiles != null)
                foreach (var dataFile in DataFiles)
                {
                    var func_result = dataFile.SubstituteDbInFilename(this.OriginalDatabaseName, newDbName, dataFile.RestoreAs);
                    string physicalPath = func_result.Item1;
                    string error = func_result.Item2;
                    if (!string.IsNullOrEmpty(error))
                        return error;

                    dataFile.RestoreAs = physicalPath;
                }

            return string.Empty;
        }

        /// <summary>
        /// Clears RestoreAs for files whose name begins with newDbName, using a case-sensitive,
        /// culture-sensitive prefix test. If Path.GetFileName rejects a path, or newDbName is null,
        /// the exception is swallowed and that file is left as it is.
        /// </summary>
        public void ResetAutomaticallyRenamedFiles(string newDbName)
        {
            if (DataFiles != null)
                foreach (var file in DataFiles)
                {
                    if (file.RestoreAs == null)
                        continue;

                    try
                    {
                        var fname = Path.GetFileName(file.RestoreAs);
                        if (fname.StartsWith(newDbName))
                            file.RestoreAs = string.Empty;
                    }
                    catch
                    {
                    }
                }
        }
    }
}
