/*
 * Per-section fragment id arrays with their used sizes; the default constructor makes five slots
 * holding null arrays and zero sizes.
 */
namespace TalreRix.RepositoryBLL.RepoSections
{
    public class FragmentsMap
    {
        public readonly int[][] Data;
        public readonly int[] Sizes;

        public FragmentsMap()
        {
            Data = new int[5][];
            Sizes = new int[5];
        }

        public FragmentsMap(int[][] maps, int[] mapSizes)
        {
            Data = maps;
            Sizes = mapSizes;
        }
    }
}
