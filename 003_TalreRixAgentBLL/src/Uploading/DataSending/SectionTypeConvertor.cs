using System;
using TalreRix.RepositoryBLL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
  /// <summary>
  /// Names the section of the local backup stream the way the storage service knows it.
  /// </summary>
  public static class SectionTypeConvertor
  {
    /// <summary>
    /// The end part of the log section travels in the same section as the rest of the log.
    /// </summary>
    public static TransmittedSectionType Convert(this BackupSectionType section)
    {
      switch (section)
      {
        case BackupSectionType.Metadata:
          return TransmittedSectionType.BackupMetadata;
        case BackupSectionType.Data:
          return TransmittedSectionType.BackupData;
        case BackupSectionType.FilestreamMetadata:
          return TransmittedSectionType.BackupFilestreamMetadata;
        case BackupSectionType.Filesream:
          return TransmittedSectionType.BackupFilestreamData;
        case BackupSectionType.LogAndMetadata:
        case BackupSectionType.LogAndMetadataEnd:
          return TransmittedSectionType.BackupLogAndMetadata;
        default:
          throw new NotSupportedException(string.Format("Backup section {0} has no storage section.", section));
      }
    }
  }
}
