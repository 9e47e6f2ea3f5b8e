/*
 * Adapts calls to the generated UMS client into shared OperationResult types, and connects to UMS
 * before an upload. UmsServiceWrapper runs each client call through UmsDoIt and converts the
 * string-based response with RepoProxy2Common. UmsConnector.ConnectToUms asks an adapter to
 * prepare the upload, then copies the session key, storage URLs and flags from it. It builds the
 * repository service that the uploader uses for every later call. Callers must read SessionKey,
 * RepoService, ResumeUpload and DebugMode only after ConnectToUms.
 */
using System;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;

namespace TalreRix.AgentBLL.Uploading
{
    public class UmsServiceWrapper : BaseUmsWrapper, IUmsService
    {
        private readonly ClientUserManagementService _UMS;
        protected RepoProxy2Common _RepoProxy2Common;

        /// <summary>
        /// The exception timeout is taken from the settings singleton at construction.
        /// </summary>
        public UmsServiceWrapper(ClientUserManagementService ums, IErrorManager errorManager)
            : base(errorManager, DAL.SettingsStorage.Inst.DefaultServiceExceptionTimeout, false)
        {
            _UMS = ums;
            _RepoProxy2Common = new RepoProxy2Common(errorManager);
        }

        public OperationResult RegisterDb(string sqlServerInstance, string databaseName)
        {
            return UmsDoIt(delegate 
            {
                return _RepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(_UMS.RegisterDb(sqlServerInstance, databaseName));
            });
        }

        public OperationResult RegisterSqlServer(UmsForAgent.SqlServerInfo serverInfo)
        {
            return UmsDoIt(delegate
            {
                return _RepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(_UMS.RegisterSqlServer(serverInfo));
            });
        }

        /// <summary>
        /// If the converted result is not a RegisterRevisionResponse (for example a plain failure),
        /// a failing response is built from it, so callers always receive that type.
        /// </summary>
        public RegisterRevisionResponse RegisterRevision(string instance, string db, UmsForAgent.RegisteredRevisionInfo revInfo)
        {
            OperationResult res =  UmsDoIt(delegate
            {
                return _RepoProxy2Common.ToSharedType<RegisterRevisionResponseString, RegisterRevisionResponse>(_UMS.RegisterRevision(instance, db, revInfo));
            });
            if (res is RegisterRevisionResponse)
                return (RegisterRevisionResponse)res;
            return SharedLocalBLL.Ums.UmsResultFactory.GetFailRegisterRevisionResponse(res);
        }

        public OperationResult ComfirmSLA()
        {
            return UmsDoIt(delegate { return _RepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(_UMS.ComfirmSLA()); });
        }

    }



    public class UmsConnector : ServiceRequestExecutor, IUmsConnector
    {
        const int I_MAX_UMS_TIMEOUT = 60;

        readonly ICloudServiceFactory _ServiceFactory;
        readonly IAgentUmsAdapterFactory _UmsAdapterFactory;

        /// <summary>
        /// Set on each ConnectToUms call.
        /// </summary>
        SharedLocalBLL.DAL.LocalRevisionInfo _LocalRevisionInfo;
        string _StorageWebServiceUrl;
        string _StorageUploadUrl;
        string _StorageHashlistDownloadUrl;

        public Guid SessionKey { get; private set; }

        public Interfaces.IRepositoryService RepoService { get; private set; }

        public bool ResumeUpload { get; private set; }

        public bool IsFirstRevisionOnUms { get; set; }

        public RepositoryBLL.DebugFlagsForUpload DebugMode { get; private set; }

        public UmsConnector(ICloudServiceFactory serviceFactory, IAgentUmsAdapterFactory umsAdapterFactory, DAL.SettingsStorage settingsStorage,
                            IErrorManager errorManager) : base(errorManager, settingsStorage)
        {
            _ServiceFactory = serviceFactory;
            _UmsAdapterFactory = umsAdapterFactory;
        }



        /// <summary>
        /// In normal mode the adapter prepares the upload, and its URLs and session key are copied
        /// whether or not it succeeded. In test mode UMS is skipped entirely.
        /// </summary>
        public UploadResult ConnectToUms(SharedLocalBLL.DAL.LocalRevisionInfo localRevisionInfo, RepositoryBLL.RepoSections.RevHeader revHeader)
        {
            _LocalRevisionInfo = localRevisionInfo;
            Guid revId = _LocalRevisionInfo.Guid;
            string revFile = _LocalRevisionInfo.FileName;

            _ErrorManager.Log("ConnectToUms: start (revision id={0})", revId);

            // Clearing the URLs keeps values from an earlier call from reaching RepoService or the
            // test-mode path.
            _StorageWebServiceUrl = string.Empty;
            _StorageUploadUrl = string.Empty;
            _StorageHashlistDownloadUrl = string.Empty;

            UploadResult res;
            if (!_ServiceFactory.TestMode)
            {
                IAgentUmsAdapter adapter = _UmsAdapterFactory.CreateAdapter(_SettingsStorage.Login, _SettingsStorage.Password, _ServiceFactory, _ErrorManager);

                OperationResult umsRes = adapter.PrepareForUpload(_LocalRevisionInfo, revFile, _LocalRevisionInfo.TimeZoneOffset, revHeader);
                res = UploadResult.ConvertFrom(umsRes);
                _StorageWebServiceUrl = adapter.StorageServiceUrl;
                _StorageUploadUrl = adapter.StorageUploadUrl;
                _StorageHashlistDownloadUrl = adapter.StorageHashlistDownloadUrl;
                SessionKey = adapter.SessionKey;
                // The resume, first-revision and debug flags change only on success; after a
                // failure they keep their values from the previous call.
                if (res.Type == ResultType.Success)
                {
                    IsFirstRevisionOnUms = adapter.IsFirstRevisionUms;
                    ResumeUpload = adapter.ResumeUpload;
                    DebugMode = adapter.TestMode;
                }
                else
                {
                    // A failure always asks the caller to wait at least one minute; for example 0
                    // becomes 1.
                    if (res.MinutesToWait < 1)
                        res.MinutesToWait = 1;
                    if (!string.IsNullOrEmpty(adapter.MessageForUser))
                        _ErrorManager.AddError(adapter.MessageForUser);
                }
                // RepoService is replaced only when all three URLs came back; otherwise it is
                // cleared to null, and callers check it before rolling back.
                if (!string.IsNullOrEmpty(_StorageWebServiceUrl)
                    && !string.IsNullOrEmpty(_StorageUploadUrl)
                    && !string.IsNullOrEmpty(_StorageHashlistDownloadUrl))
                {
                    RepoService = _ServiceFactory.CreateRepositoryService(_StorageWebServiceUrl, _StorageUploadUrl, _StorageHashlistDownloadUrl, SessionKey);
                }
                else
                    RepoService = null;
            }
            else
            {
                // Test mode uses a fresh random session key and reports success, and the
                // repository service is built with the empty URLs.
                SessionKey = Guid.NewGuid();
                res = new UploadResult() { Type = ResultType.Success };
                RepoService = _ServiceFactory.CreateRepositoryService(_StorageWebServiceUrl, _StorageUploadUrl, _StorageHashlistDownloadUrl, SessionKey);
            }

            return res;
        }




    }
}
