namespace TalreRix.RepositoryBLL.RepoSections
{
    /// <summary>
    /// Метаданные о колонке таблицы.
    /// </summary>
    public class SectionMetadataValue
    {
        /// <summary>
        /// Идентификатор таблицы.
        /// </summary>
        public readonly byte ID;

        /// <summary>
        /// Тип значения колонки.
        /// </summary>
        public readonly byte Type;

        /// <summary>
        /// Размер значения колонки.
        /// </summary>
        public readonly byte Size;

        /// <summary>
        /// Size defaults to zero when the column value has no size.
        /// </summary>
        public SectionMetadataValue(byte id, byte type) : this(id, type, 0)
        {            
        }

        public SectionMetadataValue(byte id, byte type, byte size)
        {            
            ID = id;
            Type = type;
            Size = size;
        }

        /// <summary>
        /// Two values are equal only when ID, Type and Size all match.
        /// </summary>
        internal bool Compare(SectionMetadataValue metadata)
        {
            if (ID != metadata.ID || Size != metadata.Size || Type != metadata.Type)
            {
                return false;
            }

            return true;
        }
    }
}
