/*
 * Gives callers one IRevUploader that checks the license for the revision's backup type and hands
 * the upload to an uploader for the storage type currently set in the configuration. The inner
 * uploader is created on first use and is replaced whenever the configured type changes between
 * uploads, with the old one disposed if it is disposable. The other members forward to the current
 * inner uploader and return defaults when none exists yet.
 */
using System;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Uploading.Azure;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.SharedLocalBLL.UmsLight;
using TalreRix.StorageSharedTypes;
using RevBackupType = TalreRix.StorageSharedTypes.RevBackupType;

namespace TalreRix.AgentBLL.Uploading
{
    /// <summary>
    /// Chooses an appropriate uploader for the revision. 
    /// </summary>
    /// <remarks>
    /// For now supports the following storages:
    /// - Azure uploader;
    /// - Storage service uploader;
    /// </remarks>
    public class FacadeCloudUploader : IRevUploader
    {
        #region Fields (6)

        /// <summary>
        /// Inner uploader for the last used storage type; null until UploadRevision first gets past
        /// the license checks.
        /// </summary>
        private ICloudRevUploader _Uploader;
        private readonly IErrorManager _ErrorManager;
        private readonly SettingsStorage _Settings;
        private readonly FeaturesManager _FeatureManager;
        private readonly ICloudServiceFactory _ServiceFactory;
        private readonly IAgentUmsAdapterFactory _UmsAdapterFactory;

        #endregion Fields

        #region Constructors (1)

        public FacadeCloudUploader(IErrorManager errorManager, SettingsStorage settings,FeaturesManager featureManager, ICloudServiceFactory serviceFactory, IAgentUmsAdapterFactory umsAdapterFactory)
        {
            _ErrorManager = errorManager;
            _Settings = settings;
            _FeatureManager = featureManager;
            _ServiceFactory = serviceFactory;
            _UmsAdapterFactory = umsAdapterFactory;
        }

        #endregion Constructors

        #region Methods (5)

        public UploadStatusAndReason UploadRevision(LocalRevisionInfo revision)
        {
            // License checks run only when a features manager was given, and backup types other
            // than these three skip them. A refused check returns a license failure with the
            // matching event id and creates no uploader.
            if (_FeatureManager != null)
                switch (revision.RevBackupType)
                {
                    case RevBackupType.Full:
                        if (!_FeatureManager.CanDo(QuotaCanDo.ManuallyUploadingRevision))
                        {
                            return new UploadStatusAndReason(RevisionUploadStatus.FailedLicenseError, EventId.ManualUploadingPaused_InvalidLicense, 0, false);
                        }
                        break;
                    case RevBackupType.Differential:
                        if (!_FeatureManager.CanDo(QuotaCanDo.SheduledUploadingRevision))
                        {
                            return new UploadStatusAndReason(RevisionUploadStatus.FailedLicenseError, EventId.AutoUploadingPaused_InvalidLicense, 0, false);
                        }
                        break;
                    case RevBackupType.TransactionLog:
                        if (!_FeatureManager.CanDo(QuotaCanDo.LiveSync))
                        {
                            return new UploadStatusAndReason(RevisionUploadStatus.FailedLicenseError, EventId.LiveSyncPaused_InvalidLicense, 0, false);
                        }
                        break;
                }

            // The storage type is read on every call, so a change in settings takes effect on the
            // next upload.
            var type = (StorageType)_Settings.Configuration.StorageType.GetValue();

            if (_Uploader == null)
            {
                _Uploader = CreateUploader(type);
            }
            else
            {
                if (_Uploader.StorageType != type)
                {
                    if (_Uploader is IDisposable)
                    {
                        ((IDisposable)_Uploader).Dispose();
                    }
                    _Uploader = CreateUploader(type);
                }
            }

            return _Uploader.UploadRevision(revision);
        }

        /// <summary>
        /// Creates an uploader for specified storage type.
        /// </summary>
        /// <param name="storageType">Storage type.</param>
        /// <returns>An uploader instance.</returns>
        private ICloudRevUploader CreateUploader(StorageType storageType)
        {
            // Azure blob storage gets an AzureDbUploader with its own UMS adapter and AzureCore,
            // and the storage service gets a StorageServiceUploader; any other type throws
            // NotSupportedException.
            switch (storageType)
            {
                case StorageType.AzureBlob:
                {
                    var umsAdapter = new UmsAzureRevUploadAdapter(
                        _Settings,
                        _ErrorManager,
                        ServiceCore.OnDebugInfoRequest,
                        _Settings.DefaultServiceExceptionTimeout,
                        true);
                    var azureCore = new SharedLocalBLL.Azure.AzureCore(_ErrorManager);
                    return new AzureDbUploader(_ErrorManager, _Settings, umsAdapter, azureCore);
                }
                case StorageType.StorageService:
                {
                    var upl = new StorageServiceUploader(_ErrorManager, _Settings, _ServiceFactory, _UmsAdapterFactory);
                    // Adds the handlers subscribed to this facade's OnWebException at this moment;
                    // handlers subscribed to the facade later reach only uploaders created
                    // afterwards.
                    upl.OnWebException += OnWebException;
                    return upl;
                }
                default:
                    throw new NotSupportedException(storageType.ToString());
            }
        }

        public event EventHandler OnWebException;

        public void BreakAndSkip()
        {
            if (_Uploader != null)
            {
                _Uploader.BreakAndSkip();
            }
        }

        /// <summary>
        /// False, like RevisionInfo being null and the other forwarding members doing nothing,
        /// until an inner uploader has been created.
        /// </summary>
        public bool ShouldBeSkipped { get { return _Uploader != null && _Uploader.ShouldBeSkipped; } }

        public LocalRevisionInfo RevisionInfo
        {
            get { return _Uploader != null ? _Uploader.RevisionInfo : null; }
        }

        /// <summary>
        /// Drops revision key, used for encrypting.
        /// </summary>
        public void DropTempFiles()
        {
            if (_Uploader != null)
            {
                _Uploader.DropTempFiles();
            }
        }

        #endregion Methods
    }
}
