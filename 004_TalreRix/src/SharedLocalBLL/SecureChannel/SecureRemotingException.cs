using System;
using System.Runtime.Remoting;
using System.Runtime.Serialization;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    /// <summary>
    /// A message of the secure channel could not be accepted (not encrypted, or a key file of an
    /// unknown format).
    /// </summary>
    [Serializable]
    public class SecureRemotingException : RemotingException
    {
        public SecureRemotingException(string message)
            : base(message)
        {
        }

        protected SecureRemotingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
