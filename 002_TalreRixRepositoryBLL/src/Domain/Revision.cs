/*
 * Holds one revision record: a numeric ID, a GUID, and the Offset and Length of its data in the
 * storage file. ToString prints Offset and Length in hex, while ToStringForTests prints them in
 * decimal and leaves out the GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace TalreRix.RepositoryBLL.Domain
{
    public class Revision 
    {
        public int ID;
        public Guid GUID;
        public long Offset;
        public long Length;

        #region ctors
        public Revision()
        { }

        public Revision(Guid guid)
            : this()
        {
            GUID = guid;
        }

        public Revision(Revision revision)
        {
            ID = 1;
            GUID = revision.GUID;
            Offset = revision.Offset;
            Length = revision.Length;
        }
        #endregion

        public bool IsCommited
        {
            get { return true; }
        }

        #region overriden methods
        /// <summary>
        /// Equality looks only at ID, and GetHashCode is derived from ID as well, so equal
        /// revisions hash alike in hashed collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            Revision test = obj as Revision;
            
            // A null argument and a non-Revision argument both give false, because the as-cast
            // returns null in either case.
            if (test == null)
                return false;
            else
                return this.ID == test.ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public override string ToString()
        {
            // Offset and Length print as uppercase hex, so an Offset of 8192 shows as 0x2000.
            return string.Format("ID = {0}, GUID={1}, Offset = 0x{2:X}, Length = 0x{3:X}", ID, GUID, Offset, Length);
        }
        #endregion

        #region static fields, methods
        public static readonly int RecordSize = 52;

        public string ToStringForTests()
        {
            string result = string.Format("ID = {0}, Offset = {1}, Length = {2}", ID, Offset, Length);
            return result;
        }
        #endregion
    }

}
