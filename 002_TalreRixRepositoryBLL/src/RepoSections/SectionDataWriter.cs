/*
 * Writes one field value to a BinaryWriter in the layout SectionDataReader reads, choosing the
 * encoding from the field's metadata type. Values are unboxed by exact type, so each boxed value
 * must match the type named in the metadata.
 */
using System;
using System.IO;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class SectionDataWriter
    {
        BinaryWriter _Writer;
        public SectionDataWriter(BinaryWriter writer) 
        {
            _Writer = writer;
        }

        public void Write(SectionMetadataValue metadata, object value)
        {
            switch ((SectionDataType)metadata.Type)
            {
                case SectionDataType.Boolean: 
                    _Writer.Write((bool)value);
                    break;
                case SectionDataType.Int16: 
                    _Writer.Write((Int16)value);
                    break;
                case SectionDataType.Int64: 
                    _Writer.Write((Int64)value);
                    break;
                case SectionDataType.Int32: 
                    _Writer.Write((Int32)value);
                    break;
                case SectionDataType.Guid:
                    // The 16 bytes of Guid.ToByteArray, which new Guid(byte[]) on the read side
                    // turns back into the same Guid.
                    byte[] gb = ((Guid)value).ToByteArray();
                    _Writer.Write(gb, 0, gb.Length);
                    break;
                case SectionDataType.Byte:
                    // Arrays write metadata.Size bytes from their start, and an empty array writes
                    // nothing. An array shorter than Size makes BinaryWriter throw.
                    if (value is byte[])
                    {
                        byte[] bb = (byte[])value;
                        if (bb.Length > 0)
                        {
                            _Writer.Write(bb, 0, (int)metadata.Size);
                        }
                    }
                    else
                    {
                        // A non-array value must be a boxed byte; a null value here throws
                        // NullReferenceException on unboxing.
                        _Writer.Write((byte)value);
                    }
                    break;
                case SectionDataType.UInt32: 
                    _Writer.Write((UInt32)value);
                    break;
                case SectionDataType.String:
                    // Null is written as an empty string, so it reads back as an empty string and
                    // not as null.
                    if (value == null)
                    {
                        _Writer.Write(string.Empty);
                    }
                    else
                    { 
                        _Writer.Write((string)value);
                    }
                    break;
                case SectionDataType.DateTime:
                    long val = 0;
                    // Anything that is not a DateTime, null included, is written as 0 ticks.
                    if (value is DateTime)
                    {
                        val = ((DateTime)value).Ticks;
                    }
                    _Writer.Write(val);
                    break;
                // SubSection and unknown types throw.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
