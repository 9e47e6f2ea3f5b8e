/*
 * Names the two directions of a compression step: compress or decompress.
 */
using System.IO.Compression;

namespace TalreRix.AgentBLL.BackupDB.Streams
{
    public enum CompressOperation
    {
        Compress,
        Decompress

    }
}
