using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.RepositoryBLL
{
	/// <summary>
	/// Turns the fragment rows of one section (PageDataCacher, in stream order) into the chains that
	/// change the previous revision's map of that section into this revision's one. A row whose
	/// hash was found in the previous revision keeps that fragment; a new row is stored through
	/// the metadata writer. Metadata sections are rebuilt whole in every revision.
	/// </summary>
	public class ChainCreator
	{
		private readonly TalraVanMetadataWriter _Writer;
		private readonly FragmentsMap _PrevMap;

		// the insert that is still growing: it is written once the next fragment does not continue it
		private int _InsertOFID;
		private int _InsertSFID;
		private int _InsertLength;

		public ChainCreator(TalraVanMetadataWriter writer)
			: this(writer, null, null)
		{
		}

		public ChainCreator(TalraVanMetadataWriter writer, FragmentsMap prevMap, IErrorManager errorManager)
		{
			_Writer = writer;
			_PrevMap = prevMap;
		}

		/// <param name="prevCount">Count of the section's fragments in the previous revision.</param>
		public void Write(PageDataCacher cacher, int revisionId, int sectionId, int prevCount)
		{
			BackupSectionType section = (BackupSectionType)sectionId;
			if (section == BackupSectionType.Metadata || section == BackupSectionType.FilestreamMetadata)
				prevCount = 0;

			// Fragments of the previous revision from prevNext on still follow position pos.
			int pos = 0;
			int prevNext = 1;
			_InsertLength = 0;

			if (cacher != null)
			{
				cacher.OpenForReading();
				int count = cacher.RecordCount;
				for (int k = 0; k < count; k++)
				{
					PageDataCachRow row = cacher.GetNextRow();
					int ofid = pos + 1;
					if (row.OriginalFragmentIdPrev > 0 && row.OriginalFragmentIdPrev >= prevNext && row.OriginalFragmentIdPrev <= prevCount)
					{
						// The same fragment as in the previous revision: the ones skipped over are gone.
						FlushInsert(sectionId, revisionId);
						if (row.OriginalFragmentIdPrev > prevNext)
							_Writer.AddChain(sectionId, revisionId, DeltaOperation.Delete, ofid, 0, row.OriginalFragmentIdPrev - prevNext);
						prevNext = row.OriginalFragmentIdPrev + 1;
					}
					else
					{
						int sfid;
						int prevIndex = row.OriginalFragmentIdPrev - 1;
						if (row.OriginalFragmentIdPrev > 0 && _PrevMap != null && _PrevMap.Data[sectionId - 1] != null && prevIndex < _PrevMap.Sizes[sectionId - 1])
							sfid = _PrevMap.Data[sectionId - 1][prevIndex];
						else
							sfid = _Writer.AddFragment(sectionId, row.BlockID, row.DataLength, ofid);
						AddInsert(sectionId, revisionId, ofid, sfid);
					}
					pos++;
				}
			}

			FlushInsert(sectionId, revisionId);
			if (prevNext <= prevCount)
				_Writer.AddChain(sectionId, revisionId, DeltaOperation.Delete, pos + 1, 0, prevCount - prevNext + 1);
		}

		private void AddInsert(int sectionId, int revisionId, int ofid, int sfid)
		{
			if (_InsertLength > 0 && ofid == _InsertOFID + _InsertLength && sfid == _InsertSFID + _InsertLength)
			{
				_InsertLength++;
				return;
			}
			FlushInsert(sectionId, revisionId);
			_InsertOFID = ofid;
			_InsertSFID = sfid;
			_InsertLength = 1;
		}

		private void FlushInsert(int sectionId, int revisionId)
		{
			if (_InsertLength == 0)
				return;
			_Writer.AddChain(sectionId, revisionId, DeltaOperation.Insert, _InsertOFID, _InsertSFID, _InsertLength);
			_InsertLength = 0;
		}
	}
}
