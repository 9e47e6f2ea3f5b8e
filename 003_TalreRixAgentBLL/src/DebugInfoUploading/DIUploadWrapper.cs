/*
 * Adapts the SOAP client for debug-info uploads to the agent's upload interfaces.
 * StartUploadDebugInfo, CommitDebugInfo, RollbackDebugInfo and FixFragmentSet each run their
 * service call inside RepoDoIt and translate the service's result types into repository
 * OperationResult values. Fragment data does not go through SOAP: SendFragment posts raw bytes to
 * a separate HTTP handler, tagged with a CRC32 header and the session key. That key is stored by
 * StartUploadDebugInfo, so a start call must come before any fragment is sent.
 */
using System;
using System.Net;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.AgentBLL.Uploading;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;
using AerForAgent;

namespace TalreRix.AgentBLL.DebugInfoUploading
{
    class DIUploadWrapper : ServiceRequestExecutor, IDebugInfoErrorService, IDataReceiveService
    {
        private const string S_PACKET_HEADER_CRC32 = "CRC32";

        /// <summary>
        /// One calculator is kept for the wrapper's lifetime and reset before each fragment.
        /// </summary>
        private readonly Crc32Calculator _Crc32;

        private readonly DebugInfoUploadingService _Service;

        private readonly string HttpHandlerUrl;

        private readonly Guid AgentId;

        /// <summary>
        /// Created on the first SendFragment and then reused, so headers set on one fragment stay
        /// on the client for the next.
        /// </summary>
        private WebClient _WebClient;

        /// <summary>
        /// Written only by StartUploadDebugInfo and read only by SendFragment, where it becomes the
        /// SessionKey header.
        /// </summary>
        private Guid _SessionKey;

        public DIUploadWrapper(IErrorManager errorManager, SettingsStorage settings, string webServiceUrl, string httpHandlerUrl) 
            : base(errorManager, settings)
        {
            // Replaces the proxy's built-in default address with the configured one.
            _Service = new DebugInfoUploadingService { Url = webServiceUrl };
            HttpHandlerUrl = httpHandlerUrl;
            AgentId = settings.AgentID;
            _Crc32 = new Crc32Calculator();
        }

        public PrepareDebugInfoUploadResult StartUploadDebugInfo(Guid sessionKey, byte[] checksum)
        {
            OperationResult result = RepoDoIt("StartUploadDebugInfo", new Func<OperationResult>(() =>
            {
                AerPrepareUploadResult serviceResult = _Service.StartUploadDebugInfo(sessionKey, checksum);
                PrepareDebugInfoUploadResult converted = ConvertPrepareResult(serviceResult);
                return converted;
            }));
            // Stored after RepoDoIt returns, whether the result is a success or a failure.
            _SessionKey = sessionKey;
            return (PrepareDebugInfoUploadResult)result;
        }

        public OperationResult CommitDebugInfo(Guid sessionKey, byte[] checksum)
        {
            OperationResult result = RepoDoIt("CommitDebugInfo", new Func<OperationResult>(() =>
            {
                AerOperationResult serviceResult = _Service.CommitDebugInfo(sessionKey, checksum);
                OperationResult converted = ConvertOperationResult(serviceResult);
                return converted;
            }));
            return result;
        }

        public OperationResult RollbackDebugInfo(Guid sessionKey, string message)
        {
            OperationResult result = RepoDoIt("RollbackDebugInfo", new Func<OperationResult>(() =>
            {
                AerOperationResult serviceResult = _Service.RollbackDebugInfo(sessionKey, message);
                OperationResult converted = ConvertOperationResult(serviceResult);
                return converted;
            }));
            return result;
        }

