/*
 * Fragment reader whose fragment tables may lie in different files, each table carrying its own
 * BinaryReader. The base class gets plain copies of the tables for its range search. InitReader
 * switches _BinaryReader to the reader of the first table with the requested revision, and does
 * nothing when the revision is unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class MultiFileFragmentReader : BaseSelectedFragmentDetailsReader
    {
        private List<FragmentTableInfoEx> FragmentTables;

        public MultiFileFragmentReader(List<FragmentTableInfoEx> fragmentTables, int[][] maps, int[] mapSizes)
            : base(maps, mapSizes, ConvertFragmentTables(fragmentTables))
        {
            FragmentTables = fragmentTables;
        }

        /// <summary>
        /// Copies the position, length, ID range and revision of each table in list order, so the
        /// base search sees the same order as this list.
        /// </summary>
        private static List<FragmentTableInfo> ConvertFragmentTables(List<FragmentTableInfoEx> fragmentTables)
        {
            List<FragmentTableInfo> result = new List<FragmentTableInfo>();
            foreach (var fti in fragmentTables)
            {
                result.Add(new FragmentTableInfo(fti.Position, fti.Length, fti.StartSFID, fti.EndSFID) { RevisionID = fti.RevisionID });
            }
            return result;
        }

        protected override void InitReader(int revisionID)
        {
            // With an unchanged revision the current reader is kept, so all tables of one revision
            // are read through the reader of the first such table.
            if (RevisionID != revisionID)
            {
                RevisionID = revisionID;
                bool found = false;
                foreach(var tif in FragmentTables)
                {
                    if (tif.RevisionID == revisionID)
                    {
                        found = true;
                        _BinaryReader = tif.Reader;
                        break;
                    }
                }

                if (!found)
                {
                    // A revision with no table throws NullReferenceException carrying the revision
                    // ID.
                    throw new NullReferenceException(string.Format("revision id={0}", revisionID));
                }
            }
        }

        /// <summary>
        /// Returns the reader of the revision switched to last, or null before any read.
        /// </summary>
        public BinaryReader GetReader()
        {
            return _BinaryReader;
        }
    }
}
