/*
 * Reads one revision list block. The block has a properties header record followed by an array of
 * revision records, laid out by the section format that SectionDataReader parses at StartPosition.
 * ReadHeaderAdv must run first: it fills Properties, whose revision count, IsFull flag and
 * next-table offset drive RevisionCount, IsFull and ReadNextRevListPos, and it places the stream
 * at the first revision. ReadRevision turns the record at the current stream position into a
 * Revision, which GetLastRevision and ReadAllRevisionsInCurrentList use to seek or walk. Before
 * the header is read, RevisionCount is 0 and IsFull is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class InternalRevListReader2 : SectionDataReader, IInternalRevListReader
    {
        /// <summary>
        /// IDs of the section, its subsections and the revision record's fields; they must match
        /// the IDs stored in the file's section header.
        /// </summary>
        private const byte RevisionListSectionID = 5;
        private const byte PropertiesHeaderID = 6;
        private const byte ListRevisionsID = 7;
        private const byte RevisionNumberID = 8;
        private const byte RevisionGuidID = 9;
        private const byte StartTimeID = 10;
        private const byte EndTimeID = 11;
        private const byte OffsetID = 12;
        private const byte LengthID = 13;

        public int RevisionCount
        {
            get
            {
                if (Properties != null)
                        return Properties.CurrentListRevCount;
                return 0;
            }
        }

        public bool IsFull
        {
            get
            {
                if (Properties!= null)
                    return Properties.IsFull;
                return false;
            }
        }

        public CommonProperties Properties { get; private set; }
        /// <summary>
        /// Seeks to the record at index revNumber: the section start, plus the subsection offset,
        /// plus revNumber whole records. For example, index 3 with a 40-byte record lies 120 bytes
        /// into the list.
        /// </summary>
        private void SetRevisionPos(int revNumber)
        {
            SetSectionAsCurrent(ListRevisionsID);
            _Reader.BaseStream.Position = StartPosition + CurrentSection.Header.StartPosition + revNumber * CurrentSection.RecordLength();
        }

        public Revision GetLastRevision()
        {
            // Null when the header was not read or the list is empty.
            if (Properties == null || Properties.CurrentListRevCount <= 0)
                return null;

            SetRevisionPos(Properties.CurrentListRevCount - 1);

            Revision rev = ReadRevision();
            // An uncommitted last revision falls back to the one before it; with only one revision
            // there is none to return.
            if (rev.IsCommited == false)
            {
                if (Properties.CurrentListRevCount <= 1)
                {
                    return null;
                }
                else
                {
                    SetRevisionPos(Properties.CurrentListRevCount - 2);
                    rev = ReadRevision();
                }
            }

            return rev;
        }

        /// <summary>
        /// Section format versions up to 2 are accepted; ReadRecord throws on newer ones.
        /// </summary>
        public InternalRevListReader2(BinaryReader binaryReader, IErrorManager errorManager):
            base(binaryReader, RevisionListSectionID, (byte)2, errorManager)
        {
            // Default bounds of one list block, 8192 bytes starting at 8192, kept until Initialize
            // sets others.
            StartPosition = 8192L;
            SectionLength = 8192L;
        }

        public void ReadHeaderAdv()
        {
            // Without a properties subsection, Properties stays null and the stream is not moved.
            if (!SetSectionAsCurrent(PropertiesHeaderID)) 
                return;

            var record = ReadRecord();

            Properties = new CommonProperties();
            Properties.Init(record);

            // Leaves the stream at the first revision record, so ReadRevision can follow directly.
            SetSectionAsCurrent(ListRevisionsID);
        }

        public Revision ReadRevision()
        {
            // At or past the end of the revision subsection, nothing is read and null is returned.
            if (_Reader.BaseStream.Position >= StartPosition + CurrentSection.Header.StartPosition + CurrentSection.Header.SectionLength)
                return null;

            var record = ReadRecord();
            if (record == null)
                return null;

            // Unboxing needs exact stored types: the number field must hold an Int32, and the
            // time, offset and length fields Int64.
            Guid id = (Guid)record[RevisionGuidID];

            Revision revision = new Revision(id);
            revision.ID = (int)record[RevisionNumberID];

            DateTime startTime = new DateTime((long)record[StartTimeID]);
            long et = (long)record[EndTimeID];
            DateTime endTime = et <= 0 ? DateTime.MinValue : new DateTime(et);

            revision.Offset = (long)record[OffsetID];
            revision.Length = (long)record[LengthID];

            return revision;
        }

        public long ReadNextRevListPos()
        {
            // Needs ReadHeaderAdv to have set Properties; the value is where the next list block
            // starts.
            return (long)Properties.NextTableOffset;
        }

        public List<Revision> ReadAllRevisionsInCurrentList()
        {
            var result = new List<Revision>();
            // SetSectionAsCurrent does not seek when the revision subsection is already current,
            // so the loop starts from the current stream position.
            SetSectionAsCurrent(ListRevisionsID);
            for (int i = 0; i < RevisionCount; i++)
            {
                // Null results from reading past the subsection end are added as they are.
                Revision rev = ReadRevision();
                result.Add(rev);
            }
            return result;
        }
    }
}
