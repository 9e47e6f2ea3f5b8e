/*
 * Decides where and how the next scheduled backup of a database is written: whether a new backup
 * set must start, which file to use, the backup and storage types, and whether deduplication is
 * on. GetNewBackupRecommendation drives the flow. It builds a StorageInfo from the schedule's
 * settings, asks NeedStartNewBackupSet for a reason to start a new set, and picks a storage type.
 * It then either generates a fresh file name or reuses the last full revision's file.
 * Compatibility of an existing file is decided by CanWriteToFile, which reads the file header and
 * compares it with the StorageInfo, and GetValidFileName repeats that check while appending
 * numeric suffixes until a usable name is found. Reasons travel as strings, where an empty string
 * means "no reason" or "compatible".
 */
using System;
using System.Data;
using System.IO;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using TalreRix.SharedLocalBLL;
using TalreRix.RepositoryBLL;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB;

namespace TalreRix.AgentBLL.Scheduling
{
    /// <summary>
    /// Holds only the error manager and the name generator and keeps no state between calls, so
    /// each recommendation depends only on its arguments and the files on disk.
    /// </summary>
    internal class StorageFileManager
    {
        /// <summary>
        /// Supplies the names for new backup files in GetNewBackupRecommendation.
        /// </summary>
        readonly StorageFileNameGenerator _FileNameGenerator;
        /// <summary>
        /// Receives rejection messages from GetValidFileName and unknown-period errors, and is also
        /// handed to the storage format factory when headers are read.
        /// </summary>
        readonly IErrorManager _ErrorManager;

        /// <summary>
        /// Uses a default StorageFileNameGenerator; the second constructor lets a caller supply its
        /// own.
        /// </summary>
        public StorageFileManager(IErrorManager errorManager)
            : this(errorManager, new StorageFileNameGenerator())
        {
            
        }

        public StorageFileManager(IErrorManager errorManager, StorageFileNameGenerator fileNameGenerator)
        {
            _ErrorManager = errorManager;
            _FileNameGenerator = fileNameGenerator;
        }

        /// <summary>
        /// Returns the first usable name, starting with fileName itself. With forceNewFile the name
        /// only has to be absent from disk; otherwise CanWriteToFile must return empty, and each
        /// rejection is logged. Candidates are built from the original base name, so backup.ext is
        /// followed by backup_1.ext, backup_2.ext and so on, not by chained suffixes.
        /// existingFileHeader ends as the header of the accepted file, or null when that file does
        /// not exist or forceNewFile is set.
        /// </summary>
        string GetValidFileName(string fileName, StorageInfo storageInfo, bool forceNewFile, out StorageInfo existingFileHeader)
        {
            existingFileHeader = null;

            var folder = Path.GetDirectoryName(fileName);
            var newFileName = fileName;
            
            var index = 1;
            var baseFileName = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            // A name without an extension keeps that form for the first attempt; only the suffixed
            // candidates get the application's extension.
            if (string.IsNullOrEmpty(extension))
            {
                extension = '.' + AppInfo.Extension;
            }

            while (true)
            {
                if (forceNewFile)
                {
                    if (!File.Exists(newFileName))
                    {
                        break;
                    }
                }
                else
                {
                    // Each call resets existingFileHeader, so a header read from a rejected
                    // candidate does not carry over to the accepted one.
                    var errorMsg = CanWriteToFile(newFileName, storageInfo, out existingFileHeader);
                    if (string.IsNullOrEmpty(errorMsg))
                    {
                        break;
                    }
                    _ErrorManager.Log(errorMsg);
                }
                newFileName = Path.Combine(folder, string.Format("{0}_{1}{2}", baseFileName, index, extension));
                index++;
            }
            return newFileName;
        }

