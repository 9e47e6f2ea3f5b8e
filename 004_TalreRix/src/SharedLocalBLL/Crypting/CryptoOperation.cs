namespace TalreRix.SharedLocalBLL.Crypting
{
    /// <summary>
    /// Selects whether a stream encrypts or decrypts the data passing through it.
    /// </summary>
    public enum CryptoOperation
    {
        Encrypt,
        Decrypt
    }
}
