using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.RepositoryBLL.RepoSections {
    public abstract class SectionWriter : BaseBufferedWriter2 
    {
		/// <summary> Количество записей сейчас записанного раздела.</summary> 
        protected int RecordsCount;

		/// <summary> Подготавливает блоки для записи в них данных. </summary>        
		private SectionDataWriter _DataWriter; 

		/// <summary>Подготавливает блоки для записи в них метаданных. </summary>    
		private SectionHeaderWriter _HeaderWriter;

        private SectionFormat sectionFormat;

		/// <summary>
        /// Формат секции.
        /// </summary>
        protected SectionFormat _SectionFormat
        {
            get
            {
                if (sectionFormat == null)
                {
                    sectionFormat = CreateSectionMetadata();
                }
                return sectionFormat;
            }
			set
			{
				sectionFormat = value;
			}

        }

        /// <summary>
        /// Секция в том Формате, в которой сейчас идет запись.
        /// </summary>
		protected SectionFormat CurrentSection;




        /// <summary>
        /// В какой BinaryWriter сейчас записываются данные.
        /// </summary>
        private BinaryWriter CurrentWriter;

		/// <summary>
		/// Использовать ли буффер при записи.
		/// </summary>
		private bool UseBuffer;

        /// <summary>
        /// Создает секцию с заданным форматом. Тут инициализируется первичная структура секции(заголовок и т.д.)
        /// </summary>
        protected abstract SectionFormat CreateSectionMetadata(); 

        /// <summary>
        /// Возвращает формат секции.
        /// </summary>
        public SectionFormat Format
        {
            get { return _SectionFormat;  }
        }

		public SectionWriter(BinaryWriter writer, bool isBackupData, AutoGrowthSettings growthSettings)
			: this(writer, isBackupData, true, growthSettings)
		{
		}

		/// <summary>
		/// Конструктор
		/// </summary>
        public SectionWriter(BinaryWriter writer, bool isBackupData, bool useBuffer, AutoGrowthSettings growthSettings)
			:base(writer, growthSettings, isBackupData)
        {
			UseBuffer = useBuffer;
        }

		/// <summary>
		/// Начинает запись данных.
		/// </summary>
		public override void StartWrite()
		{
			// Without the buffer, records go straight to the file, and none of the flushing or
			// first-block logic runs.
			if (UseBuffer)
			{
				base.StartWrite();
				CurrentWriter = _BufferWriter;
			}
			else
			{
				CurrentWriter = _Writer;
			}
				
			_HeaderWriter = new SectionHeaderWriter(CurrentWriter);
            _DataWriter = new SectionDataWriter(CurrentWriter);
        }

        /// <summary>
        /// Переключает на заданную секцию.
        /// </summary>
        protected bool SetSectionAsCurrent(byte sectionID)
        {
            return SetSectionAsCurrent(_SectionFormat, sectionID);
        }

		/// <summary>
		/// Переключается на секцию с заданным идентификатором.
		/// </summary>
		private bool SetSectionAsCurrent(SectionFormat format, byte sectionID)
		{
			CurrentSection = SectionFormat.FindSubSection(format, sectionID);
			if (CurrentSection == null)
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Инициализирует секцию для записи данных.
        /// </summary>
        /// <param name="sectionID">Идентификатор секции.</param>
        protected void InitSection(byte sectionID)
        {
            // Asking for the same section again does nothing. Switching to another section closes
            // the current one, storing its length and record count.
            if (CurrentSection != null)
            {
				if (sectionID == CurrentSection.SectionID)
				{
					return;
				}

                //На момент перехода на следующую секцию, мы точно знаем её размер. Записываем его.
				CurrentSection.Header.SectionLength = (GetCurrentPositionInFile() - (CurrentSection.Header.StartPosition + StartPosition));
                CurrentSection.Header.RecordsCount = RecordsCount;
            }

            // The return value is ignored, so an unknown sectionID leaves CurrentSection null, and
            // the next line throws.
            SetSectionAsCurrent(_SectionFormat, sectionID);
            RecordsCount = 0;

            // Записываем положение позиции записи в блоке в качестве начальной позиции новой секции.
            CurrentSection.Header.StartPosition = GetCurrentPositionInFile() - StartPosition;
        }

        /// <summary>
        /// Записывает ряд объектов в секцию.
        /// </summary>
        protected void WriteRecord(params object[] record)
        {
            WriteRecord(_DataWriter, record);

			RecordsCount++;

			if (UseBuffer)
			{
				TryFlushBuffer();
			}
        }

        /// <summary>
        /// Записывает ряд объектов в секцию.
        /// </summary>
        protected void WriteRecord(SectionDataWriter dataWriter, params object[] record)
        {            
            for (int i = 0; i < record.Length; i++)
            {
                dataWriter.Write(CurrentSection.ListMetadata[i], record[i]);
            }
        }

		/// <summary>
		/// Записывает заголовок секции.
		/// </summary>
		protected void WriteSectionHeader()
		{
			if (CurrentSection != null)
			{
				if (UseBuffer)
				{
					CurrentSection.Header.SectionLength = (GetCurrentPositionInFile() - (StartPosition + CurrentSection.Header.StartPosition));
				}
				else
				{
					CurrentSection.Header.SectionLength = (CurrentWriter.BaseStream.Position - (StartPosition + CurrentSection.Header.StartPosition));
				}
				
				if (UseBuffer)
				{
					CurrentSection.Header.RecordsCount = RecordsCount;
					TryFlushBufferOnEnd();
				}
			}

		    // Backup-data writers reserve no header block, so no headers are written.
		    if (NeedWriteFirstBlock)
		        return;

            long lastPosition = CurrentWriter.BaseStream.Position;
            // In the buffered case the headers go to buffer offset 0, into the reserved block that
            // FlushFirstBlock writes to disk later.
            CurrentWriter.BaseStream.Position = UseBuffer ? 0 : StartPosition;

            WriteSectionHeaderRecursive(_SectionFormat);

            CurrentWriter.BaseStream.Position = lastPosition;
		}

        /// <summary>
        /// Headers are written depth first: a section header, then its column metadata, then each
        /// subsection in turn.
        /// </summary>
        protected void WriteSectionHeaderRecursive(SectionFormat sectionFormat)
        {
	        _HeaderWriter.Write(sectionFormat.Header);

            foreach (var item in sectionFormat.ListMetadata)
            {
                _HeaderWriter.Write(item);
            }

            foreach (var subSection in sectionFormat.SubSections)
            {
                WriteSectionHeaderRecursive(subSection);
            }
        }

        /// <summary>
        /// Завершает запись данных.
        /// </summary>
        public override void EndWrite()
        {
            WriteSectionHeader();
            base.EndWrite();
        }
    }
}
