/*
 * Header of one section. It holds a two-character marker, a format version, an element count and a
 * record count, all set at construction, plus a start position and length set afterwards. The
 * constructor throws ArgumentException for a null, empty or other-length marker. Compare matches
 * all six fields.
 */
using System;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class SectionHeader
    {
        /// <summary>
        /// Маркер секции (2-ух символьная строка)
        /// </summary>
        public readonly string SectionMark;

        /// <summary>
        /// Версия формата секции
        /// </summary>
        public readonly byte FormatVersion;

        /// <summary>
        /// Кол-во элементов в секции
        /// </summary>
        public readonly byte ElementsCount;

        /// <summary>
        /// Кол-во записей в секции
        /// </summary>
        public int RecordsCount;
        
        /// <summary>
        /// Offset added to the reader's StartPosition to reach this section's data.
        /// </summary>
        public long StartPosition;

        /// <summary>
        /// Byte length of the section's data counted from StartPosition; readers stop at
        /// StartPosition plus this value.
        /// </summary>
        public long SectionLength;

        public SectionHeader(string sectionMarker, byte formatVersion, byte elementsCount, int recordsCount)
        {
            if (string.IsNullOrEmpty(sectionMarker) || sectionMarker.Length != 2)
                throw new ArgumentException(string.Format("Не верное значение метки секции: {0}", sectionMarker));

            SectionMark = sectionMarker;
            FormatVersion = formatVersion;
            ElementsCount = elementsCount;
            RecordsCount = recordsCount;
        }

        public bool Compare(SectionHeader header)
        {
            if (header.SectionMark != SectionMark ||
                header.FormatVersion != FormatVersion ||
                header.ElementsCount != ElementsCount ||
                header.RecordsCount != RecordsCount ||
                header.StartPosition != StartPosition ||
                header.SectionLength != SectionLength)
                return false;

            return true;
        }
    }
}
