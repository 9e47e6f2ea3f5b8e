/*
 * Implements both service interfaces with calls that do nothing and report success, so an upload
 * run against it completes every step without transferring or storing data. StartUploadDebugInfo
 * sets only the result type and leaves the writer position at its default.
 */
using System;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.DebugInfoUploading
{
    public class LogReceiveService : IDebugInfoErrorService, IDataReceiveService
    {
        public PrepareDebugInfoUploadResult StartUploadDebugInfo(Guid sessionKey, byte[] checksum)
        {
            PrepareDebugInfoUploadResult result = new PrepareDebugInfoUploadResult
                                                      {
                                                          Type = ResultType.Success
                                                      };
            return result;
        }

        public OperationResult CommitDebugInfo(Guid sessionKey, byte[] checksum)
        {
            return OperationResult.GetSuccessful();
        }

        public OperationResult RollbackDebugInfo(Guid sessionKey, string message)
        {
            return OperationResult.GetSuccessful();
        }
                
        /// <summary>
        /// Accepts and discards each fragment, so the sending code sees every fragment as
        /// delivered.
        /// </summary>
        public OperationResult SendFragment(byte[] data, Guid dataId)
        {
            return OperationResult.GetSuccessful();
        }

        public OperationResult FixFragmentSet(Guid sessionKey, Guid dataId, byte[] expectedTotalHash, TransmittedSectionType nextSection, long ticks)
        {
            return OperationResult.GetSuccessful();
        }
    }
}
