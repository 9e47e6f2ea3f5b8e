/*
 * Names the steps of a secure channel exchange with implicit values, from Uninitialized as 0 to
 * UnknownIdentifier as 5.
 */
using TalreRix.SharedLocalBLL.Ums.UmsLight;
using TalreRix.ErrorReporter;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    enum SecureTransaction
    {
        Uninitialized,
        SendingPublicKey,
        SendingSharedKey,
        SendingEncryptedMessage,
        SendingEncryptedResult,
        UnknownIdentifier
    }
}
