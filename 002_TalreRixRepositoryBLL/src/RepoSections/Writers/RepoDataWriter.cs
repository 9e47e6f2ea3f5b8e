using System.IO;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    public abstract class RepoDataWriter : BaseSectionWriter
    {
        public long FragmentStartPos;
        /// <summary>
        /// Длинна фрагмента, в который записываются данные. 
        /// </summary>
        public int FragmentLength { get; protected set; }
        

        public RepoDataWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : base(writer, growthSettings, SectionStartMarker.Empty) {}

        /// <summary>
        /// Записывает данные и hash. Если hash == null, выбрасывается исключение.
        /// </summary>
        public abstract void SaveData(byte[] data, int length, byte[] hash);


        public abstract void EndWrite();
    }
}