        /// <summary>
        /// Returns an empty string when the schedule may write into fileName: either the file does
        /// not exist, or its header matches storageInfo on single-revision mode, chain nodes,
        /// passphrase hash when encrypted, instance and database. Otherwise it returns a readable
        /// reason. Any exception, including one while reading the header, becomes error text
        /// instead of propagating. existingFileHeader keeps whatever header was read, even when a
        /// later check rejects the file.
        /// </summary>
        string CanWriteToFile(string fileName, StorageInfo storageInfo, out StorageInfo existingFileHeader)
        {
            existingFileHeader = null;
            try
            {
                // A missing file counts as writable and leaves existingFileHeader null, which
                // GetNewBackupRecommendation uses to tell a new file from an existing one.
                if (!File.Exists(fileName))
                {
                    return string.Empty;
                }

                try
                {
                    using (var fs = StreamCreator.GetReadStream(fileName))
                    {
                        var factory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
                        var infoReader = factory.CreateStorageInfoReader(new BinaryReader(fs));

                        // A null header means the file is not recognised as a backup.
                        existingFileHeader = infoReader.ReadInfo();
                        if (existingFileHeader == null)
                        {
                            return string.Format("File {0} is not backup.", fileName);
                        }
                    }
                }
                catch (Exception error)
                {
                    return ErrorManager.PrepareErrorText(error, string.Empty);
                }
                // A storage that holds a single revision, or an existing file that does, can never
                // share the file.
                if (storageInfo.SingleRevisionInFile || existingFileHeader.SingleRevisionInFile)
                {
                    return string.Format("File {0} can contain only only one backup", fileName);
                }

                // The flag sets are compared as a whole, so a schedule with Save and Compress
                // cannot write into a file saved with Save, Compress and Encrypt.
                if (storageInfo.ChainNodes != existingFileHeader.ChainNodes)
                {
                    return string.Format("Compression/encryption settings defined in the schedule is differ from current settings defined for the {0} file. New backup file will be created.", fileName);
                }

                // Reached only when both flag sets are equal, so the file is encrypted as well;
                // the stored passphrase hash must then match the one GetStorageInfo computed.
                if (((int)storageInfo.ChainNodes & (int)ChainNode.Encrypt) != 0)
                {
                    if (ByteArray.CompareBytes(storageInfo.PassPhraseHash, existingFileHeader.PassPhraseHash) != 0)
                    {
                        return string.Format("Encryption passphrase defined in the schedule is differ from passphrase used to encrypt data in the {0} file. New backup file will be created.", fileName);
                    }
                }

                // Only the instance part of each full name is compared, ignoring case; the
                // database name below is likewise compared ignoring case.
                if (string.Compare(InstanceNameWorker.GetIstanceFromFullName(storageInfo.Instance), InstanceNameWorker.GetIstanceFromFullName(existingFileHeader.Instance), true) != 0)
                {
                    return string.Format("SQL Server instance name defined in the schedule is differ from name in the {0} file. New backup file will be created.", fileName);
                }

                if (string.Compare(storageInfo.Database, existingFileHeader.Database, true) != 0)
                {
                    return string.Format("Database name defined in the schedule is differ from name in the {0} file. New backup file will be created.", fileName);
                }
                
                return string.Empty;
            }
            catch (Exception error)
            {
                return ErrorManager.PrepareErrorText(error, string.Empty);
            }
        }

        /// <summary>
        /// Save is always set; compression and encryption are added as flags. An empty or
        /// null passphrase gives a null hash. This StorageInfo is compared against file headers in
        /// CanWriteToFile.
        /// </summary>
        StorageInfo GetStorageInfo(ScheduleInfo schedule, string instanceName, string dbName)
        {
            var chainNodes = ChainNode.Save;
            if (schedule.Compress)
            {
                chainNodes |= ChainNode.Compress;
            }
            if (schedule.Encrypt)
            {
                chainNodes |= ChainNode.Encrypt;
            }

            // The hash is computed whenever a passphrase is set, even with Encrypt off;
            // CanWriteToFile only compares it for encrypted files.
            var hashCalculator = new HashCalculator();
            byte[] passPhraseHash;
            if (string.IsNullOrEmpty(schedule.PassPhrase))
                passPhraseHash = null;
            else
            {
                var passPhrase = schedule.PassPhrase;
                var passPhraseAsArray = System.Text.Encoding.ASCII.GetBytes(passPhrase);
                passPhraseHash = hashCalculator.ComputeHash(passPhraseAsArray);
            }

            // SingleRevisionInFile is the inverse of AllRevsToSingleFile, so for a schedule that
            // writes each revision to its own file, CanWriteToFile rejects every existing file.
            return new StorageInfo
                {
                    ChainNodes = chainNodes,
                    Instance = instanceName,
                    Database = dbName,
                    PassPhraseHash = passPhraseHash,
                    SingleRevisionInFile = !schedule.AllRevsToSingleFile
                };
        }

