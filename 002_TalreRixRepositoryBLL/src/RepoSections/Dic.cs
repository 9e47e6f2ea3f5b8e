/*
 * Dictionary from field ID to boxed value for one section record, which answers a missing key with
 * a default built from metadata. GetValue takes the default from the metadata entry it is given,
 * while the indexer uses the key as a position in the metadata list. Booleans default to false,
 * numbers to a zero boxed as their declared type, a one-byte Byte to 0 and Guid to a 16-byte zero
 * array. Strings, subsections, wider Byte fields and unknown types default to null. The setter
 * writes straight into the base dictionary.
 */
using System;
using System.Collections.Generic;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class Dic<TKey, TValue>: Dictionary<byte, object>
    {
        /// <summary>
        /// Metadata of the section this record belongs to; it is used only to build defaults.
        /// </summary>
        private List<SectionMetadataValue> ListMetadata;
        public Dic(List<SectionMetadataValue> listMetadata)
        {
            ListMetadata = listMetadata;
        }

        public object GetValue(SectionMetadataValue value)
        {
            // A stored value wins even when it is null, as ReadNext returns for a field past the
            // subsection end.
            if (ContainsKey(value.ID))
                return base[value.ID];

            switch ((SectionDataType)value.Type)
            {
                case SectionDataType.Boolean: return false;
                case SectionDataType.Byte:
                    // A Byte field wider than one byte is read as an array, so there is no scalar
                    // default and null is returned.
                    if(value.Size == 1)
                        return (byte)0;
                    return null;
                case SectionDataType.Int16: return (Int16)0;
                case SectionDataType.Int32: return 0;
                case SectionDataType.UInt32: return 0U;
                case SectionDataType.Int64: return (Int64)0;
                // The Guid default is a 16-byte zero array rather than a Guid value.
                case SectionDataType.Guid: return new byte[16];
                case SectionDataType.SubSection:
                case SectionDataType.String: return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The new modifier hides Dictionary's indexer, so only callers holding a Dic reference get
        /// these defaults; through a Dictionary reference a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public new object this[byte key]
        {
            get
            {
                if (ContainsKey(key))
                    return base[key];

                // The key is used as a position in ListMetadata, not matched against IDs; a key
                // past the end of the list throws ArgumentOutOfRangeException.
                switch ((SectionDataType)ListMetadata[key].Type)
                {
                    case SectionDataType.Boolean: return false;
                    case SectionDataType.Byte:
                        if (ListMetadata[key].Size == 1)
                            return (byte)0;
                        return null;
                    case SectionDataType.Int16: return (Int16)0;
                    case SectionDataType.Int32: return 0;
                    case SectionDataType.UInt32: return 0U;
                    // As in GetValue, each numeric default is boxed as its declared type, so
                    // unboxing it to that type succeeds.
                    case SectionDataType.Int64: return (Int64)0;
                    case SectionDataType.Guid: return new byte[16];
                    case SectionDataType.SubSection:
                    case SectionDataType.String: return null;
                    default:
                        return null;
                }
            }
            set
            {
                // Adds or replaces, so a later set for the same key overwrites the earlier value.
                base[key] = value; 
            }
        }
    }
}
