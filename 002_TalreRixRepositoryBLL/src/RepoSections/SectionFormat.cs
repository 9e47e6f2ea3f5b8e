/*
 * Tree describing a section's layout: a header, an ordered list of field metadata, and nested
 * subsections, each node tagged with a section ID. Writers build it with AddHeader, AddMetadata
 * and AddSubSection, and SectionDataReader fills it from the stream. FindSubSection locates a node
 * by ID, and RecordLength gives the fixed byte length of one record. Compare checks two trees for
 * pairwise equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class SectionFormat
    {
        public readonly byte SectionID;
        public SectionHeader Header;
        public List<SectionMetadataValue> ListMetadata;
        public List<SectionFormat> SubSections;

        public SectionFormat(byte sectionID)
        {
            ListMetadata = new List<SectionMetadataValue>();
            SubSections = new List<SectionFormat>();
            SectionID = sectionID;
        }

        /// <summary>
        /// Replaces any earlier header; SectionHeader throws unless the marker has exactly two
        /// characters.
        /// </summary>
        public void AddHeader(string sectionMarker, byte formatVersion, byte elementsCount, int recordsCount = 0)
        {
            Header = new SectionHeader(sectionMarker, formatVersion, elementsCount, recordsCount);
        }

        /// <summary>
        /// The size comes from Convert; for example, Int64 gives 8, and strings and subsections
        /// give 0.
        /// </summary>
        public void AddMetadata(byte id, SectionDataType type)
        {
            AddMetadata(id, type, Convert(type));
        }

        public void AddMetadata(byte id, SectionDataType type, byte size)
        {
            ListMetadata.Add(new SectionMetadataValue(id, (byte)type, size));
        }

        public void AddSubSection(SectionFormat subsection)
        {
            SubSections.Add(subsection);
        }

        /// <summary>
        /// Fixed byte size of one value of the type; 0 for strings and subsections, whose size is
        /// not fixed; 8 for DateTime, whose ticks are stored.
        /// </summary>
        public static byte Convert(SectionDataType type)
        {
            switch (type)
            {
                case SectionDataType.Boolean: return 1;
                case SectionDataType.Byte: return 1;
                case SectionDataType.Int16: return 2;
                case SectionDataType.Int32: return 4;
                case SectionDataType.Int64: return 8;
                case SectionDataType.UInt32: return 4;
                case SectionDataType.Guid: return 16;
                case SectionDataType.DateTime: return 8;
                case SectionDataType.SubSection:
                case SectionDataType.String: return 0;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Trees are equal only when headers, metadata entries and subsections match pairwise in
        /// the same order, so a reordering makes them unequal.
        /// </summary>
        public static bool Compare(SectionFormat format1, SectionFormat format2)
        {
            if (!format1.Header.Compare(format2.Header))
                return false;

            if (format1.ListMetadata.Count != format2.ListMetadata.Count)
                return false;

            for (int i = 0; i < format1.ListMetadata.Count; i++)
            {
                if (!format1.ListMetadata[i].Compare(format2.ListMetadata[i]))
                    return false;
            }

            if (format1.SubSections.Count != format2.SubSections.Count)
                return false;

            for (int i = 0; i < format1.SubSections.Count; i++)
            {
                if (!Compare(format1.SubSections[i], format2.SubSections[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Depth-first search in list order that returns the first node with the ID, root included;
        /// null for a null tree or when nothing matches.
        /// </summary>
        public static SectionFormat FindSubSection(SectionFormat format, byte sectionID)
        {
            if (format == null) return null;
            if (format.SectionID == sectionID) 
                return format;

            foreach (var sub in format.SubSections)
            {
                if (sub.SectionID == sectionID)
                    return sub;

                SectionFormat subSub = FindSubSection(sub, sectionID);
                if (subSub != null)
                    return subSub;
            }

            return null;
        }

        /// <summary>
        /// For example, fields of sizes 4, 8 and 16 give 28, and variable-size strings add 0.
        /// </summary>
        public int RecordLength()
        {
            int result = 0;
            foreach (var elem in ListMetadata)
            {
                result += elem.Size;
            }
            return result;
        }
    }
}
