/*
 * Builds failure results for the UMS calls and maps fail reasons to integer error codes and back.
 * Each converter copies FailReason and MinutesToWait from a plain OperationResult into a
 * call-specific result type, so one failure, built by GetFail or elsewhere, can be returned as
 * whichever response a caller needs. Error codes are the string hash of the enum member's name,
 * and the reverse lookup rebuilds the full code table from every enum value on each call.
 */
using CloudBLL.BLL;
using System;
using System.Collections.Generic;

namespace TalreRix.SharedLocalBLL.Ums
{
    public static class UmsResultFactory
    {
        /// <summary>
        /// The only method here that creates a failure from scratch; Type is always Fail and
        /// minutesToWait is passed through unchanged.
        /// </summary>
        public static OperationResult GetFail(UmsFailReason umsFailReason, int minutesToWait)
        {
            return new OperationResult
            {
                FailReason = umsFailReason,
                MinutesToWait = minutesToWait,
                Type = ResultType.Fail
            };
        }

        /// <summary>
        /// Unlike the other converters, this sets Type to Fail instead of copying result.Type, so
        /// the LoginResult is a failure even if the input was not.
        /// </summary>
        public static LoginResult GetFailLoginResult(OperationResult result)
        {
            return new LoginResult
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = ResultType.Fail
            };
        }

        /// <summary>
        /// Copies Type from the input, so the returned result is a failure only when the input
        /// already is one; the same holds for the converters below.
        /// </summary>
        public static CreateAccountResult GetFailCreateAccountResult(OperationResult result)
        {
            return new CreateAccountResult
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static UserActivationResult GetFailUserActivationResult(OperationResult result)
        {
            return new UserActivationResult
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static HandshakeResponse GetFailHandshakeResult(OperationResult result)
        {
            return new HandshakeResponse
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static RegisterRevisionResponse GetFailRegisterRevisionResponse(OperationResult result)
        {
            return new RegisterRevisionResponse
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static LongMethodResult GetFailLongResult(OperationResult result)
        {
            return new LongMethodResult
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static OperationResult<UserInfoForAgent2> GetFailUserInfoResponse(OperationResult result)
        {
            return new OperationResult<UserInfoForAgent2>
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static CheckUpdateResponse GetFailCheckUpdates(OperationResult result)
        {
            return new CheckUpdateResponse
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static OperationResult<DownloadListInfo> GetFailedDownloadListInfoResponse(OperationResult result)
        {
            return new OperationResult<DownloadListInfo>
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        public static EnqueueEmailResult GetFailedEnqueueEmailResult(OperationResult result)
        {
            return new EnqueueEmailResult
            {
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        /// <summary>
        /// Generic form of the converters above for any OperationResult&lt;T&gt;; only Type,
        /// FailReason and MinutesToWait are set.
        /// </summary>
        public static OperationResult<T> GetFailOperation<T>(OperationResult result)
        {
            return new OperationResult<T>
            {
                Type = result.Type,
                FailReason = result.FailReason,
                MinutesToWait = result.MinutesToWait
            };
        }

        /// <summary>
        /// The code is the hash of the member's name, not its numeric value, so renaming a member
        /// changes its code, and two names with the same hash would share one code.
        /// </summary>
        public static int GetUmsErrorCode(UmsFailReason reason)
        {
            return reason.ToString().GetHashCode();
        }

        /// <summary>
        /// Rebuilds the whole table on every call; a code that GetUmsErrorCode gives for no current
        /// member yields UmsFailReason.None.
        /// </summary>
        public static UmsFailReason GetFailReasonFromErrorCode(int code)
        {
            Dictionary<int, UmsFailReason> dictionary = GetTableErrorCodeToReason();

            if (dictionary.ContainsKey(code))
            {
                return dictionary[code];
            }

            return UmsFailReason.None;
        }

        public static Dictionary<int, UmsFailReason> GetTableErrorCodeToReason()
        {
            Dictionary<int, UmsFailReason> result = new Dictionary<int, UmsFailReason>();

            // Enum.GetValues lists every declared member, including any that share a numeric value
            // with another.
            UmsFailReason[] allReasons = (UmsFailReason[])Enum.GetValues(typeof(UmsFailReason));

            foreach (var reason in allReasons)
            {
                // Dictionary.Add throws ArgumentException if two reasons give the same code, for
                // example two members sharing one numeric value, whose ToString returns the same
                // name.
                result.Add(GetUmsErrorCode(reason), reason);
            }

            return result;
        }
    }
}
