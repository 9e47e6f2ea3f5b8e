/*
 * Base for section writers without a start marker. It keeps the writer, the optional
 * AutoGrowthSettings and the section's start and length, and grows the underlying stream in 8 KB
 * steps when Initialize is called. SectionLength starts at 8192 in the constructor, so
 * Initialize(long) requests that size until a subclass sets the final length after writing.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public abstract class BaseSectionWriter2 : ISectionWriter
    {
        private readonly AutoGrowthSettings _GrowthSettings;
        protected BinaryWriter _Writer;
        protected IErrorManager _ErrorManager;

        /// <summary>
        /// Возвращает начальную позицию секции.
        /// </summary>
        public long StartPosition
        {
            get;
            protected set;
        }

        /// <summary>
        /// Возвращает размер секции.
        /// </summary>
        public long SectionLength
        {
            get;
            protected set;
        }

        /// <summary>
        /// Возвращает предварительный размер секции. (для доработки после записи всей секции).
        /// </summary>
        public long PrecLength
        {
            get;
            protected set;
        }

        /// <summary>
        /// Возвращает следующую позицию секции.
        /// </summary>
        public virtual long NextSectionPosition
        {
            get
            {
                return StartPosition + SectionLength;
            }
        }

        public virtual void Initialize(long startPos)
        {
            StartPosition = startPos;
            CorrectFileSize(SectionLength);
        }

        protected BaseSectionWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings)
        {
            // This is set before Initialize runs, so the growth request made there is 8192 rather
            // than zero.
            SectionLength = (1024 * 8);
            _Writer = writer;
            _GrowthSettings = growthSettings;
        }

        protected void CorrectFileSize(long size)
        {
            if (_GrowthSettings == null)
                return;

            // Same 8 KB rounding as the marker-based writer: a size of 8193 becomes 16384. Without
            // growth settings nothing is adjusted.
            long mod = size % (1024 * 8);
            if (mod > 0)
            {
                size += (1024 * 8) - mod;
            }
            _GrowthSettings.AdjustFileSize(_Writer.BaseStream, size);
        }

        /// <summary>
        /// Закрывает поток.
        /// </summary>
        public virtual void Dispose()
        {
            // Closing and clearing the field makes a second Dispose call do nothing.
            if (_Writer != null)
            {
                _Writer.Close();
                _Writer = null;
            }
        }
    }
}
