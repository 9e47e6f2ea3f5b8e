/*
 * Reads a revision header from the sectioned record format: ReadMetadata reads one record and
 * decodes it according to the current section's format version. Each version reader first calls
 * the reader for the previous version and then adds the fields its own version introduced. As a
 * result, version 6 fills every field from versions 1 through 6 into the same RevHeader. Version 0
 * is rejected as a bad format, and any version above 6 is rejected as newer than supported. The
 * RevHeader is created once, so repeated calls update and return the same object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class RevHeaderReader2 : SectionDataReader, IRevHeaderReader
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and returned by every ReadMetadata call.
        /// </summary>
        private readonly RevHeader _Header;

        #endregion

        #region Constructors and Destructors

        public RevHeaderReader2(BinaryReader reader, IErrorManager errorManager)
            : base(reader, 1, 6, errorManager)
        {
            _Header = new RevHeader();
        }

        #endregion

        #region Public Methods and Operators

        public RevHeader ReadMetadata()
        {
            // The record is read before the version is checked, so the stream advances even when
            // the version is rejected.
            var record = ReadRecord();

            // The version comes from whichever section is current when this runs.
            int formatVersion = CurrentSection.Header.FormatVersion;

            switch (formatVersion)
            {
                case 0:
                    throw new BadFormatException(formatVersion.ToString());

                // Version 1 data goes through the version 2 reader, which also reads the version 2
                // fields.
                case 1:
                case 2:
                    ReadRecord_Version2(record);
                    break;

                case 3:
                    ReadRecord_Version3(record);
                    break;

                case 4:
                    ReadRecord_Version4(record);
                    break;

                case 5:
                    ReadRecord_Version5(record);
                    break;

                case 6:
                    ReadRecord_Version6(record);
                    break;

                default:
                    throw new NewerFormatException(formatVersion.ToString());
            }

            return _Header;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Base fields are read by direct indexing, whereas later versions go through GetValue.
        /// Compression is fixed to Gzip here, and from version 3 on it is replaced with the value
        /// from the record.
        /// </summary>
        private void ReadRecord_Version1(Dic<byte, object> record)
        {
            _Header.CompressionType = StreamCompressionType.Gzip;

            _Header.BackupSize = (long)record[(byte)RevHeaderID.BackupSize];
            _Header.FragmentTableBounds = ReadBounds(record,
                (byte)RevHeaderID.FragmentTableStart,
                (byte)RevHeaderID.FragmentTableLength);

            _Header.ChainTableBounds = ReadBounds(record,
                (byte)RevHeaderID.ChainTableStart,
                (byte)RevHeaderID.ChainTableLength);

            _Header.HashListBounds = ReadBounds(record,
                (byte)RevHeaderID.HashLisStart,
                (byte)RevHeaderID.HashLisLength);

            _Header.FragmentMapBounds = ReadBounds(record,
                (byte)RevHeaderID.FragmentMapStart,
                (byte)RevHeaderID.FragmentMapLength);

            _Header.RevisionIsCommited = (bool)record[(byte)RevHeaderID.RevisionIsCommited];
            _Header.OriginalBackupCheckSum = (byte[])record[(byte)RevHeaderID.OriginalBackupCheckSum];

            // The stored value is unboxed as byte and then cast to the enum, so the record must
            // hold a byte at this key.
            _Header.CheckSumAlgorithm = (CheckSumAlgorithmType)(byte)record[(byte)RevHeaderID.CheckSumAlgorithm];
        }

        /// <summary>
        /// From version 2 on, keys are looked up through RevHeaderID.GetSectionMetadataValue and
        /// read with record.GetValue instead of by casting the ID.
        /// </summary>
        private void ReadRecord_Version2(Dic<byte, object> record)
        {
            ReadRecord_Version1(record);

            _Header.RevBackupType = (RevBackupType)(byte)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.RevBackupType));

            _Header.RevStorageType = (RevStorageType)(byte)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.RevStorageType));

            _Header.VirtualDeviceName = (string)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.VirtualDeviceName));

            // The offset is stored as a tick count; 108000000000 ticks is a three-hour offset.
            _Header.TimeZoneOffset = new TimeSpan((long)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.TimeZoneOffset)));

            _Header.AgentVersion = (string)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.AgentVersion));

            // Start and end times are raw tick counts, paired with the time zone offset in
            // DateTimeController.
            var dtStart = new DateTime((long)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.StartBackupTime)));
            var dtEnd = new DateTime((long)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.EndBackupTime)));

            _Header.StartBackupTime = new DateTimeController(dtStart, _Header.TimeZoneOffset.Ticks);
            _Header.EndBackupTime = new DateTimeController(dtEnd, _Header.TimeZoneOffset.Ticks);

            _Header.ComputerName = (string)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.ComputerName));

            _Header.DBMSEdition = (string)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.DBMSEdition));

            _Header.DBMSVersion = (string)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.DBMSVersion));

            _Header.NetVersion = (string)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.NetVersion));

            _Header.OSVersion = (string)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.OSVersion));
        }

        private void ReadRecord_Version3(Dic<byte, object> record)
        {
            ReadRecord_Version2(record);

            // Overrides the Gzip default set by the version 1 reader.
            _Header.CompressionType = (StreamCompressionType)(byte)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.CompressionType));
        }

        private void ReadRecord_Version4(Dic<byte, object> record)
        {
            ReadRecord_Version3(record);

            _Header.RevisionId = (Guid)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.RevisionId));

            _Header.PrevRevisionId = (Guid)record.GetValue(
                RevHeaderID.GetSectionMetadataValue(RevHeaderID.PrevRevisionId));
        }

        private void ReadRecord_Version5(Dic<byte, object> record)
        {
            ReadRecord_Version4(record);
            // The version 5 field is a string handed to RevHeader.LoadDataSet.
            var cds = (string)record.GetValue(RevHeaderID.GetSectionMetadataValue(RevHeaderID.DbFileSet));
            _Header.LoadDataSet(cds);
        }

        private void ReadRecord_Version6(Dic<byte, object> record)
        {
            ReadRecord_Version5(record);
            // Version 6 adds the previous revision's creation time and backup type, each unboxed
            // straight from the record.
            _Header.PrevRevisionBackupCreationStartedUtc = (DateTime)record.GetValue(RevHeaderID.GetSectionMetadataValue(RevHeaderID.PrevRevisionDateCreatedUtc));
            _Header.PrevRevisionBackupType = (RevBackupType)record.GetValue(RevHeaderID.GetSectionMetadataValue(RevHeaderID.PrevRevisionBackupType));
        }

        /// <summary>
        /// Start must be boxed as long and length as int; values 4096L and 512 give bounds (4096,
        /// 512).
        /// </summary>
        private SectionBounds ReadBounds(Dictionary<byte, object> record, byte indexStart, byte indexLen)
        {
            return new SectionBounds((long)record[indexStart], (int)record[indexLen]);
        }

        #endregion
    }
}
