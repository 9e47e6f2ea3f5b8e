/*
 * Exception type whose only constructor takes both a message and an inner cause.
 */
using System;

namespace TalreRix.AgentBLL.Uploading {
    public class ThinRevisionException : Exception {
        public ThinRevisionException(String message, Exception exception) : base(message, exception) { }
    }
}
