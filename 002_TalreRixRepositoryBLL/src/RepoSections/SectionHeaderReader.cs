/*
 * Reads the binary section header written by SectionHeaderWriter, then the per-column metadata
 * entries that follow it. ReadHeader must run first, because ReadAllMetadata takes its loop count
 * from the header stored here.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TalreRix.RepositoryBLL.RepoSections
{
    /// <summary>
    /// Класс, который читает заголовки секций из потока.
    /// </summary>
    public class SectionHeaderReader
    {
        /// <summary>
        /// Ссылка на поток чтения.
        /// </summary>
        private BinaryReader _Reader;

        private SectionHeader _Header;

        public SectionHeaderReader(BinaryReader reader)
        {   
            _Reader = reader;            
        }
        
        /// <summary>
        /// Читает заголовок
        /// </summary>
        public SectionHeader ReadHeader()
        {        
            // Fixed 24-byte layout, in the order SectionHeaderWriter writes it: 2 ASCII marker
            // bytes, a version byte, a metadata count byte, an Int32 record count, an Int64 start
            // position and an Int64 length.
            string markerString = Encoding.ASCII.GetString(_Reader.ReadBytes(2));
            byte formatVersion = _Reader.ReadByte();
            byte elementsCount = _Reader.ReadByte();
            int cnt = _Reader.ReadInt32();
            long startPosition = _Reader.ReadInt64();
            long length = _Reader.ReadInt64();
            
            _Header = new SectionHeader(markerString, formatVersion, elementsCount, cnt);
            _Header.StartPosition = startPosition;
            _Header.SectionLength = length;

            return _Header;
        }

        public List<SectionMetadataValue> ReadAllMetadata()
        {
            List<SectionMetadataValue> tableHeader = new List<SectionMetadataValue>();
            // ElementsCount is a byte, so at most 255 entries are read; a count of zero yields an
            // empty list.
            for (int i = 0; i < _Header.ElementsCount; i++)
            {
                tableHeader.Add(ReadMetadata());
            }

            return tableHeader;
        }

        /// <summary>
        /// Читает атрибуты колонки таблицы.
        /// </summary>
        public SectionMetadataValue ReadMetadata()
        {
            // Each entry is three bytes: id, type and size.
            byte id = _Reader.ReadByte();
            byte type = _Reader.ReadByte();
            byte size = _Reader.ReadByte();
            return new SectionMetadataValue(id, type, size);
        }
    }
}
