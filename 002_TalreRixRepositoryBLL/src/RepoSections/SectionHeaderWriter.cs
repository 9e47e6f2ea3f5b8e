using System.IO;
using System.Text;

namespace TalreRix.RepositoryBLL.RepoSections
{
    /// <summary>
    /// Записыватель заголовка секции.
    /// </summary>
    public class SectionHeaderWriter
    {    
        /// <summary>
        /// Ссылка на поток записи.
        /// </summary>
        private BinaryWriter _Writer;

        public SectionHeaderWriter(BinaryWriter writer)
        {   
            _Writer = writer;
        }

        /// <summary>
        /// Записывает заголовок
        /// </summary>
        /// <param name="sectionHeader">Заголовок секции.</param>
        public void Write(SectionHeader sectionHeader)
        {            
            byte[] marker = Encoding.ASCII.GetBytes(sectionHeader.SectionMark);
            _Writer.Write(marker, 0, marker.Length);
            _Writer.Write(sectionHeader.FormatVersion);
            _Writer.Write(sectionHeader.ElementsCount);
            _Writer.Write(sectionHeader.RecordsCount);      
            _Writer.Write(sectionHeader.StartPosition);
            _Writer.Write(sectionHeader.SectionLength);            
        }

        /// <summary>
        /// Записывает атрибуты колонки таблицы.
        /// </summary>
        /// <param name="value">Атрибуты колонки таблицы.</param>
        public void Write(SectionMetadataValue value)
        {            
            _Writer.Write(value.ID);
            _Writer.Write(value.Type);
            _Writer.Write(value.Size);
        }
    }
}
