/*
 * Describes one stored fragment by its ID, section, block and PrecLength, and compares two
 * fragments field by field for diagnostics. Compare checks ID, SectionID, BlockID and then
 * PrecLength. It returns only the first difference, as "Name: a, b", or an empty string when
 * nothing differs.
 */
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.RepositoryBLL.Domain
{
    public class StoredFragment
    {
        public static readonly SectionStartMarker StartMarker = new SectionStartMarker(new byte[] { (byte)'F', (byte)'R' }, 1);
        public static readonly int RecordSize = 16;

        #region public props

        public virtual int ID { get; set; }

        public virtual int SectionID { get; set; }

        public virtual int BlockID { get; set; }

        public virtual int PrecLength { get; set; }


        public static string Compare(StoredFragment o1, StoredFragment o2, bool checkLengths)
        {
            if (o1.ID != o2.ID)
                return string.Format("ID: {0}, {1}", o1.ID, o2.ID);

            if (o1.SectionID != o2.SectionID)
                return string.Format("SectionID: {0}, {1}", o1.SectionID, o2.SectionID);

            if (o1.BlockID != o2.BlockID)
                return string.Format("BlockID: {0}, {1}", o1.BlockID, o2.BlockID);

            // A PrecLength mismatch is ignored when checkLengths is false, so the call falls
            // through to string.Empty. For example, PrecLength 10 against 12 with checkLengths
            // false counts as a match.
            if (o1.PrecLength != o2.PrecLength)
                if (checkLengths)
                    return string.Format("PrecLength: {0}, {1}", o1.PrecLength, o2.PrecLength);

            return string.Empty;
        }

        public static string Compare(StoredFragment o1, StoredFragment o2)
        {
            return Compare(o1, o2, true);
        }

        #endregion

        public override string ToString()
        {
            return string.Format("ID={0}, SectionID={1}, BlockID={2}, PrecLength={3}", this.ID, this.SectionID, this.BlockID, this.PrecLength);
        }


    }
}
