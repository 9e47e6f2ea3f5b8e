/*
 * Binds a repository service to one session, upload and revision so that the revision can be
 * committed and its data sent. CommitRevision hands the service's commit call to the inherited
 * RepoDoIt under the label "CommitRevision". CreateSectionSender builds a SectionSender for the
 * same session and upload id, sets a traffic shaper from the current upload-speed setting, and
 * passes on this proxy's UploadProgress. All identifiers are fixed at construction, so each proxy
 * serves a single upload and revision pair.
 */
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;
using System;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    /// <summary>
    /// Proxy for upload to revision
    /// </summary>
    class CloudUploadLocationProxy : ServiceRequestExecutor, IUploadLocationProxy
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor. Only the commit reads the revision id, and only the sender
        /// reads the upload id.
        /// </summary>
        private readonly IRepositoryService _RepoService;
        private readonly Guid _SessionKey;
        private readonly Guid _UploadId;
        private readonly Guid _RevisionId;

        #endregion // Fields


        /// <summary>
        /// Construct object
        /// </summary>
        /// <param name="repoService">Interface to repository</param>
        /// <param name="sessionKey">Session's key</param>
        /// <param name="uploadId">Upload identifier</param>
        /// <param name="revisionId">Revision identifier</param>
        public CloudUploadLocationProxy(IErrorManager errorManager, SettingsStorage settingsStorage, IRepositoryService repoService, Guid sessionKey, Guid uploadId, Guid revisionId)
            : base (errorManager, settingsStorage)
        {
            _RepoService = repoService;
            _SessionKey = sessionKey;
            _UploadId = uploadId;
            _RevisionId = revisionId;
        }

        #region IUploadLocationProxy members

        /// <summary>
        /// Commit revision
        /// </summary>
        /// <returns></returns>
        public OperationResult CommitRevision()
        {
            // The service call is passed to RepoDoIt as a delegate together with its label, and
            // whatever RepoDoIt yields is returned as is.
            var oResult = RepoDoIt("CommitRevision", () => _RepoService.CommitRevision(_SessionKey, _RevisionId));
            return oResult;
        }

        /// <summary>
        /// Create sender for revision
        /// </summary>
        /// <returns>Sender for revision</returns>
        public ISectionSender CreateSectionSender()
        {
            // The speed is read on every call, so a changed WantedUploadSpeed affects only senders
            // created after the change.
            var wantedSpeed = _SettingsStorage.WantedUploadSpeed;
            var oTrafficShaper = new TrafficShaper(wantedSpeed);
            // DebugInfoUploader.SendData passes the same packet count and packet size constants
            // from BaseRevisionSender.
            var oResult = new SectionSender(_ErrorManager, _SettingsStorage, _RepoService, _SessionKey, _UploadId, BaseRevisionSender.PacketCountInSet, BaseRevisionSender.PacketSize) { TrafficShaper = oTrafficShaper, UploadProgress = UploadProgress };
            return oResult;
        }
        #endregion // IUploadLocationProxy members
    }
}
