using System;

namespace TalreRix.SharedLocalBLL.BackupDB
{
    /// <summary>
    /// Groups of file name placeholders that StorageFileNameGenerator allows in a template.
    /// </summary>
    [Flags]
    public enum TemplateFlags
    {
        None = 0,
        /// <summary>
        /// %instance and %db
        /// </summary>
        SqlServerAndDb = 1,
        /// <summary>
        /// %type
        /// </summary>
        BackupType = 2,
        /// <summary>
        /// %YYYY, %MM, %DD, %HH, %mm
        /// </summary>
        Datetime = 4,
        /// <summary>
        /// %ext
        /// </summary>
        FileExtension = 8,
        All = SqlServerAndDb | BackupType | Datetime | FileExtension
    }
}
