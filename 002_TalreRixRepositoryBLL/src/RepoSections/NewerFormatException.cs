using System;

namespace TalreRix.RepositoryBLL.RepoSections
{
    /// <summary>
    /// Exception type for files from a newer format version.
    /// </summary>
    public class NewerFormatException : Exception
    {
        public NewerFormatException(string message)
            : base(message)
        {
        }
    }
}
