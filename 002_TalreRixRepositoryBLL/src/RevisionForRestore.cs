/*
 * Links a revision ID and its header to the storage file name, as one entry of the list built by
 * GetRevisionsForRestore.
 */
using System;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL
{
    public class RevisionForRestore
    {
        public string FileName;
        public Int32 Id;
        public RevHeader Header;

        /// <summary>
        /// Stores the three values as given, without checks.
        /// </summary>
        public RevisionForRestore(string filename, Int32 id, RevHeader revHeader)
        {
          this.FileName = filename;
          this.Id = id;
          this.Header = revHeader;
        }
    }
}
