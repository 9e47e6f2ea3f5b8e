/*
 * Holds one chain record that links a section and revision to an original fragment and to the
 * stored fragment holding its data, together with an operation and a length. Equality and hashing
 * use only SectionID, RevisionID and OFID. Two records that differ only in SFID, Operation or
 * Length therefore count as the same key, while Compare reports the first differing field of all
 * six for diagnostics.
 */
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.Domain
{
	public class Chain
	{
		#region Constructors (1)

		public Chain()
		{
		}

		#endregion Constructors

		#region Methods (5)

		// Public Methods (5) 

		public static string Compare(Chain o1, Chain o2)
		{
			// Fields are checked in a fixed order and only the first mismatch is reported, so
			// records differing in both Operation and Length give "Operation: ...". An empty
			// result means all six fields match. Neither argument may be null.
			if (o1.SectionID != o2.SectionID)
			{
				return string.Format("SectionID: {0}, {1}", o1.SectionID, o2.SectionID);
			}
			if (o1.Operation != o2.Operation)
			{
				return string.Format("Operation: {0}, {1}", o1.Operation, o2.Operation);
			}
			if (o1.OFID != o2.OFID)
			{
				return string.Format("OriginalFragmentID: {0}, {1}", o1.OFID, o2.OFID);
			}
			if (o1.Length != o2.Length)
			{
				return string.Format("Length: {0}, {1}", o1.Length, o2.Length);
			}
			if (o1.RevisionID != o2.RevisionID)
			{
				return string.Format("RevisionID: {0}, {1}", o1.RevisionID, o2.RevisionID);
			}
			if (o1.SFID != o2.SFID)
			{
				return string.Format("StoredFragmentID: {0}, {1}", o1.SFID, o2.SFID);
			}
			return string.Empty;
		}

		public override bool Equals(object obj)
		{
			Chain o = obj as Chain;
			if (o == null)
			{
				return false;
			}
			// StoredFragmentID isn't a key because one OriginalFragmentID can point on 
			// different Stored fragments, depending on data changing
			if (SectionID != o.SectionID || RevisionID != o.RevisionID || OFID != o.OFID)
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Uses the same three fields as Equals, so equal records always hash alike. Different
			// keys may collide: (1, 0, 5) and (0, 1, 1) both give 6.
			return SectionID + RevisionID * 5 + OFID;
		}

		public virtual void CopyPropertiesFrom(Chain chain)
		{
			// All six properties are copied, including the non-key SFID, Operation and Length.
			this.SectionID = chain.SectionID;
			this.RevisionID = chain.RevisionID;
			this.Operation = chain.Operation;
			this.OFID = chain.OFID;
			this.SFID = chain.SFID;
			this.Length = chain.Length;
		}

		public override string ToString()
		{
			return string.Format("SectionID = {0}, RevisionID = {1}, Operation = {2}, OriginalFragmentID = {3}, StoredFragmentID = {4}, Length = {5}",
				SectionID, RevisionID, Operation, OFID, SFID, Length);
		}

		#endregion Methods

		#region Properties (6)

		public virtual int Length { get; set; }

		public virtual DeltaOperation Operation { get; set; }

		public virtual int OFID { get; set; }

		public virtual int RevisionID { get; set; }

		public virtual int SectionID { get; set; }

		public virtual int SFID { get; set; }

		#endregion Properties

		public static readonly int RecordSize = 21;

		public static readonly SectionStartMarker StartMarker = new SectionStartMarker(new byte[] { (byte)'C', (byte)'H' }, 1);
	}
}
