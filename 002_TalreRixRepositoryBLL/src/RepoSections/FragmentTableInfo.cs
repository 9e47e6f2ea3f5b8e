/*
 * Position and extent records for fragment tables and sections inside a repository file.
 * FragmentTableInfo holds a table's byte position, its length and the range of fragment ids it
 * covers. FragmentTableInfoEx adds the open BinaryReader and the revision id used while reading.
 * SectionBounds is a start and length pair that also gives its end and a length aligned through
 * the hash block count.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class FragmentTableInfo
    {
        public int RevisionID;
        public readonly long Position;
        public readonly long Length;
        public readonly int StartSFID;
        public readonly int EndSFID;

        public FragmentTableInfo(long pos, long length, int startFragId, int endFragId)
        {
            Position = pos;
            Length = length;
            StartSFID = startFragId;
            EndSFID = endFragId;
        }

        public override string ToString()
        {
            return string.Format("Position = {0}, Length = {1}, StartFragmentID = {2}, EndFragmentID = {3}",
                                Position, Length, StartSFID, EndSFID);
        }
    }

    public class FragmentTableInfoEx : FragmentTableInfo
    {
        public BinaryReader Reader;

        /// <summary>
        /// Copies the position, length and id range from info, but takes RevisionID from the
        /// revisionId parameter rather than from info.
        /// </summary>
        public FragmentTableInfoEx(BinaryReader reader, int revisionId, FragmentTableInfo info) :
            base(info.Position, info.Length, info.StartSFID, info.EndSFID)
        {
            Reader = reader;
            RevisionID = revisionId;
        }
    }

    public struct SectionBounds
    {
        public long Start;
        public long Length;

        public long End { get { return Start + Length; } }
        /// <summary>
        /// Converts Length to a count of hash blocks with HashMarkerWriter.GetSizeInBlocks, then
        /// turns that count back into a byte length with Constants.GetAbsoluteLength.
        /// </summary>
        public int AlignedLen { get { int hashCount = HashMarkerWriter.GetSizeInBlocks(Length); return Convert.ToInt32(Constants.GetAbsoluteLength(hashCount)); } }
        public long AlignedEnd { get { return Start + AlignedLen; } }

        public SectionBounds(long start, long length)
        {
            Start = start;
            Length = length;
        }

        public override string ToString()
        {
            // Prints the start and the length in hex, not the end; Start 4096 with Length 512
            // gives "0x1000-0x200".
            return string.Format("0x{0:X}-0x{1:X}", Start, Length);
        }
        /// <summary>
        /// Two bounds count as equal only when both Start and Length match.
        /// </summary>
        public static bool AreEquals(SectionBounds o1, SectionBounds o2)
        {
            if (o1.Start != o2.Start) return false;
            if (o1.Length != o2.Length) return false;                        

            return true;
        }
    }
}
