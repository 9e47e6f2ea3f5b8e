/*
 * Serves chains from an in-memory list through IChainReader. ReadNextChain returns them one at a
 * time in list order and then null. Enumeration walks the whole list regardless of that cursor,
 * and Dispose has nothing to release.
 */
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class PsevdoChainReader : IChainReader
    {
        #region Fields

        /// <summary>
        /// Holds the caller's list reference, so later changes the caller makes to the list are
        /// seen here.
        /// </summary>
        private List<Chain> Chains;

        private int CurrentIndex;

        #endregion

        #region Constructors and Destructors

        public PsevdoChainReader(List<Chain> chains)
        {
            Chains = chains;
        }

        #endregion

        #region Public Methods and Operators

        public Chain ReadNextChain()
        {
            // CurrentIndex advances only when a chain is returned, so once past the end every call
            // returns null.
            if (Chains.Count > CurrentIndex)
            {
                return Chains[CurrentIndex++];
            }

            return null;
        }

        public IEnumerator<Chain> GetEnumerator()
        {
            return Chains.GetEnumerator();
        }

        #endregion

        #region Explicit Interface Methods

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Chains.GetEnumerator();
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
