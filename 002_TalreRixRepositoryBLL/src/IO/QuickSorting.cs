/*
 * Recursive in-place quicksorts that use the middle element as pivot, applied to the hash tables
 * in HashSetKeeper.
 */
using System;
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.RepositoryBLL.IO
{
    public class QuickSorting
    {
        public void SortHashs(ref List<HashEntry> arr, int first, int last)
        {
            // Entries with greater hashes move left, giving descending hash order, the order
            // HashEntry.CompareTo assumes for Array.BinarySearch.
            var middleHashValue = arr[(last - first) / 2 + first].Hash;

            int i = first, j = last;
            while (i <= j)
            {
                while (i <= last && ByteArray.CompareBytes(arr[i].Hash, middleHashValue) > 0) i++;
                while (j >= first && ByteArray.CompareBytes(arr[j].Hash, middleHashValue) < 0) j--;
                if (i <= j)
                {
                    HashEntry memory = arr[i];
                    arr[i] = arr[j];
                    arr[j] = memory;
                    i++; j--;
                }
            }

            // Recursion covers both partitions; indexes between j and i already equal the pivot.
            if (j > first) SortHashs(ref arr, first, j);
            if (i < last) SortHashs(ref arr, i, last);
        }


        public void SortOFIDs(ref HashEntry[] arr, int first, int last)
        {
            // Sorts by ascending original fragment ID; equal IDs end up in no particular order.
            var middleOFID = arr[(last - first) / 2 + first].OriginalFragmentID;

            int i = first, j = last;
            while (i <= j)
            {
                while (i <= last && (arr[i].OriginalFragmentID < middleOFID)) i++;
                while (j >= first && (arr[j].OriginalFragmentID > middleOFID)) j--;
                if (i <= j)
                {
                    HashEntry Memory = arr[i];
                    arr[i] = arr[j];
                    arr[j] = Memory;
                    i++; j--;
                }
            }
                
            if (j > first) SortOFIDs(ref arr, first, j);
            if (i < last) SortOFIDs(ref arr, i, last);
        }
    }
}
