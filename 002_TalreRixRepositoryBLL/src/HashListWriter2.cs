/*
 * Writes a hash list as five bucketed subsections. WriteHashList walks the keeper's Entries
 * buckets in order and switches the writer to the subsection for each bucket. It then emits that
 * bucket's leading entries as hash and original-fragment-ID records, all between StartWrite and
 * EndWrite.
 */
namespace TalreRix.RepositoryBLL
{
	using TalreRix.RepositoryBLL;
	using TalreRix.RepositoryBLL.IO;
    using TalreRix.RepositoryBLL.RepoSections;
	using System.IO;

    public class HashListWriter2 : SectionWriter, IHashListWriter
	{
        public HashListWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : base(writer, false, growthSettings)
		{
		}

        /// <summary>
        /// Main section 1 holds five Raw columns 2 to 6. Each column is paired with a subsection of
        /// the same ID built by CreateSubSection.
        /// </summary>
        protected override SectionFormat CreateSectionMetadata()
        {
            var format = new SectionFormat(1);
            format.AddHeader("HL", 1, 5, 5);

            format.AddMetadata(2, SectionDataType.Raw);
            format.AddMetadata(3, SectionDataType.Raw);
            format.AddMetadata(4, SectionDataType.Raw);
            format.AddMetadata(5, SectionDataType.Raw);
            format.AddMetadata(6, SectionDataType.Raw);

            format.AddSubSection(this.CreateSubSection(2));
            format.AddSubSection(this.CreateSubSection(3));
            format.AddSubSection(this.CreateSubSection(4));
            format.AddSubSection(this.CreateSubSection(5));
            format.AddSubSection(this.CreateSubSection(6));

            return format;
        }

        /// <summary>
        /// Each subsection has two columns: a Binary column 7 declared with size 32, which receives
        /// the entry hash, and an Int column 8, which receives the original fragment ID.
        /// </summary>
        private SectionFormat CreateSubSection(byte sectionID)
        {
            var format = new SectionFormat(sectionID);
            format.AddHeader("SC", 1, 2);
            format.AddMetadata(7, SectionDataType.Binary, 32);
            format.AddMetadata(8, SectionDataType.Int);
            return format;
        }

		/// <summary>
		/// Maps bucket indexes 0 to 4 to subsection IDs 2 to 6. Any other index leaves the current
		/// section unchanged.
		/// </summary>
		private void SetCurrentSection(int sectionID)
		{
			switch (sectionID)
			{
				case 0:
				{
					this.InitSection(2);
					return;
				}
				case 1:
				{
					this.InitSection(3);
					return;
				}
				case 2:
				{
					this.InitSection(4);
					return;
				}
				case 3:
				{
					this.InitSection(5);
					return;
				}
				case 4:
				{
					this.InitSection(6);
					return;
				}
				default:
				{
					return;
				}
			}
		}

        public void WriteHashList(HashSetKeeper hashSetKeeper)
        {
            this.StartWrite();

            for (int i = 0; i < hashSetKeeper.Entries.Length; i++)
            {
                // Only the first CurrentCounts[i] slots of the bucket are written. Example: a
                // count of 3 for bucket 0 writes container[0], container[1] and container[2] into
                // subsection 2.
                int numb = hashSetKeeper.CurrentCounts[i];
                var container = hashSetKeeper.Entries[i];

                this.SetCurrentSection(i);

                for (int j = 0; j < numb; j++)
                {
                    var entry = container[j];
                    
                    this.WriteRecord(entry.Hash, entry.OriginalFragmentID);
                }
            }

            this.EndWrite();
        }
    }
}
