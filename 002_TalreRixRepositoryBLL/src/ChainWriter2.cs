/*
 * Writes chain entries as records of one section. Each Chain becomes a six-column row whose column
 * types are declared by CreateSectionMetadata, and WriteChains wraps all rows between the base
 * writer's StartWrite and EndWrite.
 */
namespace TalreRix.RepositoryBLL
{
    using TalreRix.RepositoryBLL;
    using TalreRix.RepositoryBLL.Domain;
    using TalreRix.RepositoryBLL.IO;
    using TalreRix.RepositoryBLL.RepoSections;
    using System.Collections.Generic;
    using System.IO;

    public class ChainWriter2 : SectionWriter, IChainWriter
    {
        public ChainWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : base(writer, false, growthSettings)
		{
		}


        /// <summary>
        /// Declares section 1 with columns 2 to 7. Write passes its values in this same column
        /// order.
        /// </summary>
        protected override SectionFormat CreateSectionMetadata()
        {
            SectionFormat format = new SectionFormat(1);
            format.AddHeader("CH", 1, 6);
            format.AddMetadata(2, SectionDataType.Int);
            format.AddMetadata(3, SectionDataType.Int);
            format.AddMetadata(4, SectionDataType.Binary);
            format.AddMetadata(5, SectionDataType.Int);
            format.AddMetadata(6, SectionDataType.Int);
            format.AddMetadata(7, SectionDataType.Int);
            return format;
        }

        public void WriteChains(List<Chain> chains)
        {
            this.StartWrite();
            foreach (Chain chain in chains)
            {
                this.Write(chain);
            }
            this.EndWrite();
        }

        public void Write(Chain chain)
        {
            base.InitSection(1);
            // Operation is cast to byte to fill the Binary column 4. The other five values fill
            // the Int columns in the order declared above.
            base.WriteRecord(new object[] { chain.SectionID, chain.RevisionID, (byte)chain.Operation, chain.OFID, chain.SFID, chain.Length });
        }
    }
}
