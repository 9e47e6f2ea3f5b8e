/*
 * Collects per-section lists of fragment hashes with their original fragment IDs, sorts them, and
 * answers which fragment ID a hash belongs to. AddHash adds hashes, and SortHashes orders them
 * into Entries. CreateUniqueHashList then collapses runs of equal hashes into NonUniqueFragment
 * groups and builds EntriesWithUniqueHashs, which holds one entry per distinct hash.
 * GetFragmentID2 builds that list on its first call, looks hashes up by binary search, and hands
 * out the IDs of a duplicated hash one at a time. Sections are array indexes into five fixed
 * slots, 0 through 4.
 */
using System.Collections.Generic;
using System.Text;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.RepositoryBLL.IO
{
    public struct HashEntry : System.IComparable<HashEntry>
    {
        public byte[] Hash { get; set; }

        public int OriginalFragmentID;

        public int CompareTo(HashEntry other)
        {
            // Negating the byte comparison gives descending order, the same order
            // QuickSorting.SortHashs produces, which Array.BinarySearch in GetFragmentID2 relies
            // on.
            int compareResult = ByteArray.CompareBytes(Hash, other.Hash);
            return -compareResult;
        }

        public override string ToString()
        {
            return string.Format("OFID - {0}, Hash - {1} ", OriginalFragmentID, ByteArray.BytesToString(Hash));
        }
    }

    public class HashSetKeeper
    {
        /// <summary>
        /// One cache per section, indexed by sectionId like Entries.
        /// </summary>
        private System.Collections.Generic.HashSet<string>[] _pageHashCachers = new System.Collections.Generic.HashSet<string>[5];
        /// <summary>
        /// Duplicate-hash groups for each section, kept in the same descending hash order as that
        /// section's entries so they can be binary searched.
        /// </summary>
        private NonUniqueFragment[][] _nonUniqueFragsBySection = new NonUniqueFragment[5][];

        public readonly HashEntry[][] Entries;
        private readonly List<HashEntry>[] EntriesForSorting;
        /// <summary>
        /// Counts every AddHash call per section; SortHashes does not reset it.
        /// </summary>
        public readonly int[] CurrentCounts;
        public HashEntry[][] EntriesWithUniqueHashs;
        public NonUniqueFragment[] NonUniqueFrags;
        private int _PrevSection = 0;
        private int _LastOFID = 0;

        public byte[] HashListHash; 

        public HashSetKeeper()
        {
            Entries = new HashEntry[5][];
            EntriesForSorting = new List<HashEntry>[5];
            CurrentCounts = new int[5];
        }

        public void SortHashes()
        {
            QuickSorting quickSorting = new QuickSorting();
            // сортировка массива по hash
            for (int i = 0; i < 5; i++)
                if (EntriesForSorting[i] != null)
                {
                    quickSorting.SortHashs(ref EntriesForSorting[i], 0, EntriesForSorting[i].Count - 1);

                    Entries[i] = EntriesForSorting[i].ConvertAll(hashEntry => { return hashEntry; }).ToArray();
                    // Dropping the list means a later AddHash starts a new one, and a later
                    // SortHashes replaces Entries[i] with only the hashes added since.
                    EntriesForSorting[i] = null;
                }
        }


        public void AddHash(int sectionId, int originalFragmentId, byte[] newHash)
        {
            if (EntriesForSorting[sectionId] == null)
                EntriesForSorting[sectionId] = new List<HashEntry>();

            EntriesForSorting[sectionId].Add(new HashEntry() { Hash = newHash, OriginalFragmentID = originalFragmentId });
            CurrentCounts[sectionId]++;
        }


        /// <summary>
        /// розбор строки для отладки
        /// </summary>
        /// <param name="sectionId"></param>
        /// <returns></returns>
        private string GetContentForDebug(int sectionId)
        {
            // Assumes the count does not exceed the length of the section's row.
            int iCnt = CurrentCounts[sectionId];
            HashEntry[] entries = Entries[sectionId];
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < iCnt; i++)
            {
                HashEntry he = entries[i];
                builder.AppendFormat("{0} - {1}\r\n",
                    ByteArray.BytesToString(he.Hash), he.OriginalFragmentID);
            }

            return builder.ToString();
        }


        /// <summary>
        /// Пытаемся найти по хэшу и номеру секции 
        /// номер фрагмента OFID
        /// </summary> 
        /// <param name="sectionId"></param>
        /// <param name="hash"></param>
        /// <returns>OFID, -1 if not found</returns>
        public int GetFragmentID2(int sectionId, byte[] hash)
        {
            // The unique list is built once, from Entries as they stand at the first lookup.
            if (EntriesWithUniqueHashs == null)
                CreateUniqueHashList();

            // _LastOFID tracks the last ID returned in the current section and starts over when
            // the section changes.
            if (_PrevSection != sectionId)
                _LastOFID = 0;
            _PrevSection = sectionId;

            // Sections outside the table return -1 before the cache index below, which uses
            // sectionId.
            if (sectionId < 0 || sectionId >= EntriesWithUniqueHashs.Length)
                return -1;

            var hashList = EntriesWithUniqueHashs[sectionId];
            if (hashList == null)
                return -1;


            System.Collections.Generic.HashSet<string> cache;
            if (_pageHashCachers[sectionId] == null)
            {
                cache = new System.Collections.Generic.HashSet<string>();
                _pageHashCachers[sectionId] = cache;
            }
            else
                cache = _pageHashCachers[sectionId];

            var hashIsDublicated = false;
            string hashKey = ByteArray.BytesToString(hash);
            // The cache only records whether this hash was looked up before in this section; it is
            // filled even for hashes that are not found.
            if (!cache.Contains(hashKey))
            {
                cache.Add(hashKey);
            }
            else
            {
                hashIsDublicated = true;
            }

            // The search key carries only the hash, since CompareTo looks at nothing else.
            int hashIndex = System.Array.BinarySearch(hashList, new HashEntry() { Hash = hash });
            if (hashIndex < 0)
                return -1;

            NonUniqueFragment[] sectionFrags = _nonUniqueFragsBySection[sectionId];
            // A section without duplicates has an empty group array here, which gives a negative
            // index, meaning the hash is unique.
            int nonUniqueIndex = System.Array.BinarySearch(sectionFrags, new NonUniqueFragment() { Hash = hash });

            int iOFID;
            // A duplicated hash hands out its IDs in ascending order, one per lookup, and -1 once
            // they run out.
            if (nonUniqueIndex < 0)
                iOFID = hashList[hashIndex].OriginalFragmentID;
            else
                iOFID = sectionFrags[nonUniqueIndex].GetNextOFID();

            // A repeated lookup must produce a larger ID than the last one returned in the
            // section. For example, a group with IDs 3 and 7 returns 3, then 7, then -1, and a
            // unique hash with ID 5 returns 5 once and -1 on its second lookup. First lookups
            // always pass and move _LastOFID, even downward.
            if (_LastOFID >= iOFID && hashIsDublicated == true)
                iOFID = -1;
            else
                _LastOFID = iOFID;

            return iOFID;

        }


        public int GetEntryCount(int sectionId)
        {
            return CurrentCounts[sectionId];
        }

        public void SetEntryCapacity(int sectionId, int entryCount)
        {
            // Replaces the row with default entries whose hashes are null; CurrentCounts is not
            // changed.
            this.Entries[sectionId] = new HashEntry[entryCount];
        }


        public void CreateUniqueHashList()
        {
            // A temporary keeper collects one entry per distinct hash so that its SortHashes can
            // produce the unique list.
            HashSetKeeper hashSetKeeper = new HashSetKeeper();

            List<NonUniqueFragment> nonUniqueFragments = new List<NonUniqueFragment>();
            for (int i = 0; i < Entries.Length; i++)
            {
                if (Entries[i] != null)
                {
                    var list = Entries[i];
                    List<NonUniqueFragment> sectionFragments = new List<NonUniqueFragment>();
                    for (int k = 0; k < list.Length; k++)
                    {
                        NonUniqueFragment nonUniqueFragment = null;

                        var currElem = list[k];

                        // Needs each row sorted so that equal hashes sit next to each other. For
                        // example, hashes A, A, B with IDs 4, 2, 9 give a group for A holding 2
                        // and 4, plus unique entries (A, 2) and (B, 9).
                        if ((k + 1 < list.Length) && (ByteArray.CompareBytes(currElem.Hash, list[k + 1].Hash) == 0))
                        {
                            int j = k + 1;

                            nonUniqueFragment = new NonUniqueFragment();
                            nonUniqueFragment.Add(currElem);

                            for (; j < list.Length && ByteArray.CompareBytes(currElem.Hash, list[j].Hash) == 0; j++)
                                nonUniqueFragment.Add(list[j]);

                            nonUniqueFragments.Add(nonUniqueFragment);
                            sectionFragments.Add(nonUniqueFragment);
                            // Skips past the run; the loop's increment then lands on the next
                            // distinct hash.
                            k = j - 1;
                        }


                        int iOFID;
                        // A group is represented by its smallest ID.
                        if (nonUniqueFragment != null)
                            iOFID = nonUniqueFragment.GetFirstOFID();
                        else
                            iOFID = currElem.OriginalFragmentID;

                        hashSetKeeper.AddHash(i, iOFID, currElem.Hash);
                    }
                    // A section with no duplicates still gets an empty array here, so
                    // GetFragmentID2 always has an array to search.
                    _nonUniqueFragsBySection[i] = sectionFragments.ToArray();
                }
            }

            hashSetKeeper.SortHashes();

            NonUniqueFrags = nonUniqueFragments.ToArray();
            this.EntriesWithUniqueHashs = hashSetKeeper.Entries;
        }

        public HashEntry[][] SortByOFID()
        {
            // Returns copies sorted by ascending ID and leaves Entries in hash order.
            HashEntry[][] SortedByOFID = new HashEntry[5][];
            for (int i = 0; i < Entries.Length; i++)
            {
                HashEntry[] hashEntries = Entries[i];
                if (hashEntries != null)
                {
                    SortedByOFID[i] = new HashEntry[hashEntries.Length];
                    for (int j = 0; j < hashEntries.Length; j++)
                    {
                        SortedByOFID[i][j] = hashEntries[j];
                    }

                    QuickSorting quickSorting = new QuickSorting();
                    quickSorting.SortOFIDs(ref SortedByOFID[i], 0, Entries[i].Length - 1);
                }
            }

            return SortedByOFID;
        }


        public static readonly SectionStartMarker StartMarker = new SectionStartMarker(
            new byte[] { (byte)'H', (byte)'L' }, 1);


        public class NonUniqueFragment : System.IComparable<NonUniqueFragment>
        {
            public int SFID
            {
                get;
                private set;
            }

            private List<int> _OFIDs;
            public List<int> OFIDs
            {
                get
                {
                    // Sorting waits until the IDs are read and is repeated only after an Add.
                    if (!isSorted)
                    {
                        _OFIDs.Sort();
                        isSorted = true;
                    }
                    return _OFIDs;
                }
            }

            public byte[] Hash;
            private bool isSorted;
            private int iIndexOFID;

            public NonUniqueFragment()
            {
                _OFIDs = new List<int>();
            }

            internal bool Add(HashEntry hashEntry)
            {
                isSorted = false;
                // A group accepts only entries with its own hash; the first Add sets that hash.
                if (Hash != null && ByteArray.CompareBytes(hashEntry.Hash, Hash) != 0)
                    return false;

                Hash = hashEntry.Hash;
                _OFIDs.Add(hashEntry.OriginalFragmentID);

                return true;
            }


            internal int GetFirstOFID()
            {
                if (!isSorted)
                {
                    _OFIDs.Sort();
                    isSorted = true;
                }

                return _OFIDs[0];
            }

            internal int GetNextOFID()
            {
                if (!isSorted)
                {
                    _OFIDs.Sort();
                    isSorted = true;
                }

                // The cursor is never reset, so each ID of a group is handed out once over the
                // group's lifetime.
                if (iIndexOFID < _OFIDs.Count)
                    return _OFIDs[iIndexOFID++];

                return -1;
            }

            public int CompareTo(NonUniqueFragment other)
            {
                // Negated like HashEntry.CompareTo, so groups compare in the same descending
                // order.
                int result = ByteArray.CompareBytes(Hash, other.Hash);

                return -result;
            }
        }
    }
}
