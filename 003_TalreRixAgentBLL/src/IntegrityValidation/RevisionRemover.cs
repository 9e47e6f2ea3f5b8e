/*
 * Cuts a revision file back by dropping its newest revisions. RemoveRevisionsFrom looks up the
 * given revision's ID with DbViewer. It then either deletes the whole file or keeps only the
 * revisions that come before it. RemoveLastRevisions rewrites the revision list in place and
 * truncates the stream.
 */
namespace TalreRix.AgentBLL.IntegrityValidation
{
    using System;
    using System.IO;
    using RepositoryBLL;
    using RepositoryBLL.Interfaces;
    using RepositoryBLL.RepoSections;
    using RepositoryBLL.RepoSections.Writers;

    public class RevisionRemover : TalraVanRemover
    {
        #region Fields

        private readonly IErrorManager _ErrorManager;
        private readonly string FileName;

        #endregion

        #region Constructor

        public RevisionRemover(string filename, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            FileName = filename;
        }

        #endregion

        #region TalraVanRemover

        public void RemoveLastRevisions(int countThatShouldBeRemain)
        {
            using (Stream stream = StreamCreator.GetReadWriteStream(FileName))
            {
                var reader = new BinaryReader(stream);
                var writer = new BinaryWriter(stream);

                var revWriter = new RevListWriter2(reader, writer, null);
                revWriter.Initialize(8192L);
                // ShrinkRevisions returns the byte length the kept revisions need, and SetLength
                // cuts off everything after that point.
                long resultStreamSize = revWriter.ShrinkRevisions(countThatShouldBeRemain);

                stream.SetLength(resultStreamSize);
            }
        }

        public void RemoveRevisionsFrom(Guid revisionGuid)
        {
            // A missing file is only logged, and the method returns without removing anything.
            if (!File.Exists(FileName))
            {
                _ErrorManager.Log(string.Format("File '{0}' was not found.", FileName));
                return;
            }

            int id;
            using (var reader = new DbViewer(FileName, _ErrorManager))
            {
                var rev = reader.GetRevision(revisionGuid);
                if (rev == null)
                {
                    _ErrorManager.Log("Revision not found.");
                    return;
                }

                // The viewer is disposed here, so the file is closed before RemoveLastRevisions
                // reopens it read-write.
                id = rev.ID;
            }

            // ID 1 means no revision would remain, so the whole file is deleted instead of being
            // shrunk.
            if (id == 1)
            {
                File.Delete(FileName);
                return;
            }

            // E.g. a revision with ID 5 gives a count of 4 revisions to keep.
            int countThatShouldBeRemain = id - 1;
            RemoveLastRevisions(countThatShouldBeRemain);
        }

        #endregion
    }
}