        /// <summary>
        /// A new backup set forces a Full backup into a newly named file. Otherwise, a single-file
        /// schedule reuses the last full revision's file if CanWriteToFile accepts it, and falls
        /// back to a new set if it does not. The final name comes from GetValidFileName, which may
        /// add a numeric suffix.
        /// </summary>
        public NewBackupRecommendation GetNewBackupRecommendation(LastRevInFileInfo lastFullRevision, 
            ScheduleInfo schedule, string sqlServerName, string dbName, DateTime currentDate, bool forceStartNewBackupset)
        {
            // True only for a non-full schedule when there is no last full revision or that
            // revision demands a full next one; a Full schedule always gives false.
            var enableDeduplication = schedule.BackupType != StorageSharedTypes.RevBackupType.Full && (lastFullRevision == null || lastFullRevision.NextRevMustBeFull);

            var livestorageInfo = GetStorageInfo(schedule, sqlServerName, dbName);
            
            // The schedule's XML is parsed so the weekly and biweekly rules can check today's
            // weekday.
            var time = ScheduleTime.LoadFromXml(schedule.Schedule);
            var reasonToNewBackupset = NeedStartNewBackupSet(lastFullRevision, schedule, currentDate, time, forceStartNewBackupset);
            var startNewBackupset = !string.IsNullOrEmpty(reasonToNewBackupset);

            var fileStorageType = GetStorageType(schedule, startNewBackupset);
            var backupType = startNewBackupset ? StorageSharedTypes.RevBackupType.Full : schedule.BackupType;
            var shortBackupType = StorageFileNameGenerator.BackupTypeToShortString(backupType, fileStorageType);

            string defaultFileName;
            // need to start new backupset because one of the conditions is met
            // or schedule doesn't have all backups to the single file
            if (startNewBackupset || !schedule.AllRevsToSingleFile)
            {
                defaultFileName = _FileNameGenerator.GetBackupNewFileName(schedule, sqlServerName, dbName, shortBackupType, currentDate);
            }
            else
            {
                // schedule have flag "all backups to the single file" and conditions of created new file are not met
                // we should use file from the last backup in this case
                defaultFileName = lastFullRevision.FileName;
                StorageInfo existingStorageInfo;
                // The incompatibility reason replaces the empty one, so it is reported in the
                // recommendation below.
                reasonToNewBackupset = CanWriteToFile(defaultFileName, livestorageInfo, out existingStorageInfo);
                if (!string.IsNullOrEmpty(reasonToNewBackupset))
                {
                    // force to create new file even if schedule have flag - have all backups to the same file
                    startNewBackupset = true;
                    fileStorageType = StorageSharedTypes.RevStorageType.AllFragments;
                    backupType = StorageSharedTypes.RevBackupType.Full;
                    shortBackupType = StorageFileNameGenerator.BackupTypeToShortString(backupType, fileStorageType);
                    defaultFileName = _FileNameGenerator.GetBackupNewFileName(schedule, sqlServerName, dbName, shortBackupType, currentDate);
                }
            }

            // Example: server S, database D, schedule 5 and reason "daily" give "Creating new
            // backup file for the S.D database; ScheduleId: 5; reason: daily".
            if (!string.IsNullOrEmpty(reasonToNewBackupset))
            {
                reasonToNewBackupset = string.Format("Creating new backup file for the {0}.{1} database; ScheduleId: {2}; reason: {3}", sqlServerName, dbName, schedule.Id, reasonToNewBackupset);
            }
            StorageInfo existingStorageInfo2;
            // For a new set the name only has to be free on disk; for a reused file CanWriteToFile
            // runs again and existingStorageInfo2 receives its header.
            var newFileName = GetValidFileName(defaultFileName, livestorageInfo, startNewBackupset, out existingStorageInfo2);

            // Unknown (all revisions to one file) is resolved here. An existing compatible
            // file means the backup is deduplicated into it; a missing file means a new
            // single-revision file.
            if (fileStorageType == StorageSharedTypes.RevStorageType.Unknown)
            {
                fileStorageType = existingStorageInfo2 != null ? StorageSharedTypes.RevStorageType.ChangedFragments : StorageSharedTypes.RevStorageType.AllFragments;
            }
            
            var result = new NewBackupRecommendation(newFileName, fileStorageType, backupType, enableDeduplication, reasonToNewBackupset);
            return result;
        }

