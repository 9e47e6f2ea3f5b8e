/*
 * Reads a chain of revision list blocks. Each block is read by an InternalRevListReader2 that
 * shares this reader's BinaryReader, and a full block points to the next one. ReadTo collects
 * revisions block by block until it reaches a block that is not full, or a revision whose ID is at
 * or above the target. ReadAll passes -1 to read everything. GetLastCompletedRevision reads only
 * the block at the current StartPosition.
 */
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class RevListReader2 : BaseSectionReader, IRevListReader
    {
        public static readonly SectionStartMarker StartMarker = new SectionStartMarker(new byte[] { 82/* R */, 76/* L */ }, 1);
        private readonly InternalRevListReader2 InternalReader;
        private readonly IErrorManager _ErrorManager;

        public RevListReader2(BinaryReader reader, IErrorManager errorManager)
            : base(reader)
        {
            _ErrorManager = errorManager;
            InternalReader = new InternalRevListReader2(_Reader, errorManager);
        }

        /// <summary>
        /// Keeps the inner reader's bounds in step with this one, since the inner reader parses its
        /// section format at that start.
        /// </summary>
        public override void Initialize(long startPos, long sectionLength)
        {
            base.Initialize(startPos, sectionLength);
            InternalReader.Initialize(startPos, sectionLength);
        }

        public List<Revision> ReadAll()
        {
            // -1 disables the stop test, because only a positive target can stop early.
            List<Revision> result = ReadTo(-1);
            return result;
        }

        public List<Revision> ReadTo(int revisionId)
        {
            List<Revision> revisions = new List<Revision>();

            while (true)
            {
                // Each pass re-initializes the inner reader at the current block, which re-parses
                // that block's section format before its header is read.
                InternalReader.Initialize(StartPosition, SectionLength);
                InternalReader.ReadHeaderAdv();
                for (int i = 0; i < InternalReader.RevisionCount; i++)
                {
                    Revision rev = InternalReader.ReadRevision();
                    if (rev == null)
                    {
                        // A record past the block end stops this block with an error, and the walk
                        // still moves to the next block if this one is full.
                        _ErrorManager.AddError("Invalid revision list");
                        break;
                    }

                    revisions.Add(rev);

                    // Stops once an ID reaches the target; for example, ReadTo(5) over IDs 3, 4,
                    // 5, 6 returns 3, 4, 5.
                    if (revisionId > 0 && rev.ID >= revisionId)
                        return revisions;
                }

                if (InternalReader.IsFull == false) break;

                // The next block's start becomes StartPosition, and each linked block is taken as
                // 8192 bytes long.
                StartPosition = InternalReader.ReadNextRevListPos();
                _Reader.BaseStream.Position = StartPosition;
                Initialize(StartPosition, 8192L);
            }

            return revisions;
        }

        public Revision GetLastCompletedRevision()
        {
            // Only the block at StartPosition is read, so after ReadTo has moved along the chain
            // this reads the block reached last.
            InternalReader.Initialize(StartPosition, SectionLength);
            InternalReader.ReadHeaderAdv();
            return InternalReader.GetLastRevision();
        }

        protected override SectionStartMarker GetSectionMarker()
        {
            return RevListReader.StartMarker;
        }
    }
}
