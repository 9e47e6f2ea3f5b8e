/*
 * Writes a fragments map as five subsections of integers. Write walks the map's buckets in order
 * and switches to the subsection for each bucket. It then writes that bucket's first Sizes[i]
 * values from Data[i], all between StartWrite and EndWrite.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    using TalreRix.RepositoryBLL;
    using TalreRix.RepositoryBLL.Domain;
    using TalreRix.RepositoryBLL.IO;
    using System.IO;

    public class FragmentsMapWriter2 : SectionWriter, IFragmentsMapWriter
    {
        public static readonly SectionStartMarker StartMarker = new SectionStartMarker(new byte[] { (byte)'F', (byte)'M' }, 1);


        public FragmentsMapWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : base(writer, false, growthSettings)
        {
        }


        /// <summary>
        /// Main section 1 has five Raw columns 2 to 6. Each column is matched by a subsection with
        /// the same ID that holds a single Int column 7.
        /// </summary>
        protected override SectionFormat CreateSectionMetadata()
        {
            SectionFormat format = new SectionFormat(1);
            format.AddHeader("FM", 1, 5, 5);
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

        private SectionFormat CreateSubSection(byte sectionID)
        {
            SectionFormat format = new SectionFormat(sectionID);
            format.AddHeader("SC", 1, 1);
            format.AddMetadata(7, SectionDataType.Int);
            return format;
        }

        public void Write(FragmentsMap map)
        {
            this.StartWrite();
            // Example: Sizes {2, 0, 1} writes Data[0][0] and Data[0][1] to subsection 2, nothing
            // to subsection 3 (which is still selected), and Data[2][0] to subsection 4.
            for (int i = 0; i < map.Sizes.Length; i++)
            {
                int numb = map.Sizes[i];
                this.SetCurrentSection(i);
                if (numb != 0)
                {
                    for (int j = 0; j < numb; j++)
                    {
                        var data = map.Data[i][j];
                        this.WriteRecord(data);
                    }
                }
            }
            this.EndWrite();
        }

        /// <summary>
        /// Bucket indexes 0 to 4 select subsections 2 to 6. Any other index falls through the
        /// switch and leaves the current section selected.
        /// </summary>
        private void SetCurrentSection(int sectionID)
        {
            switch (sectionID)
            {
                case 0:
                    this.InitSection(2);
                    return;

                case 1:
                    this.InitSection(3);
                    return;

                case 2:
                    this.InitSection(4);
                    return;

                case 3:
                    this.InitSection(5);
                    return;

                case 4:
                    this.InitSection(6);
                    return;
            }
        }
    }
}
