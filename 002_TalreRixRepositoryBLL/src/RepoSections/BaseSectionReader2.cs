using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections
{
    /// <summary>
    /// Section reader base without a start marker; ReadMarker does nothing.
    /// </summary>
    public abstract class BaseSectionReader2 : ISectionReader
    {
        /// <summary>
        /// Позиция в байтах начала секции в файле
        /// </summary>
        public long StartPosition { get; set; }

        /// <summary>
        /// Размер секции в байтах
        /// </summary>
        public long SectionLength { get; set; }

        /// <summary>
        /// Позиция в байтах конца секции в файле
        /// </summary>
        public virtual long EndPosition { get { return StartPosition + SectionLength; } }

        protected BinaryReader _Reader;

        public BaseSectionReader2(BinaryReader reader)
        {
            _Reader = reader;
        }

        public virtual void Initialize(long startPos, long sectionLength)
        {
            StartPosition = startPos;
            SectionLength = sectionLength;
        }

        public virtual void Initialize(SectionBounds bounds)
        {
            StartPosition = bounds.Start;
            SectionLength = bounds.Length;
        }

        public void ReadMarker()
        {
        }

        public void Dispose()
        {
            MemoryWorker.Dispose(ref _Reader);
        }
    }
}
