/*
 * Supports uploading encrypted backups to cloud storage. FindRevision locates a revision in a
 * local storage file and keeps its revision header, its backup size and a storage header marked as
 * encrypted; GetTotalBlockCountForSendingLog later rereads that file to size the fragment log. The
 * checksum methods exchange CRC data with the server through a lazily created SdfChecksumWorker,
 * so GetChecksumsForSending must run before MarkChecksumsAsSent or SetValidationResultFromServer
 * use it. Server validation results are split into corrupted and valid groups, written back to the
 * local revision records in batches, and recorded as history events and application event log
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.AgentBLL.EventLogs;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using UmsForAgent;
using EventId = TalreRix.SharedLocalBLL.DAL.EventId;

namespace TalreRix.AgentBLL.Uploading
{
    public class LocalStorageUploadHelper : ILocalStorageUploadHelper
    {
        /// <summary>
        /// Created on the first GetChecksumsForSending call and reused by the marking methods.
        /// </summary>
        ISdfChecksumWorker _SdfWorker;

        private readonly IErrorManager _ErrorManager;

        private readonly SettingsStorage _SettingsStorage;

        public RepositoryCode.StorageInfo StorageInfo { get; private set;}

        public RepositoryBLL.Domain.Revision RevisionForUpload { get; private set; }

        public RepositoryBLL.RepoSections.RevHeader RevisionInfo { get; private set; }

        public long BackupSize { get; private set; }

        public string LocalStorageFile { get; private set; }

        public LocalStorageUploadHelper(IErrorManager errorManager, SettingsStorage settingsStorage)
        {
            _ErrorManager = errorManager;

            _SettingsStorage = settingsStorage;
        }

        /// <summary>
        /// Returns false and logs an error when the file is missing or holds no revision with the
        /// GUID; LocalStorageFile is set as soon as the file exists, before the revision lookup.
        /// </summary>
        public bool FindRevision(Guid revisionGuid, string storageFile, string sqlServerInstance, string database, string passphase)
        {
            if (!File.Exists(storageFile))
            {
                _ErrorManager.AddError("The {0} containing backups of the {1}.{2} database was not found.", storageFile, sqlServerInstance, database);
                return false;
            }

            LocalStorageFile = storageFile;

            using (var dbViewer = new DbViewer(storageFile, _ErrorManager))
            {
                RevisionForUpload = dbViewer.GetRevision(revisionGuid);

                if (RevisionForUpload == null)
                {
                    _ErrorManager.AddError("The {2}.{3} database backup created on {4} was not found in the {1} file.\r\nRevision Id: {0}",
                        revisionGuid, storageFile, sqlServerInstance, database, "");
                    return false;
                }

                // The revision's Offset locates its header inside the storage file; BackupSize is
                // copied from that header.
                RevisionInfo = dbViewer.GetRevisionInfo(RevisionForUpload.Offset);

                BackupSize = RevisionInfo.BackupSize;

                CreateStorageInfo(passphase, dbViewer);
            }

            return true;
        }

        /// <summary>
        /// The header is converted to its domain form, flagged as encrypted and given the
        /// passphrase hash, so StorageInfo describes the encrypted copy rather than the local file
        /// as stored.
        /// </summary>
        private void CreateStorageInfo(string passphase, DbViewer dbViewer)
        {
            var revStorageInfo = dbViewer.GetFileHeader();

            StorageInfo = Repo2Domain.Convert(revStorageInfo);
            StorageInfo.ChainNodes |= RepositoryCode.ChainNode.Encrypt;
            StorageInfo.PassPhraseHash = RepositoryBLL.RepoSections.StorageInfo.GetHashOfPassphrase(passphase);
        }

        public RepositoryCode.ChecksumInfo[] GetChecksumsForSending()
        {
            // Resets the corruption flag before a new checksum exchange;
            // SetValidationResultFromServer sets it again from the server reply.
            HaveCorruptedRevisionsOnServer = false;

            if (_SdfWorker == null)
            {
                _SdfWorker = new SdfChecksumWorker(_SettingsStorage);
            }

            // Each local checksum is converted to the byte form sent to the server, keeping its
            // corrupted flag and revision GUID.
            return _SdfWorker
                .GetChecksumsForSending()
                .Select(x => new RepositoryCode.ChecksumInfo
                {
                    Checksum = BitConverter.GetBytes(x.Checksum),
                    Corrupted = x.Corrupted,
                    RevisionGuid = x.RevisionId

                }).ToArray();
        }

        /// <summary>Отметить как отправленные CRC-суммы последних ревизий.</summary>
        public void MarkChecksumsAsSent(RepositoryCode.ChecksumInfo[] checksums, bool isSentSuccess)
        {
            // The joined GUID list is used only in the log messages.
            var guids = new string[checksums.Length];
            for (int i = 0; i < guids.Length; i++)
            {
                guids[i] = checksums[i].RevisionGuid.ToString();
            }
            var gs = string.Join(", ", guids);

            if (isSentSuccess)
            {
                _ErrorManager.Log("CRC-64 checksums for encrypted database backups was successfully uploaded to the Cloud Storage.\r\nRevision Id(s): {0}",
                    gs);
                // Revisions are marked as sent only after a successful send; a failed send is only
                // logged.
                _SdfWorker.MarkChecksumsAsSent(checksums
                    .Select(x => x.RevisionGuid)
                    .ToArray());
            }
            else
            {
                _ErrorManager.Log("An error occurred when attempting to upload CRC-64 checksums to the Cloud Storage.\r\nRevision Id(s): {0}",
                    gs);
            }
        }

        public bool HaveCorruptedRevisionsOnServer { get; private set; }

        public List<Guid> SetValidationResultFromServer(List<TalreRix.StorageSharedTypes.RevisionCheckResult> revList)
        {
            var revisionGuids = new List<Guid>();

            // A null reply returns an empty list and leaves HaveCorruptedRevisionsOnServer as it
            // was.
            if (revList == null)
            {
                return revisionGuids;
            }

            HaveCorruptedRevisionsOnServer = false;

            var corruptedRevisions_needUpload = new List<Guid>();
            var corruptedRevisions_noNeedUpload = new List<Guid>();
            var validRevisions = new List<Guid>();

            foreach (var result in revList)
            {
                // WORK WITH EACH REVISION
                revisionGuids.Add(result.RevisionID);

                // Corrupted revisions are split by NeedReUpload, so one reply leads to up to three
                // MarkRevisions calls, each skipped when its list is empty.
                if (result.IsCorrupted)
                {
                    HaveCorruptedRevisionsOnServer = true;
                    if (result.NeedReUpload)
                    {
                        corruptedRevisions_needUpload.Add(result.RevisionID);
                    }
                    else
                    {
                        corruptedRevisions_noNeedUpload.Add(result.RevisionID);
                    }
                }
                else
                {
                    validRevisions.Add(result.RevisionID);
                }
            }

            MarkRevisions(corruptedRevisions_needUpload, isCorrupted: true, needUpload: true);
            MarkRevisions(corruptedRevisions_noNeedUpload, isCorrupted: true, needUpload: false);
            MarkRevisions(validRevisions, isCorrupted: false, needUpload: false);

            // Return all revisions
            return revisionGuids;
        }

        private void MarkRevisions(List<Guid> revisionGuids, bool isCorrupted, bool needUpload)
        {
            if (revisionGuids.Count == 0)
            {
                return;
            }

            // Revisions are processed in groups of at most 100 GUIDs per condition: 250 GUIDs run
            // as 100, 100 and 50, then one application log entry counts all 250.
            const int maxAtOnce = 100;
            int startIndex = 0;
            while (startIndex < revisionGuids.Count)
            {
                var leftRevCount = revisionGuids.Count - startIndex;
                var count = leftRevCount > maxAtOnce
                    ? maxAtOnce
                    : leftRevCount;

                var queryString = revisionGuids.GetRange(startIndex, count);
                var whereString = GetWhere(queryString);

                if (isCorrupted)
                {
                    _SdfWorker.MarkAsCorruptedInCloud(whereString, needUpload);
                }
                else
                {
                    _SdfWorker.MarkAsValidInCloud(whereString);
                }

                // The worker calls take the bare condition, while the revision query used for
                // history events needs the WHERE keyword in front.
                whereString = "WHERE " + whereString;
                RegisterEvents(whereString, isCorrupted);

                startIndex += maxAtOnce;
            }

            RegisterEventsInAppLog(revisionGuids.Count, isCorrupted);
        }

        /// <summary>
        /// Produces a condition such as [Guid] IN ('g1', 'g2') from the GUIDs' default string form.
        /// </summary>
        private string GetWhere(List<Guid> revisionIds)
        {
            var idStrings = new string[revisionIds.Count];

            for (int i = 0; i < idStrings.Length; i++)
            {
                idStrings[i] = "'" + revisionIds[i].ToString() + "'";
            }
            var ids = string.Join(", ", idStrings);

            ids = "[Guid] IN (" + ids + ")";
            return ids;
        }

        private void RegisterEvents(string whereCondition, bool isCorrupted)
        {
            if (string.IsNullOrEmpty(whereCondition))
            {
                return;
            }

            var whereSql = new SqlQueryPart(whereCondition);
            // Reads back the revisions matched by the same condition, so one history event is
            // registered per revision record.
            var revisions = _SettingsStorage.Revisions.Select(0, JoinType.None, whereSql, "");

            var eventId = isCorrupted ? EventId.RevisionCorrupted : EventId.GoodChecksumValidationResult;
            var errorLevel = isCorrupted ? EventsType.CorruptedChain : EventsType.ValidRevChain;
                    
            foreach (var revInfo in revisions)
            {
                RegisterEvents(eventId, revInfo, errorLevel);
            }
        }

        /// <summary>Регистрация в БД истории события</summary>
        private void RegisterEvents(
            SharedLocalBLL.DAL.EventId eventId, LocalRevisionInfo revision, EventsType errorLevel)
        {
            // Errors are logged instead of thrown, so one failing event does not stop registration
            // of the rest of the batch.
            try
            {
                var ei = new EventsInfo
                {
                    EventId = eventId,
                    Message = null,
                    RevisionId = revision.Id, 
                    Revision = revision,
                    Date = new DateTimeController(DateTime.Now),
                    Action = ActionType.UploadToStorage,
                    Severity = errorLevel,
                };

                _SettingsStorage.Events.RegisterEvent(ei);

                var em = ei.GetEventMessage();

                _ErrorManager.Log(em);
            }
            catch (Exception exc)
            {
                _ErrorManager.AddError(exc);
            }
        }

        private void RegisterEventsInAppLog(int revCount, bool isCorrupted)
        {
            EventsType severity;
            string message_body;

            if (isCorrupted)
            {
                severity = EventsType.CorruptedChain;
                // The wording follows the count, e.g. 1 gives "1 backup is corrupted" and 3 gives
                // "3 backups are corrupted".
                var firstPart = revCount == 1 ? "backup is" : "backups are";
                message_body = string.Format("Checksum error occurred when validating backup integrity in the GalviRen Backup web storage. {0} {1} corrupted.",
                    revCount, firstPart);
            }
            else
            {
                severity = EventsType.ValidRevChain;
                var firstPart = revCount == 1 ? "backup was" : "backups were";
                message_body = string.Format("{0} {1} successfully validated in the GalviRen Backup web storage.",
                    revCount, firstPart);
            }

            // Valid results are written as Information entries; corrupted ones as Error entries
            // under the corruption event id.
            if (severity == EventsType.ValidRevChain)
            {
                AgentEventLog.Inst.WriteEntry(message_body,
                    System.Diagnostics.EventLogEntryType.Information, EventId.GoodChecksumValidationResult, TaskCategory.General);
            }
            else
            {
                AgentEventLog.Inst.WriteEntry(message_body,
                    severity == EventsType.CorruptedChain ? System.Diagnostics.EventLogEntryType.Error : System.Diagnostics.EventLogEntryType.Warning,
                    EventId.RevisionCorrupted, TaskCategory.General);
            }
        }

        private void ApplyDebugOptions()
        {
            var debugConfig = new DebugConfig();
            if (debugConfig.IsDebugActiveted)
            {
                this.StorageInfo.Database = debugConfig.TryGetDbName(this.StorageInfo.Instance, this.StorageInfo.Database);
                this.StorageInfo.Instance = debugConfig.TryGetSqlServerName(this.StorageInfo.Instance);
            }
        }

        /// <summary>
        /// Relies on FindRevision having set LocalStorageFile and RevisionInfo; returns 0 when no
        /// file is set or when the hash marker read from the fragment table position fails.
        /// </summary>
        public int GetTotalBlockCountForSendingLog()
        {
            if (!string.IsNullOrEmpty(LocalStorageFile))
            {
                using (var readStream = StreamCreator.GetBinaryReader(LocalStorageFile))
                {
                    readStream.BaseStream.Position = RevisionInfo.FragmentTableBounds.Start;

                    var hashMarkerReader = new HashMarkerReaderForLog(readStream);
                    if (!hashMarkerReader.ReadAtSectionEnd())
                    {
                        _ErrorManager.AddError("Hash marker error: 0x03. File '{0}'", LocalStorageFile);
                        return 0;
                    }

                    // Counts 64 KB blocks and always adds one: a length of 131072 gives 3 and a
                    // length of 100000 gives 2.
                    var blocks = (int)(hashMarkerReader.FragmentLength / 65536L) + 1;
                    return blocks;
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
