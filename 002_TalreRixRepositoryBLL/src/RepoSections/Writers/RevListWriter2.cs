using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
	/// <summary>
	/// Контроллер чтения/записи списка редакций
	/// </summary>
	public class RevListWriter2 : SectionWriter, IRevListWriter
	{
		private BinaryReader _Reader;
		private CommonProperties Properties;
		private int TotalRevCount;
		private Readers.InternalRevListReader2 _RevListReader;
		private bool IsFirstRevision;

		public Revision Revision
		{
			get;
			private set;
		}

		public override long NextSectionPosition
		{
			get
			{
				if (Revision == null)
					return -1;
				return Revision.Offset;
			}
		}

		public RevListWriter2(BinaryReader reader, BinaryWriter writer, AutoGrowthSettings growthSettings)
			: base(writer, false, false, growthSettings)
		{
			_Reader = reader;
			Properties = new CommonProperties();
			_RevListReader = new Readers.InternalRevListReader2(_Reader, _ErrorManager);
		}

		/// <summary>
		/// Создаёт метаданные с полной структурой записи
		/// </summary>
		protected override SectionFormat CreateSectionMetadata()
		{
			var section = new SectionFormat(RevisionListID.SubSectionRL);

			// описываем заголовок секции
			section.AddHeader("RL", 2, 2, 1);
			section.AddMetadata(6, SectionDataType.SubSection); // Common Properties
			section.AddMetadata(7, SectionDataType.SubSection); // Revisions

			// структура метадаты
			var cp = new SectionFormat(RevisionListID.SubSectionCP);
			cp.AddHeader("CP", 2, 4, 1);
			cp.AddMetadata(1, SectionDataType.Boolean); // IsFull
			cp.AddMetadata(2, SectionDataType.Int16); // CurrentListRevCount
			cp.AddMetadata(3, SectionDataType.INT64); // CloneTableOffset
			cp.AddMetadata(4, SectionDataType.INT64); // NextTableOffset

			// The common properties start one eighth into the block, 1024 bytes when the block is
			// 8192 bytes. Revision records follow them directly, and SetPositionsToHeader repeats
			// this layout.
			cp.Header.StartPosition = HashMarkerWriter.BlockSize / 8; //8192/8
			cp.Header.SectionLength = cp.RecordLength();
			section.AddSubSection(cp);

			var item = new SectionFormat(RevisionListID.SubSectionRI);
			item.AddHeader("RI", 2, 6, 0);
			item.Header.StartPosition = cp.Header.StartPosition + cp.Header.SectionLength;
			item.AddMetadata(8, SectionDataType.Int32); // ID
			item.AddMetadata(9, SectionDataType.Guid, 16); // RevisionGUID
			item.AddMetadata(10, SectionDataType.INT64); // Unix32Time
			item.AddMetadata(11, SectionDataType.INT64); // VirtualRevisionHeader
			item.AddMetadata(12, SectionDataType.INT64); // Offset
			item.AddMetadata(13, SectionDataType.INT64); // Length

			section.AddSubSection(item);

			return section;
		}

		public long StartRevision(Guid revisionGuid)
		{
			StartWrite(); // пока-что на уровне метадаты

			//генерируем идентификатор редакции
			Revision = new Revision() { GUID = revisionGuid, ID = 0, Offset = 0, Length = 0 };

			//записываем метадату (выбираем блок для записи - если в текущем не хватает места - создаем новый из клона)
			this.FindSectionForWriting();

			// This must run after FindSectionForWriting, which resets TotalRevCount and then adds
			// up the counts of every list along the chain up to the one that is not full.
			Revision.ID = TotalRevCount + 1;
			Revision.Offset = GetNewRevOffset();
			return Revision.Offset;
		}

		public override void Initialize(long startPos)
		{
			base.Initialize(startPos);
			this.SetPositionsToHeader();
		}

		private void WriteCP(CommonProperties cp)
		{
			this.SetSectionAsCurrent(RevisionListID.SubSectionCP);

			_Writer.BaseStream.Position = this.StartPosition + CurrentSection.Header.StartPosition;

			// The count is stored as Int16, so CurrentListRevCount values above short.MaxValue
			// would not survive the cast.
			WriteRecord(cp.IsFull, (short)cp.CurrentListRevCount, cp.CloneTableOffset, cp.NextTableOffset);
		}


		/// <summary>
		/// Сохранена редакция - записываем её данные в метадату и делаем клоны при необходимости
		/// </summary>
		public long EndRevision(long endRevisionPos)
		{
			// проверим правильность размера редакции
			if (endRevisionPos < Revision.Offset)
				throw new Exception(String.Format("Revision {0} has start={1} and end={2}.", Revision.GUID, Revision.Offset, endRevisionPos));

			Revision.Length = endRevisionPos - Revision.Offset;
			Properties.CurrentListRevCount++;
			TotalRevCount++;

			// This decides IsFull from the already incremented count, so the list is marked full
			// as soon as the revision just added leaves no room for another.
			DetectCloneAndNextRevListPos();

			WriteCP(Properties);
			// The record goes to the live list and not to the clone buffer; CreateClonesAndNewList
			// then copies the finished list.
			SaveRevision(_BufferWriter); //пишем в обход возможного клона

			// сохраняем как текущий подраздел записей
			this.SetSectionAsCurrent(RevisionListID.SubSectionRL);
			WriteSectionHeader();

			return CreateClonesAndNewList();
		}

		//returns the end of the fast revision insertion:
		public long CreateCloneRevisionList()
		{
			using (_BufferWriter = new BinaryWriter(new MemoryStream()))
			{
				this.FillBuffer();
				CloneCurrentList(Revision.Offset);
				// The first block after the revision start holds the clone, so fast insertion
				// continues one block later.
				return Revision.Offset + HashMarkerWriter.BlockSize;
			}
		}

		public void SaveSingleRevision(Revision revision)
		{
			this.Initialize(0);

			// инициализируем сохранение списка
			Properties.CurrentListRevCount = 1;
			TotalRevCount = 1;
			Revision = revision;

			// записываем метадату (выбираем блок для записи - если в текущем не хватает места - создаем новый из клона)
			StartWrite();

			WriteMetadata();

			SaveRevision(_BufferWriter); //пишем в обход возможного клона

			// сохраняем как текущий подраздел записей
			this.SetSectionAsCurrent(RevisionListID.SubSectionRL);
			WriteSectionHeader();

			this.ReadRevListAndAddMarker();
		}

		public void SaveRevisions(List<Revision> revisions, long startPos)
		{
			this.Initialize(startPos);

			for (int k = 0; k < revisions.Count; k++)
			{
				// инициализируем сохранение списка
				Properties.CurrentListRevCount = k + 1;
				TotalRevCount = k + 1;
				Revision = revisions[k];

				// записываем метадату (выбираем блок для записи - если в текущем не хватает места - создаем новый из клона)
				StartWrite();

				WriteMetadata();

				SaveRevision(_BufferWriter); //пишем в обход возможного клона

				// сохраняем как текущий подраздел записей
				this.SetSectionAsCurrent(RevisionListID.SubSectionRL);
				WriteSectionHeader();
			}

			this.ReadRevListAndAddMarker();
		}

		public override void Dispose()
		{
			base.Dispose();
			MemoryWorker.Dispose(ref _Reader);
		}

		private void FillBuffer()
		{
			_Reader.BaseStream.Position = StartPosition;

			//читаем все данные кроме концовки, не содержащей записей (8192 - 22 - 16)
			byte[] buffer = _Reader.ReadBytes(8154);

			//копируем их в кэш и переходим к нужной позиции
			_BufferWriter.BaseStream.Position = 0;
			_BufferWriter.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Устанавливает позиции для чтения и записи
		/// </summary>
		private void SetPositionsToHeader()
		{
			_SectionFormat.Header.StartPosition = 0;

			//определяем позиции секций
			SetSectionAsCurrent(RevisionListID.SubSectionCP);
			CurrentSection.Header.StartPosition = _SectionFormat.Header.StartPosition + HashMarkerWriter.BlockSize / 8; //8192/8
			CurrentSection.Header.SectionLength = CurrentSection.RecordLength();

			var pos = CurrentSection.Header.StartPosition + CurrentSection.Header.SectionLength;

			SetSectionAsCurrent(RevisionListID.SubSectionRI);
			CurrentSection.Header.StartPosition = pos;
		}

		private void GotoNextRevList()
		{ }

		/// <summary>
		/// Проверяет: можно ли ещё записать одну редакцию
		/// </summary>
		private bool IsCurrentListFull()
		{
			SetSectionAsCurrent(RevisionListID.SubSectionRI);
			int revLen = CurrentSection.RecordLength();
			// The 38 bytes at the end of the block stay reserved for the trailer. For example,
			// with one more record the list is full once pos + revLen exceeds 8192.
			long pos = CurrentSection.Header.StartPosition + Properties.CurrentListRevCount * revLen + 38L; //22 + 16

			return pos + revLen > HashMarkerWriter.BlockSize;
		}

		/// <summary>
		/// Пытается считать заголовок секции списка редакции, возвращает true в случае его отсутствия 
		/// и считывает данные при его присутствии
		/// </summary>
		private bool TryReadMetadata()
		{
			_Reader.BaseStream.Position = StartPosition;
			bool notFound;
			// секция ниже нуля - будет откат
			if (_Reader.BaseStream.Length < HashMarkerWriter.BlockSize)
				notFound = true;
			// проверка точности секции
			else
				notFound = ByteArray.CompareBytes(SectionStartMarker.ReadFrom(_Reader).Name, Readers.RevListReader.StartMarker.Name) != 0;

			if (!notFound)
				ReadMetadata();

			return notFound;
		}

		private void ReadMetadata()
		{
			_Reader.BaseStream.Position = StartPosition;

			// считываем количество редакций в списке
			_RevListReader.Initialize(StartPosition, SectionLength);
			_SectionFormat = _RevListReader._SectionFormat;
			_RevListReader.ReadHeaderAdv();

			Properties = _RevListReader.Properties;
			// The counts add up across lists because FindSectionForWriting calls this once for
			// each list in the chain.
			TotalRevCount += Properties.CurrentListRevCount;
		}

		/// <summary>
		/// Записывает метадату для списка редакций
		/// </summary>
		private void WriteMetadata()
		{
			this.SetSectionAsCurrent(RevisionListID.SubSectionCP);

			_Writer.BaseStream.Position = this.StartPosition + CurrentSection.Header.StartPosition;

			WriteRecord(false, (short)Properties.CurrentListRevCount, 0L, 0L);
		}

		public long ShrinkRevisions(int count)
		{
			StartWrite();

			this.FindSectionForWriting(count);

			// This is the number of revisions held in earlier, full lists. The current list keeps
			// only what remains of count after those.
			int localCount = TotalRevCount - Properties.CurrentListRevCount;
			Properties.CurrentListRevCount = count - localCount;

			var items = _RevListReader.ReadAllRevisionsInCurrentList();
			// This assumes the shrunk list still holds at least one revision; with an empty list
			// the index is -1 and the lookup throws.
			Revision = items[items.Count - 1];

			DetectCloneAndNextRevListPos();

			this.WriteCP(Properties);

			this.SetSectionAsCurrent(RevisionListID.SubSectionRI);
			CurrentSection.Header.RecordsCount = Properties.CurrentListRevCount;
			int bound = Properties.CurrentListRevCount * CurrentSection.RecordLength();

			_Writer.BaseStream.Position = this.StartPosition + CurrentSection.Header.StartPosition + bound;
			WriteSectionHeader();
			return CreateClonesAndNewList();
		}

		/// <summary>
		/// Записывает данные о редакции в секцию метаданных
		/// </summary>
		private void FindSectionForWriting(int count = -1)
		{
			// The count must start from zero here, because ReadMetadata adds each list it visits
			// to the total.
			TotalRevCount = 0;

			// если записи нет - пишем в начало файла
			IsFirstRevision = TryReadMetadata();

			while (Properties.IsFull)
			{
				// With a positive count, the walk stops at the first list by which the running
				// total reaches count.
				if (count > 0 && TotalRevCount >= count)
					return;

				//если предыдущая редакция была последней в списке - переходим к следующему
				Initialize(Properties.NextTableOffset);
				bool notFound = TryReadMetadata();
				if (notFound)
					throw new Exception(String.Format("Next revision list was not found."));
			}
		}

		/// <summary>
		/// Detects next and clone positions
		/// </summary>
		private void DetectCloneAndNextRevListPos()
		{
			Properties.CloneTableOffset = Revision.Offset + Revision.Length;
			// The clone block begins at the next block boundary after the end of the revision
			// data.
			Properties.CloneTableOffset = HashMarkerWriter.GetAlignedSize(Properties.CloneTableOffset);
			Properties.IsFull = IsCurrentListFull();
			if (Properties.IsFull)
			{
				// для следующего списка возьмём позицию следующего блока - делающего сдвиг от позиции клона
				Properties.NextTableOffset = Properties.CloneTableOffset + HashMarkerWriter.BlockSize;
			}
		}

		/// <summary>
		/// Создаем клон и делаем смещённую копию
		/// </summary>
		private long CreateClonesAndNewList()
		{
			this.CloneCurrentList(Properties.CloneTableOffset);
			if (Properties.IsFull)
			{
				return this.CreateNewListAndCopy(Properties.NextTableOffset);
			}
			else
				return Properties.CloneTableOffset + HashMarkerWriter.BlockSize;
		}

		/// <summary> 
		/// Copies data to buffer and returns it
		/// </summary>
		private byte[] ReadRevListAndAddMarker()
		{
			_Reader.BaseStream.Position = StartPosition;

			byte[] buffer = new byte[SectionLength - 0x26];
			_Reader.Read(buffer, 0, buffer.Length);

			// поскольку переносятся данные целиком, не включая концовки, необходимо разработать алгоритм, который будет проставлять только концовку при необходимости
			HashMarkerWriter.AddMarker(buffer, _Writer);
			return buffer;
		}

		private void CloneCurrentList(long lCloneOffset)
		{
			using (var lTempStream = new MemoryStream())
			using (var lBinaryWriter = new BinaryWriter(lTempStream))
			{
				//block 1
				var buffer = ReadRevListAndAddMarker();
				lBinaryWriter.Write(buffer, 0, buffer.Length);

				this.SetSectionAsCurrent(RevisionListID.SubSectionCP);
				lBinaryWriter.BaseStream.Position = HashMarkerWriter.BlockSize / 8;

				SectionDataWriter writer = new SectionDataWriter(lBinaryWriter);
				CommonProperties prCopy = Properties.Clone();
				// The clone points back at its source list, so either copy can lead to the other.
				prCopy.CloneTableOffset = StartPosition;
				WriteRecord(writer, prCopy.IsFull, (short)prCopy.CurrentListRevCount, prCopy.CloneTableOffset, prCopy.NextTableOffset);

				//block 2
				_Writer.BaseStream.Position = lCloneOffset;
				HashMarkerWriter.FlushAndAddMarker(lTempStream, _Writer);
			}
		}

		/// <summary>
		/// Получает позицию для записи очередной редакции
		/// </summary>
		private long GetNewRevOffset()
		{
			// The first revision of an empty list starts one block after the list itself.
			if (Properties.CurrentListRevCount == 0)
				return StartPosition + HashMarkerWriter.BlockSize;


			_Reader.BaseStream.Position = StartPosition;
			var reader = new Readers.RevListReader2(_Reader, _ErrorManager);
			reader.Initialize(StartPosition, SectionLength);
			Revision lastRev = reader.GetLastCompletedRevision();
			// The next revision starts at the block boundary after the last completed revision
			// ends.
			return HashMarkerWriter.GetAlignedSize(lastRev.Offset + lastRev.Length);
		}

		/// <summary>
		/// Записывает редакцию в секцию метаданных
		/// </summary>
		private void SaveRevision(BinaryWriter binaryWriter)
		{
			// записываем метадату (выбираем блок для записи - если в текущем не хватает места - создаем новый из клона)
			this.SetSectionAsCurrent(RevisionListID.SubSectionRI);

			// смещение для записи
			_Writer.BaseStream.Position = StartPosition + CurrentSection.Header.StartPosition + CurrentSection.RecordLength() * CurrentSection.Header.RecordsCount;

			// записываем редакцию
			WriteRecord(Revision.ID, Revision.GUID, 0L, 0L, Revision.Offset, Revision.Length);
			// The in-memory header is updated so that WriteSectionHeader and the next SaveRevision
			// see the new record count.
			CurrentSection.Header.SectionLength += CurrentSection.RecordLength();
			CurrentSection.Header.RecordsCount++;
		}

		/// <summary>
		/// Copies the data of first revlist to new position starting offset and inits it with the new values
		/// </summary>
		private long CreateNewListAndCopy(long offset)
		{
			// The counters are reset before Initialize and WriteMetadata, so the new list is
			// written out empty and not full.
			Properties.CurrentListRevCount = 0;
			Properties.IsFull = false;

			Initialize(offset);
			StartWrite();

			_SectionFormat = this.CreateSectionMetadata();
			this.SetPositionsToHeader();

			this.SetSectionAsCurrent(RevisionListID.SubSectionRL);
			WriteSectionHeader();

			this.SetSectionAsCurrent(RevisionListID.SubSectionCP);
			WriteMetadata();

			offset += HashMarkerWriter.BlockSize;

			// The new empty list also gets its own clone in the block that follows it; the return
			// value lies past both blocks.
			CloneCurrentList(offset);
			offset += HashMarkerWriter.BlockSize;

			// перемещаемся на место первого элемента
			_Writer.BaseStream.Position = this.StartPosition;

			return offset;
		}
	}
}
