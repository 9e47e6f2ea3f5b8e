/*
 * Static entry point that always returns a StorageFormatFactory2; the IsNewFormat flag is not
 * consulted here.
 */
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public abstract class StorageFormatFactoryCreator
    {
        public static bool IsNewFormat = false;
        public static IStorageFormatFactory CreateFactory(IErrorManager errorManager)
        {
            return new StorageFormatFactory2(errorManager);
        }
    }
}
