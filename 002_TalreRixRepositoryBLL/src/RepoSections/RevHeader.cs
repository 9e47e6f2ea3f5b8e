/*
 * Holds the metadata of one backup revision: section bounds, size, checksum, timing and
 * environment strings, and the list of database files. Compare reports the first mismatch among
 * the bounds and the size. CopyPersistentPropertiesFrom builds a new header from a subset of the
 * fields. The XML helpers turn DatabaseFiles into an XML string and back.
 */
namespace TalreRix.RepositoryBLL.RepoSections
{
    using TalreRix.RepositoryBLL.Utils;
    using TalreRix.StorageSharedTypes;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    public class RevHeader
    {
        public static readonly SectionStartMarker StartMarker = new SectionStartMarker(new byte[] { (byte)'R', (byte)'H' }, 1);

        public long BackupSize;
        public SectionBounds FragmentTableBounds;
        public SectionBounds ChainTableBounds;
        public SectionBounds HashListBounds;
        public SectionBounds FragmentMapBounds;
        public bool RevisionIsCommited;
        public byte[] OriginalBackupCheckSum;
        public CheckSumAlgorithmType CheckSumAlgorithm;
        public RevBackupType RevBackupType;
        public RevStorageType RevStorageType;
        public string VirtualDeviceName;
        public DateTimeController StartBackupTime;
        public DateTimeController EndBackupTime;
        public TimeSpan TimeZoneOffset;
        public string AgentVersion;
        public string ComputerName;
        public string DBMSEdition;
        public string DBMSVersion;
        public string NetVersion;
        public string OSVersion;
        public StreamCompressionType CompressionType;
        public Guid RevisionId;
        public Guid PrevRevisionId;
        public DateTime PrevRevisionBackupCreationStartedUtc;
        public RevBackupType PrevRevisionBackupType;
        public List<BackupFileInfo> DatabaseFiles;

        /// <summary>
        /// Checks only the four section bounds and BackupSize, in that order, and returns a
        /// description of the first difference, such as "BackupSize: 10, 12". An empty string means
        /// those five fields match. No other field is compared.
        /// </summary>
        public static string Compare(RevHeader o1, RevHeader o2)
        {
            if (!SectionBounds.AreEquals(o1.FragmentTableBounds, o2.FragmentTableBounds))
            {
                return string.Format("FragmentTableBounds: {0}, {1}", o1.FragmentTableBounds, o2.FragmentTableBounds);
            }
            if (!SectionBounds.AreEquals(o1.ChainTableBounds, o2.ChainTableBounds))
            {
                return string.Format("ChainTableBounds: {0}, {1}", o1.ChainTableBounds, o2.ChainTableBounds);
            }
            if (!SectionBounds.AreEquals(o1.FragmentMapBounds, o2.FragmentMapBounds))
            {
                return string.Format("FragmentMapBounds: {0}, {1}", o1.FragmentMapBounds, o2.FragmentMapBounds);
            }
            if (!SectionBounds.AreEquals(o1.HashListBounds, o2.HashListBounds))
            {
                return string.Format("HashListBounds: {0}, {1}", o1.HashListBounds, o2.HashListBounds);
            }
            if (o1.BackupSize != o2.BackupSize)
            {
                return string.Format("BackupSize: {0}, {1}", o1.BackupSize, o2.BackupSize);
            }
            return string.Empty;
        }

        public static RevHeader CopyPersistentPropertiesFrom(RevHeader source)
        {
            // RevisionId, PrevRevisionId, PrevRevisionBackupCreationStartedUtc and
            // PrevRevisionBackupType are not copied, so they keep their default values, such as
            // Guid.Empty. OriginalBackupCheckSum is assigned by reference, so the copy shares the
            // source's array. The start and end times are rebuilt from their Utc values together
            // with the source header's TimeZoneOffset ticks. Each bounds object is rebuilt from
            // its Start and Length.
            var copy = new RevHeader
            {
                BackupSize = source.BackupSize,
                OriginalBackupCheckSum = source.OriginalBackupCheckSum,
                CheckSumAlgorithm = source.CheckSumAlgorithm,
                RevStorageType = source.RevStorageType,
                RevBackupType = source.RevBackupType,
                VirtualDeviceName = source.VirtualDeviceName,
                StartBackupTime = new DateTimeController(source.StartBackupTime.Utc, source.TimeZoneOffset.Ticks),
                EndBackupTime = new DateTimeController(source.EndBackupTime.Utc, source.TimeZoneOffset.Ticks),
                TimeZoneOffset = new TimeSpan(source.TimeZoneOffset.Ticks),
                AgentVersion = source.AgentVersion,
                ComputerName = source.ComputerName,
                DBMSEdition = source.DBMSEdition,
                DBMSVersion = source.DBMSVersion,
                NetVersion = source.NetVersion,
                OSVersion = source.OSVersion,
                FragmentTableBounds = new SectionBounds(source.FragmentTableBounds.Start, source.FragmentTableBounds.Length),
                ChainTableBounds = new SectionBounds(source.ChainTableBounds.Start, source.ChainTableBounds.Length),
                FragmentMapBounds = new SectionBounds(source.FragmentMapBounds.Start, source.FragmentMapBounds.Length),
                HashListBounds = new SectionBounds(source.HashListBounds.Start, source.HashListBounds.Length),
                RevisionIsCommited = source.RevisionIsCommited,
                CompressionType = source.CompressionType,
                DatabaseFiles = CopyFiles(source.DatabaseFiles)
            };

            return copy;
        }

        /// <summary>
        /// Returns null for a null list. Otherwise it returns a new list of new BackupFileInfo
        /// objects, each rebuilt from LogicalName, Type and PhysicalName.
        /// </summary>
        private static List<BackupFileInfo> CopyFiles(List<BackupFileInfo> list)
        {
            if (list == null)
            {
                return null;
            }

            List<BackupFileInfo> copy = new List<BackupFileInfo>(list.Count);

            foreach (var file in list)
            {
                copy.Add(new BackupFileInfo(file.LogicalName, file.Type, file.PhysicalName));
            }

            return copy;
        }

        /// <summary>
        /// Yields an empty string when DatabaseFiles is null. LoadDataSet reads an empty string
        /// back as null, so a null list round-trips.
        /// </summary>
        public string DatabaseFilesToXmlString()
        {
            if (this.DatabaseFiles == null)
            {
                return string.Empty;
            }

            string s = ObjectToXml(DatabaseFiles);
            

            return s;
        }


        /// <summary>
        /// The serializer is created for the static type T, not for the runtime type of value.
        /// Because it writes through a StringWriter, the XML declaration names UTF-16 encoding.
        /// </summary>
        public static string ObjectToXml<T>(T value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            XmlSerializer ser = new XmlSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            using (StringWriter wr = new StringWriter(sb))
            {
                ser.Serialize(wr, value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replaces DatabaseFiles with the list parsed from xmlValue. Null or empty input sets the
        /// list to null.
        /// </summary>
        internal void LoadDataSet(string xmlValue)
        {
            this.DatabaseFiles = ObjectFromXml<List<BackupFileInfo>>(xmlValue);
        }


        /// <summary>
        /// Returns default(T) for null or empty input, which is null for reference types. Malformed
        /// XML makes Deserialize throw.
        /// </summary>
        public T ObjectFromXml<T>(string xmlValue)
        {
            if (string.IsNullOrEmpty(xmlValue))
            {
                return default(T);
            }

            XmlSerializer ser = new XmlSerializer(typeof(T));

            using (StringReader sr = new StringReader(xmlValue))
            {
                T value = (T)ser.Deserialize(sr);

                return value;
            }
        }
    }
}
