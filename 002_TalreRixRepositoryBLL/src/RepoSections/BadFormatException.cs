/*
 * Exception subclass that only forwards its message to the base Exception constructor.
 */
using System;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class BadFormatException :Exception
    {
        public BadFormatException(string message)
            : base(message)
        {
        }
    }
}
