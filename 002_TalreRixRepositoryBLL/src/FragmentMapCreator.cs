/*
 * Rebuilds the fragment maps of five backup sections for a chosen revision from a sequence of
 * change chains. Each map is an int array whose positions, given 1-based in chains as OFID, hold
 * fragment ids derived from SFID. The used length of each map is kept separately in MapSizes.
 * GetFragmentIds feeds chains in order to ProcessChain, which applies inserts, deletes and updates
 * to the data-like sections for every revision up to the target, and to the two metadata sections
 * only for chains of that exact revision. Processing stops at the first chain whose revision is
 * newer than the target.
 */
using System;
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL
{
    public class FragmentMapCreator
    {
        #region constants

        /// <summary>
        /// Initial map capacity in ints, and the step by which maps grow.
        /// </summary>
        const int MAP_START_SIZE = 1024;

        #endregion

        #region field

        private int _RevisionId;
        readonly int[][] _Maps;
        /// <summary>
        /// Used length of each map, which is usually smaller than the array's capacity. The index
        /// is the section id minus one.
        /// </summary>
        readonly int[] _Sizes;

        #endregion

        #region properties

        public int[][] Maps { get { return _Maps; } }
        public int[] MapSizes { get { return _Sizes; } }

        #endregion

        #region constructors

        public FragmentMapCreator()
        {
            // Five slots, one for each section id from 1 to 5. GetMap allocates the maps lazily.
            _Maps = new int[5][];
            _Sizes = new int[5];
        }

        /// <summary>
        /// Resumes from existing maps. Sizes are copied for the data-like sections, while the two
        /// metadata sections start at zero so their maps are rebuilt from the target revision's
        /// chains. The maps array is kept by reference, so later processing changes the caller's
        /// arrays.
        /// </summary>
        public FragmentMapCreator(int[][] maps, int[] sizes)
        {
            _Maps = maps;
            _Sizes = new int[5];
            for (int i = 0; i < _Sizes.Length; i++)
            {
                var bst = (BackupSectionType)(i + 1);
                if (bst == BackupSectionType.Metadata || bst == BackupSectionType.FilestreamMetadata)
                {
                    _Sizes[i] = 0;
                }
                else
                {
                    _Sizes[i] = sizes[i];
                }
            }
        }
        #endregion
        #region public methods

        /// <summary>
        /// On failure, the exception's Data receives the zero-based index of the failing chain, its
        /// text, and the text of up to six chains read again from the start of the sequence. The
        /// exception is then rethrown.
        /// </summary>
        public void GetFragmentIds(IEnumerable<Chain> chainReader, int revisionId)
        {
            _RevisionId = revisionId;
            int fragmentCounter = -1;
            var lastProcessedChain = string.Empty;
            try
            {
                foreach (var chain in chainReader)
                {
                    fragmentCounter++;
                    lastProcessedChain = chain.ToString();
                    var result = ProcessChain(chain);
                    if (!result)
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Counter", fragmentCounter);
                ex.Data.Add("ProcessedChain", lastProcessedChain);
                var text = string.Empty;
                fragmentCounter = 0;
                foreach (var chain in chainReader)
                {
                    text += chain.ToString() + Environment.NewLine;
                    fragmentCounter++;
                    if (fragmentCounter > 5)
                        break;
                }
                ex.Data.Add("Chains", text);
                throw;
            }
        }

        private bool ProcessChain(Chain chain)
        {
            var bst = (BackupSectionType)chain.SectionID;
            var index = chain.SectionID - 1;
            // The chain that ends the loop is not applied to any map.
            if (chain.RevisionID > _RevisionId)
            {
                return false;
            }
            // Only these four section types are replayed through all revisions up to the target.
            if (bst == BackupSectionType.Data || bst == BackupSectionType.Filesream || bst == BackupSectionType.LogAndMetadata || bst == BackupSectionType.LogAndMetadataEnd)
            {
                int[] map = GetMap(index, chain.Length);
                var iLength = _Sizes[index];
                try
                {
                    // OFID may point at most one slot past the last used one, which appends. With
                    // 3 used slots, OFID 4 is allowed and 5 throws.
                    if (chain.OFID > iLength + 1)
                        throw new ArgumentException(string.Format("Revision {0}: chain {1}, map length = {2}", _RevisionId, chain, iLength));
                    switch (chain.Operation)
                    {
                        case DeltaOperation.Insert:
                            if (iLength > 0)
                            {
                                int iStartIndex = chain.OFID - 1;
                                // Shifts the tail right by Length to open a gap. Offsets are
                                // shifted left by 2 because BlockCopy counts bytes and an int is 4
                                // bytes. For map [10,11,12] and an insert at OFID 2 with Length 2
                                // and SFID 50, the tail moves to give [10,11,12,11,12], then the
                                // loop writes 50 and 51 to give [10,50,51,11,12] with size 5.
                                Buffer.BlockCopy(map, (iStartIndex) << 2, map, (chain.OFID - 1 + chain.Length) << 2, (iLength - iStartIndex) << 2);
                            }
                            for (var i = 0; i < chain.Length; i++)
                            {
                                map[chain.OFID - 1 + i] = chain.SFID + i;
                            }
                            iLength += chain.Length;
                            break;
                        case DeltaOperation.Delete:
                            {
                                // Moves everything after the deleted run left over it. Deleting
                                // OFID 2 with Length 1 from [10,50,51,11,12] gives [10,51,11,12]
                                // with size 4, and the stale last slot lies beyond the size.
                                var start = (chain.OFID - 1 + chain.Length);
                                Buffer.BlockCopy(map, start << 2, map, (chain.OFID - 1) << 2, (iLength - start) << 2);
                                iLength -= chain.Length;
                                break;
                            }
                        case DeltaOperation.Update:
                            // Overwrites in place, and the size is unchanged.
                            for (var i = 0; i < chain.Length; i++)
                            {
                                map[chain.OFID - 1 + i] = chain.SFID + i;
                            }
                            break;
                    }
                    // The size is written back only after the operation succeeds.
                    _Sizes[index] = iLength;
                }
                catch (Exception ex)
                {
                    ex.Data.Add("ErrorChain", chain.ToString());
                    ex.Data.Add("iLength", iLength.ToString());
                    ex.Data.Add("iIndex", index.ToString());
                    throw;
                }
            }
            if (chain.RevisionID > _RevisionId)
            {
                return false;
            }
            if (chain.RevisionID == _RevisionId)
            {
                if (bst == BackupSectionType.Metadata || bst == BackupSectionType.FilestreamMetadata)
                {
                    // For metadata sections, Insert and Update both write ids at OFID and both add
                    // Length to the size. Delete is ignored.
                    if (chain.Operation == DeltaOperation.Insert 
                        || chain.Operation == DeltaOperation.Update)
                    {
                        int[] map = GetMap(index, chain.Length);
                        var iLength = MapSizes[index];
                        if (chain.OFID > iLength + 1)
                            throw new ArgumentException(string.Format("Revision {0}: chain {1}, map length = {2}", _RevisionId, chain, iLength));
                        for (var i = 0; i < chain.Length; i++)
                        {
                            map[chain.OFID - 1 + i] = chain.SFID + i;
                        }
                        _Sizes[index] += chain.Length;
                    }
                }
            }
            return true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns a map with room for newChainLength more entries past the current size,
        /// allocating or enlarging it as needed. Growth goes to the next multiple of 1024 above the
        /// needed size: with size 1000 and length 100, key is 1100/1024 + 1 = 2, giving 2048 slots.
        /// The old contents are copied and the new array replaces the stored one, so callers must
        /// use the returned reference.
        /// </summary>
        private int[] GetMap(int index, int newChainLength)
        {
            var map = _Maps[index];
            if (map == null)
            {
                int len;
                if (newChainLength > MAP_START_SIZE)
                {
                    len = CeilingToPow2(newChainLength);
                }
                else
                {
                    len = MAP_START_SIZE;
                }
                _Maps[index] = map = new int[len];
                // A fresh map also resets the section's size to zero. ProcessChain reads the size
                // after this call, so it sees the reset.
                _Sizes[index] = 0;
            }
            else
            {
                var currSize = _Sizes[index];
                if (currSize + newChainLength >= map.Length)
                {
                    int key = (currSize + newChainLength) / MAP_START_SIZE + 1;
                    var newMap = new int[MAP_START_SIZE * key];
                    Buffer.BlockCopy(map, 0, newMap, 0, map.Length << 2);
                    _Maps[index] = map = newMap;
                }
            }
            return map;
        }

        /// <summary>
        /// Returns 1 shifted left by the bit length of size. 1500 has 11 bits and gives 2048, and
        /// 1024 also has 11 bits and gives 2048.
        /// </summary>
        private int CeilingToPow2(int size)
        {
            if (size == 0) return size;
            int key = 0;
            while (size != 0)
            {
                size >>= 1;
                key++;
            }
            size = 1;
            for (; key > 0; key--) size <<= 1;
            return size;
        }

        #endregion
    }
}