        /// <summary>
        /// Returns a reason to start a new backup set, or an empty string to continue the current
        /// one; the first matching check wins. A missing, flagged, corrupted or offline last full
        /// revision always gives a reason. After that, non-full schedules get an empty string, and
        /// only full schedules go on to the skip-upload, file-existence, same-day and
        /// recreation-period checks.
        /// </summary>
        string NeedStartNewBackupSet(LastRevInFileInfo lastFullRevision, ScheduleInfo schedule, DateTime currentDate, ScheduleTime time, bool forceStartNewBackupset)
        {
            if (lastFullRevision == null)
            {
                return "Previous full backup was not found.";
            }

            if (lastFullRevision.NextRevMustBeFull || forceStartNewBackupset)
            {
                return "It was recommended to create full backup.";
            }

            if (lastFullRevision.ValidationStatus == ValidationStatus.Corrupted ||
                lastFullRevision.ValidationStatus == ValidationStatus.CorruptedAbsentInRecovery)
            {
                return "It was recommended to create full backup.";
            }

            if (!lastFullRevision.Online)
            {
                return "Previous full backup is offline.";
            }

            if (schedule.BackupType != StorageSharedTypes.RevBackupType.Full)
            {
                // nothing, because we need new file only for full backup. Next version for diff. and log backups uses not the date of last full revision

                return string.Empty;
            }

            if (lastFullRevision.SkipUploadRevisionType != RevBackupTypeFlags.None)
            {
                return string.Format("SkipUploadRevisionType = {0}", lastFullRevision.SkipUploadRevisionType);
            }

            if (lastFullRevision == null)
            {
                return "Previous backup is missed.";
            }

            if (!IoWorker.FileExists(lastFullRevision.FileName))
            {
                return "Previous backup doesn't exist.";
            }

            if (lastFullRevision.NextRevMustBeFull)
            {
                return "\"Do not deduplicate next backup\" flag is enabled.";
            }

            // A full revision already made today keeps the current set whatever the period below,
            // including the per-backup and per-revision settings.
            if (lastFullRevision.LastRevDate.Date == currentDate.Date)
            {
                return string.Empty;
            }

            switch (schedule.StorageRecreationPeriod)
            {
                case TypeCreateNewStorageFile.DisabledCreationOfTheFile:
                    return string.Empty;

                case TypeCreateNewStorageFile.UseNewStorageFileMonthly:
                    // Example: a file created on 10 March allows a new set from 10 April;
                    // DateTime.AddMonths clamps to the month's end, so a file from 31 January
                    // allows one from 28 or 29 February.
                    var newRevDate = lastFullRevision.FileCreationDate.AddMonths(1);
                    if (currentDate.Date < newRevDate.Date)
                    {
                        return string.Empty;
                    }
                    return string.Format("monthly; previous file date: {0}", lastFullRevision.FileCreationDate);
                case TypeCreateNewStorageFile.UseNewStorageFileBiWeekly:
                    // Counts whole calendar days. Example: a file created on a Monday gives 14 on
                    // the Monday two weeks later, so a new set starts then if Monday is a
                    // scheduled day; otherwise it waits for the first scheduled day after that.
                    var oldDays = (currentDate.Date - lastFullRevision.FileCreationDate.Date).TotalDays;
                    if (oldDays < 14)
                    {
                        return string.Empty;
                    }

                    if (DayOfWeekUtils.IsThatDay(time.DaysOfWeek, currentDate.DayOfWeek))
                    {
                        return string.Format("biweekly");
                    }
                    return string.Empty;
                case TypeCreateNewStorageFile.UseNewStorageFileWeekly:
                    // Same rule as biweekly, with a seven-day minimum.
                    if ((currentDate.Date - lastFullRevision.FileCreationDate.Date).TotalDays < 7)
                    {
                        return string.Empty;
                    }

                    if (DayOfWeekUtils.IsThatDay(time.DaysOfWeek, currentDate.DayOfWeek))
                    {
                        return string.Format("weekly");
                    }
                    return string.Empty;
                // These two always start a new set once the same-day check above has passed.
                case TypeCreateNewStorageFile.CreateNewFileForEachBackup:
                    return "daily";
                case TypeCreateNewStorageFile.CreateNewFileForEachRevision:
                    return "\"All backups to a single file\" is disabled";
                default:
                    // An unrecognised period is reported through the error manager and never
                    // starts a new set.
                    var msg = string.Format("Field CreateNeedStorage has value {0}", schedule.StorageRecreationPeriod.GetHashCode());
                    _ErrorManager.AddError(msg);
                    return string.Empty;
            }
        }

        /// <summary>
        /// The order of checks decides the result. A new set always gets its own file. Non-full
        /// schedules return Stream before the single-file and deduplication flags are looked at.
        /// Unknown is resolved later from whether a compatible file exists.
        /// </summary>
        StorageSharedTypes.RevStorageType GetStorageType(ScheduleInfo schedule, bool newBackupSet)
        {
            if (newBackupSet)
            {
                return StorageSharedTypes.RevStorageType.AllFragments;
            }

            if (schedule.BackupType != StorageSharedTypes.RevBackupType.Full)
            {
                return StorageSharedTypes.RevStorageType.Stream;
            }

            if (schedule.AllRevsToSingleFile)
            {
                return StorageSharedTypes.RevStorageType.Unknown;
            }

            // Reached only for full schedules that write each revision to its own file: without
            // deduplication every fragment is stored, with it only the changed fragments.
            if (!schedule.Deduplicate)
            {
                return StorageSharedTypes.RevStorageType.AllFragments;
            }

            return StorageSharedTypes.RevStorageType.ChangedFragments;
        }
    }
}