        /// <summary>
        /// Not wrapped in RepoDoIt, so a WebException or other upload error reaches the caller
        /// directly; when UploadData returns, the result is always success.
        /// </summary>
        public OperationResult SendFragment(byte[] data, Guid dataId)
        {
            if (_WebClient == null)
            {
                _WebClient = new ExtendedWebClient();
            }

            // Without the reset, the checksum would also cover the bytes of earlier fragments.
            _Crc32.ResetChecksum();
            _Crc32.AddData(data);
            byte[] crc = _Crc32.GetResult();
            // The checksum travels as text, since HTTP header values are strings.
            string crcText = ByteArray.BytesToString(crc);

            string existingHeader = _WebClient.Headers[S_PACKET_HEADER_CRC32];
            // The first fragment adds the header; later fragments overwrite it on the reused
            // client, so it always holds the current fragment's checksum.
            if (string.IsNullOrEmpty(existingHeader))
            {
                _WebClient.Headers.Add(S_PACKET_HEADER_CRC32, crcText);
            }
            else
            {
                _WebClient.Headers[S_PACKET_HEADER_CRC32] = crcText;
            }
            // Set on every fragment, so a later StartUploadDebugInfo with a new key applies to the
            // fragments that follow.
            _WebClient.Headers["SessionKey"] = _SessionKey.ToString();

            _WebClient.UploadData(HttpHandlerUrl, "POST", data);
            return RepoResultFactory.GetSuccess();
        }

        public OperationResult FixFragmentSet(Guid sessionKey, Guid dataId, byte[] expectedTotalHash, TransmittedSectionType nextSection, long ticks)
        {
            OperationResult result = RepoDoIt("FixFragmentSet", new Func<OperationResult>(() =>
            {
                // The service's dataSetId parameter receives the AgentId read from settings in the
                // constructor.
                AerOperationResult serviceResult = _Service.FixFragmentSet(sessionKey, AgentId, expectedTotalHash);
                OperationResult converted = ConvertOperationResult(serviceResult);
                return converted;
            }));
            return result;
        }

        private PrepareDebugInfoUploadResult ConvertPrepareResult(AerPrepareUploadResult result)
        {
            // Carries WriterPosition over from the server in addition to the fields that
            // ConvertOperationResult copies.
            return new PrepareDebugInfoUploadResult
            {
                WriterPosition = result.WriterPosition,
                Type = ConvertType(result.Type),
                MinutesToWait = result.MinutesToWait,
                FailReason = ConvertFailReason(result.FailReason),
                FaultReaction = ConvertFaultReaction(result)
            };
        }

        private OperationResult ConvertOperationResult(AerOperationResult result)
        {
            return new OperationResult
            {
                FailReason = ConvertFailReason(result.FailReason),
                MinutesToWait = result.MinutesToWait,
                Type = ConvertType(result.Type),
                FaultReaction = ConvertFaultReaction(result)
            };
        }

        /// <summary>
        /// Every value, InternalError included, becomes None.
        /// </summary>
        private RepoFailReason ConvertFailReason(AerFailReason aerFailReason)
        {
            switch (aerFailReason)
            {
                case AerFailReason.Unknown:
                    return RepoFailReason.None;
                case AerFailReason.InternalError:
                    return RepoFailReason.None;
                default:
                    return RepoFailReason.None;
            }
        }

        private ResultType ConvertType(AerResultType aerResultType)
        {
            // Only Success maps to Success; Failed and any other value, including values this
            // switch does not list, become Fail.
            switch (aerResultType)
            {
                case AerResultType.Success:
                    return ResultType.Success;
                case AerResultType.Failed:
                default:
                    return ResultType.Fail;
            }
        }

        /// <summary>
        /// A failure always maps to ReplayFromStart, never ReplayTheSame. RepoDoIt therefore returns these
        /// results without pausing, and MinutesToWait is not waited on there.
        /// </summary>
        private FaultReaction ConvertFaultReaction(AerOperationResult result)
        {
            if (result.Type == AerResultType.Success)
            {
                return FaultReaction.None;
            }
            return FaultReaction.ReplayFromStart;
        }
    }
}
