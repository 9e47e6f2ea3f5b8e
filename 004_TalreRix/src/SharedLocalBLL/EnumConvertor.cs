/*
 * Turns enum values from the data-access, repository, storage and cloud layers into display
 * labels, and maps the cloud-side backup and storage enums onto the shared storage enums. Most
 * methods are single switches, but they differ on unlisted values: some return a fallback
 * ("Unknown" or an empty string) and others throw, so a caller must know which kind it is calling.
 * The one method with real logic merges the upload statuses of a revision's several locations into
 * one label. It ranks them with the private priority helper, then turns mixed completed states
 * into the processing label. The UploadStatus alias makes every unqualified UploadStatus here the
 * DAL enum.
 */
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;
using System;

namespace TalreRix.SharedLocalBLL
{
    public static class EnumConvertor
    {
        /// <summary>
        /// Restore and RestoreFileListOnly share the label "restore". Any value not listed returns
        /// an empty string instead of throwing.
        /// </summary>
        public static string OperationTypeToString(OperationType type)
        {
            switch (type)
            {
                case OperationType.Backup:
                    return "backup";
                case OperationType.Restore:
                case OperationType.RestoreFileListOnly:
                    return "restore";
                case OperationType.ConvertToSqlServerBackup:
                    return "merge";
                default:
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Unknown is shown as "Select". Any value outside the six listed throws
        /// NotImplementedException, with the numeric value as the message.
        /// </summary>
        public static string TypeCreateNewStorageFileToString(TypeCreateNewStorageFile type)
        {
            switch (type)
            {
                case TypeCreateNewStorageFile.Unknown:
                    return "Select";
                case TypeCreateNewStorageFile.Never:
                    return "Never";
                case TypeCreateNewStorageFile.Monthly:
                    return "Monthly";
                case TypeCreateNewStorageFile.Weekly:
                    return "Weekly";
                case TypeCreateNewStorageFile.Daily:
                    return "Daily";
                case TypeCreateNewStorageFile.Always:
                    return "Always";
                default:
                    throw new NotImplementedException(((int)type).ToString());
            }
        }

        /// <summary>
        /// Maps integer codes to recovery models: 1 gives Full, 2 gives BulkLogged and 3 gives
        /// Simple. Zero, negative or any other number throws ArgumentException, with the number in
        /// the message.
        /// </summary>
        public static RecoveryModelType RecoveryModelTypeFromInt(int type)
        {
            switch (type)
            {
                case 1:
                {
                    return RecoveryModelType.Full;
                }
                case 2:
                {
                    return RecoveryModelType.BulkLogged;
                }
                case 3:
                {
                    return RecoveryModelType.Simple;
                }
                default:
                {
                    throw new ArgumentException("unknown type: " + type.ToString());
                }
            }
        }

        /// <summary>
        /// Any value not listed throws NotImplementedException, with its numeric value as the
        /// message.
        /// </summary>
        public static string BackupStatusToString(BackupStatus status)
        {
            switch (status)
            {
                case BackupStatus.Wait:
                    return "Wait";
                case BackupStatus.InProgress:
                    return "In progress";
                case BackupStatus.Completed:
                    return "Completed";
                case BackupStatus.Failed:
                    return "Failed";
                default:
                    throw new NotImplementedException(((int)status).ToString());
            }
        }

        /// <summary>
        /// Returns an empty string when HasRev2Loc is false. A single location is passed straight
        /// to the per-status overload. With several locations, it picks the highest-ranked status
        /// and then applies the mixed-state overrides below.
        /// </summary>
        public static string UploadStatusToString(LocalRevisionInfo revision)
        {
            if (!revision.HasRev2Loc)
            {
                return String.Empty;
            }
            if (revision.UploadLocations.Length == 1)
            {
                return UploadStatusToString(revision.UploadLocation.UploadStatus);
            }

            // The flags record which kinds of status appear among the locations. PendingDelayed
            // counts as pending, not delayed.
            bool delay = false;
            bool completed = false;
            bool pending = false;

            // The first location's status is the seed. The loop checks that location again, which
            // leaves the result unchanged.
            var bestStatus = revision.UploadLocations[0].UploadStatus;
            foreach (var uploadLocation in revision.UploadLocations)
            {
                switch (uploadLocation.UploadStatus)
                {
                    case UploadStatus.Completed:
                        completed = true;
                        break;
                    case UploadStatus.Delayed:
                        delay = true;
                        break;
                    case UploadStatus.Pending:
                    case UploadStatus.PendingDelayed:
                        pending = true;
                        break;
                }

                // The strict less-than keeps the earliest location among equal ranks. Every status
                // ranked 1 ties, so whichever of them comes first wins when nothing ranks higher.
                // For example, Failed followed by Pending stays Failed.
                if (GetPriority(bestStatus) < GetPriority(uploadLocation.UploadStatus))
                {
                    bestStatus = uploadLocation.UploadStatus;
                }
            }

            // The ranking alone would show Completed whenever any location has finished. These
            // overrides report "Processing" instead while other locations are still delayed or
            // pending. Completed plus Delayed ranks Completed (4 over 3) but becomes InProgress.
            // Completed plus PendingDelayed also becomes InProgress. Delayed plus Pending stays
            // Delayed, and all Completed stays Completed.
            if (delay && completed)
            {
                bestStatus = UploadStatus.InProgress;
            }
            else if (completed && pending)
            {
                bestStatus = UploadStatus.InProgress;
            }

            return UploadStatusToString(bestStatus);
        }

        /// <summary>
        /// A higher number wins in the multi-location merge. The default branch covers more than
        /// the pending values: Failed, Canceled, Released, InQueue, BackupError and Broken all rank
        /// 1 as well.
        /// </summary>
        private static int GetPriority(UploadStatus status)
        {
            switch (status)
            {
                case UploadStatus.InProgress:
                    return 5;
                case UploadStatus.Completed:
                    return 4;
                case UploadStatus.Delayed:
                    return 3;
                case UploadStatus.Skipped:
                    return 2;
                default:
                    // Pending (Pending, PendingDelayed)
                    return 1;
            }
        }

        /// <summary>
        /// InProgress is labelled "Processing", and Delayed and PendingDelayed share "Delayed". Any
        /// value not listed throws NotImplementedException, with its numeric value as the message.
        /// </summary>
        public static string UploadStatusToString(UploadStatus status)
        {
            switch (status)
            {
                case UploadStatus.Completed:
                    return "Completed";
                case UploadStatus.Skipped:
                    return "Skipped";
                case UploadStatus.Pending:
                    return "Pending";
                case UploadStatus.InProgress:
                    return "Processing";
                case UploadStatus.Delayed:
                case UploadStatus.PendingDelayed:
                    return "Delayed";
                case UploadStatus.Canceled:
                    return "Canceled";
                case UploadStatus.Failed:
                    return "Failed";
                case UploadStatus.Released:
                    return "Released";
                case UploadStatus.InQueue:
                    return "In queue";
                case UploadStatus.BackupError:
                    return "Backup error";
                case UploadStatus.Broken:
                    return "Broken";
                default:
                {
                    throw new NotImplementedException(((int)status).ToString());
                }
            }
        }

        /// <summary>
        /// Any range type not listed throws NotImplementedException, with its numeric value as the
        /// message.
        /// </summary>
        public static string HistoryRangeTypeToString(HistoryRangeType rangeType)
        {
            switch (rangeType)
            {
                case HistoryRangeType.Last24Hours:
                    return "Last 24 hours";
                case HistoryRangeType.Last30Days:
                    return "Last 30 days";
                case HistoryRangeType.Last7Days:
                    return "Last 7 days";
                case HistoryRangeType.Custom:
                    return "Custom";
                default:
                    throw new NotImplementedException(((int)rangeType).ToString());
            }
        }

        /// <summary>
        /// Overload for the cloud-side enum. Its Log value gets the same "Transaction log" label as
        /// TransactionLog in the shared-enum overload. Unlisted values return "Unknown" instead of
        /// throwing.
        /// </summary>
        public static string RevBackupTypeToString(CloudBLL.BLL.RevBackupType revBackupType)
        {
            switch (revBackupType)
            {
                case CloudBLL.BLL.RevBackupType.Full:
                    return "Full";
                case CloudBLL.BLL.RevBackupType.Differential:
                    return "Differential";
                case CloudBLL.BLL.RevBackupType.Log:
                    return "Transaction log";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Same labels as the cloud overload, and it also falls back to "Unknown" for unlisted
        /// values, including the Unknown member.
        /// </summary>
        public static string RevBackupTypeToString(TalreRix.StorageSharedTypes.RevBackupType revBackupType)
        {
            switch (revBackupType)
            {
                case TalreRix.StorageSharedTypes.RevBackupType.Full:
                    return "Full";
                case TalreRix.StorageSharedTypes.RevBackupType.Differential:
                    return "Differential";
                case TalreRix.StorageSharedTypes.RevBackupType.TransactionLog:
                    return "Transaction log";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// The storage type matters only for Full backups: Full with ChangedFragments storage
        /// becomes "Full deduplicated". Unlike RevBackupTypeToString, an unlisted type such as
        /// Unknown throws NotSupportedException. A value that ConvertBackupType mapped to Unknown
        /// will therefore throw here.
        /// </summary>
        public static string BackupTypeToDesc(TalreRix.StorageSharedTypes.RevBackupType backupType, TalreRix.StorageSharedTypes.RevStorageType storageType)
        {
            switch (backupType)
            {
                case TalreRix.StorageSharedTypes.RevBackupType.Full:
                    if (storageType == TalreRix.StorageSharedTypes.RevStorageType.ChangedFragments)
                    {
                        return "Full deduplicated";
                    }
                    return "Full";
                case TalreRix.StorageSharedTypes.RevBackupType.Differential:
                    return "Differential";
                case TalreRix.StorageSharedTypes.RevBackupType.TransactionLog:
                    return "Transaction log";
                default:
                    throw new NotSupportedException(backupType.ToString());
            }
        }

        /// <summary>
        /// Unknown and any value not listed both become the shared Unknown. This call never throws.
        /// </summary>
        public static TalreRix.StorageSharedTypes.RevBackupType ConvertBackupType(CloudBLL.BLL.RevBackupType revBackupType)
        {
            switch (revBackupType)
            {
                case CloudBLL.BLL.RevBackupType.Differential:
                    return TalreRix.StorageSharedTypes.RevBackupType.Differential;
                case CloudBLL.BLL.RevBackupType.Full:
                    return TalreRix.StorageSharedTypes.RevBackupType.Full;
                case CloudBLL.BLL.RevBackupType.Log:
                    return TalreRix.StorageSharedTypes.RevBackupType.TransactionLog;
                case CloudBLL.BLL.RevBackupType.Unknown:
                default:
                    return TalreRix.StorageSharedTypes.RevBackupType.Unknown;
            }
        }
        /// <summary>
        /// SingleFile and Striped both collapse to AllFragments, so the difference between them is
        /// lost after conversion. Deduplication becomes ChangedFragments, the storage type that
        /// BackupTypeToDesc labels "Full deduplicated" for full backups.
        /// </summary>
        public static TalreRix.StorageSharedTypes.RevStorageType ConvertStorageType(CloudBLL.BLL.RevStorageType revStorageType)
        {
            switch (revStorageType)
            {
                case CloudBLL.BLL.RevStorageType.SingleFile:
                    return TalreRix.StorageSharedTypes.RevStorageType.AllFragments;
                case CloudBLL.BLL.RevStorageType.Striped:
                    return TalreRix.StorageSharedTypes.RevStorageType.AllFragments;
                case CloudBLL.BLL.RevStorageType.Deduplication:
                    return TalreRix.StorageSharedTypes.RevStorageType.ChangedFragments;
                case CloudBLL.BLL.RevStorageType.Unknown:
                default:
                    return TalreRix.StorageSharedTypes.RevStorageType.Unknown;
            }
        }

        /// <summary>
        /// Data is labelled "Rows Data". Unlisted file types return "Unknown" instead of throwing.
        /// </summary>
        public static string FileTypeToString(DatabaseFileType fileType)
        {
            switch (fileType)
            {
                case DatabaseFileType.Data:
                    return "Rows Data";
                case DatabaseFileType.Log:
                    return "Log";
                case DatabaseFileType.FileStream:
                    return "Filestream";
                case DatabaseFileType.FullText:
                    return "Full Text";
                default:
                    return "Unknown";
            }
        }
    }
}
