/*
 * Builds the shared-type result objects that the uploading code returns: success, failures with a
 * fault reaction, a wait time and an optional fail reason, failed prepare results, and binary
 * results. It also maps each RepoFailReason to an int code taken from the hash of the enum
 * member's name. It maps a code back through a table that is rebuilt from every enum value on each
 * lookup.
 */
using System;
using System.Collections.Generic;
using TalreRix.StorageSharedTypes;
using TalreRix.AgentBLL.DAL;

namespace TalreRix.AgentBLL.Uploading
{
    public static class RepoResultFactory
    {
        public static StorageSharedTypes.OperationResult GetSuccess()
        {
            return new StorageSharedTypes.OperationResult { Type = ResultType.Success };
        }

        /// <summary>
        /// Uses the configured default service exception timeout as the wait and leaves FailReason
        /// unset.
        /// </summary>
        public static StorageSharedTypes.OperationResult GetFailed(FaultReaction faultReaction)
        {
            return GetFailed(faultReaction, SettingsStorage.Inst.DefaultServiceExceptionTimeout);
        }

        /// <summary>
        /// Unlike the (reason, reaction, minutes) overload, this one always takes the wait from the
        /// default service exception timeout setting.
        /// </summary>
        public static StorageSharedTypes.OperationResult GetFailed(FaultReaction faultReaction, RepoFailReason reason)
        {
            return new StorageSharedTypes.OperationResult
                       {
                           Type = ResultType.Fail,
                           FaultReaction = faultReaction,
                           MinutesToWait = SettingsStorage.Inst.DefaultServiceExceptionTimeout,
                           FailReason = reason
                       };
        }

        public static StorageSharedTypes.OperationResult GetFailed(FaultReaction faultReaction, int minutesToWait)
        {
            return new StorageSharedTypes.OperationResult
                       {
                           Type = ResultType.Fail,
                           FaultReaction = faultReaction,
                           MinutesToWait = minutesToWait
                       };
        }

        public static StorageSharedTypes.OperationResult GetFailed(RepoFailReason reason, FaultReaction faultReaction, int minutesToWait)
        {
            return new StorageSharedTypes.OperationResult
            {
                Type = ResultType.Fail,
                FailReason = reason,
                FaultReaction = faultReaction,
                MinutesToWait = minutesToWait
            };
        }

        /// <summary>
        /// A failed prepare result also reports NotStarted, so callers do not try to resume an
        /// upload.
        /// </summary>
        public static StorageSharedTypes.PrepareUploadResult GetFailedPrepareUploadResult(FaultReaction faultReaction)
        {
            var result = new StorageSharedTypes.PrepareUploadResult
                             {
                                 Type = ResultType.Fail,
                                 FaultReaction = faultReaction,
                                 MinutesToWait = SettingsStorage.Inst.DefaultServiceExceptionTimeout,
                                 Status = UploadStatus.NotStarted
                             };
            return result;
        }

        /// <summary>
        /// Because data is a params array, callers may pass an existing byte array or single bytes;
        /// with no arguments Data is an empty array.
        /// </summary>
        public static StorageSharedTypes.BinaryMethodResult GetBinarySuccess(params Byte[] data)
        {
            return new StorageSharedTypes.BinaryMethodResult
                       {
                           Type = ResultType.Success,
                           Data = data
                       };
        }

        /// <summary>
        /// The code depends only on the member's name text, not on its numeric value.
        /// GetFailReasonFromErrorCode reverses it by hashing every name again, so both sides must
        /// compute string hashes the same way.
        /// </summary>
        public static int GetErrorCode(RepoFailReason reason)
        {
            return reason.ToString().GetHashCode();
        }

        /// <summary>
        /// An unknown code yields (RepoFailReason)(-1) rather than throwing, and the lookup table
        /// is built anew on each call.
        /// </summary>
        public static RepoFailReason GetFailReasonFromErrorCode(int code)
        {
            var dic = GetTableErrorCodeToReason();
            return dic.ContainsKey(code) ? dic[code] : (RepoFailReason)(-1);
        }

        /// <summary>
        /// Keys are GetErrorCode of each enum value; Dictionary.Add throws ArgumentException if two
        /// values produce the same code.
        /// </summary>
        public static Dictionary<int, RepoFailReason> GetTableErrorCodeToReason()
        {
            var dic = new Dictionary<int, RepoFailReason>();
            var reasons = (RepoFailReason[])Enum.GetValues(typeof (RepoFailReason));
            foreach (var reason in reasons)
                dic.Add(GetErrorCode(reason), reason);
            return dic;
        }
    }
}
