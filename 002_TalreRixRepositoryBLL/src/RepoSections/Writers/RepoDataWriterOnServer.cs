/*
 * Writes one data fragment straight to the file at the section start, follows it with a hash
 * marker, and records the section's end when writing finishes.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    public class RepoDataWriterOnServer : RepoDataWriter
    {
        private readonly HashMarkerWriter _IntegrityWriter;

        public RepoDataWriterOnServer(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : base(writer, growthSettings)
        {
            _IntegrityWriter = new HashMarkerWriter(_Writer);
        }

        public override void SaveData(byte[] data, int length, byte[] hash)
        {
            // Requests growth for the fragment's length, rounded up to 8 KB, before the bytes are
            // written.
            CorrectFileSize(length);
            _Writer.Write(data, 0, length);
            
            // A null hash raises NotSupportedException, and no marker is written.
            if (hash == null)
            {
                throw new System.NotSupportedException("hash = null");              
            }
            FragmentLength = length;
            _IntegrityWriter.Write(hash, FragmentLength);
        }

        public override void EndWrite()
        {
            SectionLength = _Writer.BaseStream.Position - StartPosition;
        }

        public override void Initialize(long startPos)
        {
            base.Initialize(startPos);
            // Base Initialize does not move the stream, so the writer is placed at StartPosition
            // here.
            _Writer.BaseStream.Position = StartPosition;
        }
    }
}
