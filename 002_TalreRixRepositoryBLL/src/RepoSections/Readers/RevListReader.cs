/*
 * Reads the list of revisions, stored as a chain of blocks. ReadTo uses an InternalRevListReader
 * on the same BinaryReader to read each block's header and revisions. While a block is flagged
 * full, ReadTo follows the stored offset to the next block, which has a fixed length of 8192.
 * ReadAll reads the whole chain, and GetLastCompletedRevision scans that result from the end for a
 * committed revision.
 */
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class RevListReader : BaseSectionReader, IRevListReader
    {
        #region Fields

        /// <summary>
        /// Shares this reader's BinaryReader, and the Initialize override keeps its bounds in step
        /// with this reader's.
        /// </summary>
        private readonly InternalRevListReader InternalReader;

        #endregion

        #region Constructors and Destructors

        public RevListReader(BinaryReader reader)
            : base(reader)
        {
            InternalReader = new InternalRevListReader(_Reader);
        }

        #endregion

        #region Public Methods and Operators

        public override void Initialize(long startPos, long sectionLength)
        {
            base.Initialize(startPos, sectionLength);
            InternalReader.Initialize(startPos, sectionLength);
        }

        /// <summary>
        /// Чтение всех ревизий
        /// </summary>
        public List<Revision> ReadAll()
        {
            var res = ReadTo(-1);
            return res;
        }

        /// <summary>
        /// A positive revisionId stops at the first revision whose ID is at least that value and
        /// includes it; zero or negative, as ReadAll passes, reads the whole chain. With IDs 1, 2,
        /// 3 and revisionId 2, revisions 1 and 2 are returned.
        /// </summary>
        public List<Revision> ReadTo(int revisionId)
        {
            var result = new List<Revision>();

            while (true)
            {
                InternalReader.ReadHeaderAdv();

                for (int i = 0; i < InternalReader.RevisionCount; i++)
                {
                    var r = InternalReader.ReadRevision();
                    result.Add(r);

                    if (revisionId > 0 && r.ID >= revisionId)
                    {
                        return result;
                    }
                }

                if (!InternalReader.IsFull) break;

                var nextPos = InternalReader.ReadNextRevListPos();
                // The next block's offset becomes the new start, and both readers are
                // reinitialized with the fixed length 8192 before that block's header is read.
                StartPosition = nextPos;

                Initialize(StartPosition, 8192L);
            }

            return result;
        }

        public Revision GetLastCompletedRevision()
        {
            var revisions = ReadAll();

            // Walks backwards, so it returns the last committed revision in list order, or null if
            // none is committed.
            for (int i = revisions.Count - 1; i >= 0; i--)
            {
                if (revisions[i].IsCommited)
                {
                    return revisions[i];
                }
            }

            return null;
        }
        #endregion

        protected override SectionStartMarker GetSectionMarker()
        {
            return StartMarker;
        }

        #region Static Fields

        /// <summary>
        /// SectionStartMarker в RevList
        /// </summary>
        public static readonly SectionStartMarker StartMarker =
            new SectionStartMarker(
                new byte[] { 82, 76 }, 1);

        #endregion
    }
}
