/*
 * Base for section writers that share one BinaryWriter. Initialize fixes where the section starts
 * and how long it is, and asks the optional AutoGrowthSettings to enlarge the underlying stream to
 * an 8 KB-aligned size. NextSectionPosition is StartPosition plus SectionLength, so the next
 * section begins right where this one ends. Subclasses set SectionLength again once the real
 * length is known.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections {

	/// <summary>
	/// Базовый класс для всех SectionWriter.
	/// </summary>
    public abstract class BaseSectionWriter : ISectionWriter 
    {
       	/// <summary>
       	/// Two-byte name and format version that WriteHeader emits at the current stream position;
       	/// RepoDataWriter passes SectionStartMarker.Empty.
       	/// </summary>
       	protected readonly SectionStartMarker _StartMarker;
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
			set;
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
            // The default length of 8192 bytes is already a multiple of the 8 KB growth step.
            SectionLength = (1024 * 8);
		    CorrectFileSize(SectionLength);
	    }

        public virtual void Initialize(long startPos, int sectionLength)
        {
            StartPosition = startPos;
            SectionLength = sectionLength;
            CorrectFileSize(StartPosition + SectionLength);
        }


        protected BaseSectionWriter(BinaryWriter writer, AutoGrowthSettings growthSettings, SectionStartMarker startMarker)
        {
            _StartMarker = startMarker;
            _Writer = writer;
            _GrowthSettings = growthSettings;
        }

		/// <summary>
		/// Закрывает поток.
		/// </summary>
		public virtual void Dispose()
		{
            MemoryWorker.Dispose(ref _Writer);
            
        }


		/// <summary>
		/// Записывает заголовок секции.
		/// </summary>
		protected void WriteHeader()
		{
			// Writes the name bytes first and then the version byte, three bytes in all for a
			// two-byte name.
			_Writer.Write(_StartMarker.Name);
			_Writer.Write(_StartMarker.FormatVersion);
		}

		protected void CorrectFileSize(long size)
        {
            if (_GrowthSettings == null) 
                return;

            // Rounds up to the next multiple of 8192. For 10000 the remainder is 1808, so 6384 is
            // added and 16384 is requested; 16384 and 0 stay as they are.
            long mod = size % (1024 * 8);
            if (mod > 0)
            {
                size += (1024 * 8) - mod;
            }
            _GrowthSettings.AdjustFileSize(_Writer.BaseStream, size);
        }



	}
}
