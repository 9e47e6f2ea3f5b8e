
/*
 * Pairs an upload reaction with an optional byte array in Crc64, both fixed once constructed.
 */
namespace TalreRix.AgentBLL.FilesSync
{
    public class FileUploadResult
    {
        public readonly FileUploadResultReaction Reaction;
        public readonly byte[] Crc64;

        public FileUploadResult(FileUploadResultReaction reaction, byte[] crc)
        {
            Reaction = reaction;
            Crc64 = crc;
        }

        /// <summary>
        /// Chains to the two-argument constructor with null, so readers of Crc64 must handle a
        /// missing value.
        /// </summary>
        public FileUploadResult(FileUploadResultReaction reaction)
            : this(reaction, null)
        {
        }
    }
}
