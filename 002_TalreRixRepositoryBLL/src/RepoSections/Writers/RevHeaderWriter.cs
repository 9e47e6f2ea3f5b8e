/*
 * Writes a revision header as an "RH" section whose field layout depends on the format version
 * chosen at construction. CreateSectionMetadata declares fields by ID and adds more at each
 * version step, so version 1 has IDs 2–13 and version 6 has IDs 2–31. WriteHeader runs StartWrite
 * and InitSection, then the WriteRecord_VersionN method for that version, then EndWrite. Each of
 * those methods passes the previous version's values unchanged and appends the fields its version
 * adds, in ID order.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
	/// <summary>
	/// Записывает данные заголовка
	/// </summary>
	public class RevHeaderWriter : SectionWriter, IRevHeaderWriter
	{
		/// <summary>
		/// Format version that selects both the fields CreateSectionMetadata declares and the
		/// WriteRecord_VersionN that WriteHeader calls; only 1 to 6 are handled.
		/// </summary>
		private byte _CurrentVersion;
		/// <summary>
		/// Element count handed to AddHeader by CreateSectionMetadata.
		/// </summary>
		private byte _ElementsCount;

		public RevHeaderWriter(BinaryWriter writer, AutoGrowthSettings growthSettings, byte currentVersion, byte elementsCount)
			: base(writer, false, growthSettings)
		{
			_CurrentVersion = currentVersion;
			_ElementsCount = elementsCount;
		}

		public RevHeaderWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
			: base(writer, false, growthSettings)
		{
			// Defaults to the newest layout: version 6 with 30 elements, which matches the 30
			// field IDs 2 through 31 that version 6 declares.
			_CurrentVersion = 6;
			_ElementsCount = 30;
		}

 		/// <summary>
		/// Creates header metadata
		/// </summary>
		protected override SectionFormat CreateSectionMetadata()
		{
			// Fields 2–13 are declared for every version; each if block below adds fields on top
			// of them, so a higher version keeps all of a lower version's IDs.
			var section = new SectionFormat(RevHeaderID.SectionRH);

			// add header of section
			section.AddHeader("RH", _CurrentVersion, _ElementsCount, 1);

			// metadata of structure
			section.AddMetadata(2, SectionDataType.INT64); // BackupSize
			section.AddMetadata(3, SectionDataType.INT64); // FragmentDataOffset
			// Each table region is an INT64 offset followed by an Int32 length; the record writers
			// cast each bounds Length to int to fill these length fields.
			section.AddMetadata(4, SectionDataType.Int32); // FragmentTableLength
			section.AddMetadata(5, SectionDataType.INT64); // ChainTableOffset
			section.AddMetadata(6, SectionDataType.Int32); // ChainTableLength
			section.AddMetadata(7, SectionDataType.INT64); // HashListOffset
			section.AddMetadata(8, SectionDataType.Int32); // HashTableLength
			section.AddMetadata(9, SectionDataType.INT64); // FRagmentMapOffset
			section.AddMetadata(10, SectionDataType.Int32); // FragmentMapLength
			section.AddMetadata(11, SectionDataType.Boolean); // RevisionIsCommited
			// Service data is one byte, and every WriteRecord_VersionN writes the constant 1 here.
			section.AddMetadata(12, SectionDataType.Byte, 1); // Service data
			// The checksum field has a fixed length of CHECK_SUM_SIZE bytes, so the writers pass a
			// new array of that size when the header has no checksum.
			section.AddMetadata(13, SectionDataType.Byte, (byte)CheckSumCalculator.CHECK_SUM_SIZE); // OriginalCheckSum

			// Version 2 adds twelve fields, IDs 14–25: two type bytes, a device name, three INT64
			// tick values and six strings, in the order WriteRecord_Version2 passes them.
			if (_CurrentVersion >= 2)
			{
				section.AddMetadata(14, SectionDataType.Byte);
				section.AddMetadata(15, SectionDataType.Byte);
				section.AddMetadata(16, SectionDataType.StringUnicode);
				section.AddMetadata(17, SectionDataType.INT64);
				section.AddMetadata(18, SectionDataType.INT64);
				section.AddMetadata(19, SectionDataType.INT64);
				section.AddMetadata(20, SectionDataType.StringUnicode);
				section.AddMetadata(21, SectionDataType.StringUnicode);
				section.AddMetadata(22, SectionDataType.StringUnicode);
				section.AddMetadata(23, SectionDataType.StringUnicode);
				section.AddMetadata(24, SectionDataType.StringUnicode);
				section.AddMetadata(25, SectionDataType.StringUnicode);
			}

			// Version 3 adds ID 26, the compression type byte.
			if (_CurrentVersion >= 3)
				section.AddMetadata(26, SectionDataType.Byte);

			// Version 4 adds IDs 27 and 28, the revision and previous revision identifiers as
			// Guids.
			if (_CurrentVersion >= 4)
			{
				section.AddMetadata(27, SectionDataType.Guid);
				section.AddMetadata(28, SectionDataType.Guid);
			}

			// Version 5 adds ID 29, the database file list as an XML string.
			if (_CurrentVersion >= 5)
				section.AddMetadata(29, SectionDataType.StringUnicode);

			// Version 6 adds ID 30, the previous revision's backup start time as Unix64time, and
			// ID 31, its backup type as a byte.
			if (_CurrentVersion >= 6)
			{
				section.AddMetadata(30, SectionDataType.Unix64time);
				section.AddMetadata(31, SectionDataType.Byte);
			}

			return section;
		}

		/// <summary>
		/// Writes one header record. StartWrite and InitSection run before the record, and EndWrite
		/// runs only after the version's record has been written.
		/// </summary>
		public void WriteHeader(RevHeader header)
		{
			StartWrite();

			InitSection(RevHeaderID.SectionRH);
			switch (_CurrentVersion)
			{
				case 1:
					WriteRecord_Version1(header);
					break;
				case 2:
					WriteRecord_Version2(header);
					break;
				case 3:
					WriteRecord_Version3(header);
					break;
				case 4:
					WriteRecord_Version4(header);
					break;
				case 5:
					WriteRecord_Version5(header);
					break;
				case 6:
					WriteRecord_Version6(header);
					break;
				default:
					// Any version outside 1 to 6 throws here. StartWrite and InitSection have
					// already run, and EndWrite is not reached.
					throw new ArgumentException(String.Format("Unknown section version: {0}", _CurrentVersion));
			}

			EndWrite();
		}

		private void WriteRecord_Version1(RevHeader header)
		{
			// Passes twelve values for IDs 2–13: the size, four offset and int length pairs, the
			// commit flag, service byte 1, and the checksum.
			WriteRecord(
				header.BackupSize,
				header.FragmentTableBounds.Start, (int)header.FragmentTableBounds.Length,
				header.ChainTableBounds.Start, (int)header.ChainTableBounds.Length,
				header.HashListBounds.Start, (int)header.HashListBounds.Length,
				header.FragmentMapBounds.Start, (int)header.FragmentMapBounds.Length,
				header.RevisionIsCommited,
				(byte)1,
				header.OriginalBackupCheckSum ?? new byte[CheckSumCalculator.CHECK_SUM_SIZE]);
		}

		private void WriteRecord_Version2(RevHeader header)
		{
			// Repeats the version 1 values, then adds IDs 14–25. The start and end times are
			// written as UTC ticks, or 0 when they are null. The time zone offset is written as
			// its own ticks.
			WriteRecord(
				header.BackupSize,
				header.FragmentTableBounds.Start, (int)header.FragmentTableBounds.Length,
				header.ChainTableBounds.Start, (int)header.ChainTableBounds.Length,
				header.HashListBounds.Start, (int)header.HashListBounds.Length,
				header.FragmentMapBounds.Start, (int)header.FragmentMapBounds.Length,
				header.RevisionIsCommited,
				(byte)1,
				header.OriginalBackupCheckSum ?? new byte[CheckSumCalculator.CHECK_SUM_SIZE],
				(byte)header.RevBackupType,
				(byte)header.RevStorageType,
				header.VirtualDeviceName,
				header.StartBackupTime == null ? 0 : header.StartBackupTime.Utc.Ticks,
				header.EndBackupTime == null ? 0 : header.EndBackupTime.Utc.Ticks,
				header.TimeZoneOffset.Ticks,
				header.AgentVersion,
				header.ComputerName,
				header.DBMSEdition,
				header.DBMSVersion,
				header.NetVersion,
				header.OSVersion);
		}

		private void WriteRecord_Version3(RevHeader header)
		{
			// Same as version 2, plus the compression type cast to a byte for ID 26.
			WriteRecord(
				header.BackupSize,
				header.FragmentTableBounds.Start, (int)header.FragmentTableBounds.Length,
				header.ChainTableBounds.Start, (int)header.ChainTableBounds.Length,
				header.HashListBounds.Start, (int)header.HashListBounds.Length,
				header.FragmentMapBounds.Start, (int)header.FragmentMapBounds.Length,
				header.RevisionIsCommited,
				(byte)1,
				header.OriginalBackupCheckSum ?? new byte[CheckSumCalculator.CHECK_SUM_SIZE],
				(byte)header.RevBackupType,
				(byte)header.RevStorageType,
				header.VirtualDeviceName,
				header.StartBackupTime == null ? 0 : header.StartBackupTime.Utc.Ticks,
				header.EndBackupTime == null ? 0 : header.EndBackupTime.Utc.Ticks,
				header.TimeZoneOffset.Ticks,
				header.AgentVersion,
				header.ComputerName,
				header.DBMSEdition,
				header.DBMSVersion,
				header.NetVersion,
				header.OSVersion,
				(byte)header.CompressionType);
		}

		private void WriteRecord_Version4(RevHeader header)
		{
			// Same as version 3, plus RevisionId and PrevRevisionId for the Guid fields 27 and 28.
			WriteRecord(
				header.BackupSize,
				header.FragmentTableBounds.Start, (int)header.FragmentTableBounds.Length,
				header.ChainTableBounds.Start, (int)header.ChainTableBounds.Length,
				header.HashListBounds.Start, (int)header.HashListBounds.Length,
				header.FragmentMapBounds.Start, (int)header.FragmentMapBounds.Length,
				header.RevisionIsCommited,
				(byte)1,
				header.OriginalBackupCheckSum ?? new byte[CheckSumCalculator.CHECK_SUM_SIZE],
				(byte)header.RevBackupType,
				(byte)header.RevStorageType,
				header.VirtualDeviceName,
				header.StartBackupTime == null ? 0 : header.StartBackupTime.Utc.Ticks,
				header.EndBackupTime == null ? 0 : header.EndBackupTime.Utc.Ticks,
				header.TimeZoneOffset.Ticks,
				header.AgentVersion,
				header.ComputerName,
				header.DBMSEdition,
				header.DBMSVersion,
				header.NetVersion,
				header.OSVersion,
				(byte)header.CompressionType,
				header.RevisionId,
				header.PrevRevisionId);
		}

		private void WriteRecord_Version5(RevHeader header)
		{
			// Same as version 4, plus the database file list from DatabaseFilesToXmlString for ID
			// 29.
			WriteRecord(
				header.BackupSize,
				header.FragmentTableBounds.Start, (int)header.FragmentTableBounds.Length,
				header.ChainTableBounds.Start, (int)header.ChainTableBounds.Length,
				header.HashListBounds.Start, (int)header.HashListBounds.Length,
				header.FragmentMapBounds.Start, (int)header.FragmentMapBounds.Length,
				header.RevisionIsCommited,
				(byte)1,
				header.OriginalBackupCheckSum ?? new byte[CheckSumCalculator.CHECK_SUM_SIZE],
				(byte)header.RevBackupType,
				(byte)header.RevStorageType,
				header.VirtualDeviceName,
				header.StartBackupTime == null ? 0 : header.StartBackupTime.Utc.Ticks,
				header.EndBackupTime == null ? 0 : header.EndBackupTime.Utc.Ticks,
				header.TimeZoneOffset.Ticks,
				header.AgentVersion,
				header.ComputerName,
				header.DBMSEdition,
				header.DBMSVersion,
				header.NetVersion,
				header.OSVersion,
				(byte)header.CompressionType,
				header.RevisionId,
				header.PrevRevisionId,
				header.DatabaseFilesToXmlString());
		}

		private void WriteRecord_Version6(RevHeader header)
		{
			// Same as version 5, plus the previous revision's start time for ID 30. The previous
			// backup type for ID 31 goes through Convert.ToByte, unlike the other type fields,
			// which use a (byte) cast.
			WriteRecord(
				header.BackupSize,
				header.FragmentTableBounds.Start, (int)header.FragmentTableBounds.Length,
				header.ChainTableBounds.Start, (int)header.ChainTableBounds.Length,
				header.HashListBounds.Start, (int)header.HashListBounds.Length,
				header.FragmentMapBounds.Start, (int)header.FragmentMapBounds.Length,
				header.RevisionIsCommited,
				(byte)1,
				header.OriginalBackupCheckSum ?? new byte[CheckSumCalculator.CHECK_SUM_SIZE],
				(byte)header.RevBackupType,
				(byte)header.RevStorageType,
				header.VirtualDeviceName,
				header.StartBackupTime == null ? 0 : header.StartBackupTime.Utc.Ticks,
				header.EndBackupTime == null ? 0 : header.EndBackupTime.Utc.Ticks,
				header.TimeZoneOffset.Ticks,
				header.AgentVersion,
				header.ComputerName,
				header.DBMSEdition,
				header.DBMSVersion,
				header.NetVersion,
				header.OSVersion,
				(byte)header.CompressionType,
				header.RevisionId,
				header.PrevRevisionId,
				header.DatabaseFilesToXmlString(),
				header.PrevRevisionBackupCreationStartedUtc,
				Convert.ToByte(header.PrevRevisionBackupType));
		}
	}
}
