/*
 * Result of Get_Hashlist_and_Fragment_Table_Bounds: hash list, first-chain revision ID and last
 * SFID.
 */
using System;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL
{
    public class HashListAndFragmentTableBounds
    {
        public HashSetKeeper HashList;
        public Int32 RevisionId;
        public Int32 LastSFID;
    }
}
