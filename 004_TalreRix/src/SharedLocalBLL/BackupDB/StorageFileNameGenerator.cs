/*
 * Builds and recognises backup and restore file names from templates with placeholders such as
 * %instance, %db, %type, %ext and separate date parts. GetFileNameWithTemplate substitutes values.
 * GetBackupNewFileName and GenerateNewFileName then combine that name with a destination folder.
 * IsMatch turns a template into a case-insensitive regex for testing existing names, and caches
 * one compiled Regex in static fields shared by all callers. GetAllTemplateComponents,
 * ContainTemplate and GetTemplateTooltip select placeholders by TemplateFlags bits.
 */
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using System.Text.RegularExpressions;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.BackupDB
{
    public class StorageFileNameGenerator
    {
        public const string TEMPLATE_SQL_SERVER = "%instance";
        public const string TEMPLATE_DB = "%db";
        public const string TEMPLATE_REV_TYPE = "%type";
        /// <summary>
        /// The composite date token is used here only to build the standard templates. Substitution
        /// and matching work on its five separate parts.
        /// </summary>
        public const string TEMPLATE_DATETIME = "%YYYY%MM%DD_%HH%mm";
        public const string TEMPLATE_EXT = "%ext";

        /// <summary>
        /// Example: for database Sales at 2012-07-07 09:05 this template yields
        /// Sales_20120707_0905, followed by a dot and AppInfo.Extension.
        /// </summary>
        public static string StandardTemplate = "%db_" + TEMPLATE_DATETIME + "." + AppInfo.Extension;

        public static string StandardTemplateWithType = "%db_" + TEMPLATE_DATETIME + "_" + TEMPLATE_REV_TYPE + "." + AppInfo.Extension;

        /// <summary>
        /// Yields the tokens for each flag set. The date flag yields the five parts separately
        /// rather than the composite token. %ext is never yielded, so FileExtension adds nothing
        /// here.
        /// </summary>
        public static IEnumerable<string> GetAllTemplateComponents(TemplateFlags templates = TemplateFlags.All)
        {
            if ((templates & TemplateFlags.SqlServerAndDb) != 0)
            {
                yield return TEMPLATE_SQL_SERVER;
                yield return TEMPLATE_DB;
            }
            if ((templates & TemplateFlags.BackupType) != 0)
            {
                yield return TEMPLATE_REV_TYPE;
            }
            if ((templates & TemplateFlags.Datetime) != 0)
            {
                yield return "%YYYY";
                yield return "%MM";
                yield return "%DD";
                yield return "%HH";
                yield return "%mm";
            }
        }

        private ScheduleInfo _Schedule;

        private string InstanceName;
        private string DbName;

        public virtual string GetBackupNewFileName(ScheduleInfo schedule, string instance, string db, string backupType, System.DateTime currentDate)
        {
            _Schedule = schedule;
            InstanceName = instance;
            DbName = db;

            string dir = _Schedule.BackupRootPath;

            // With CreateSubFolder set, the database name, passed through IoWorker.CorrectPath,
            // becomes a subfolder of the backup root.
            if (_Schedule.CreateSubFolder)
            {
                string dbDir = IoWorker.CorrectPath(DbName);
                dir = Path.Combine(dir, dbDir);
            }

            string fileName = GetFileNameWithTemplate(InstanceName, DbName, backupType, _Schedule.BackupFileTemplate, currentDate, true);
            // A result with no extension gets a dot and AppInfo.Extension appended, so
            // Sales_20120707 becomes Sales_20120707 plus the application extension.
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                fileName += "." + AppInfo.Extension;
            }

            string path = Path.Combine(dir, fileName);

            return path;
        }

        /// <summary>
        /// Replaces tokens in a fixed order. Instance and database come first, then the date parts,
        /// zero-padded to four or two digits. %type is replaced last, and only when backupType is
        /// non-empty; otherwise it stays in the name literally. A null template starts as an empty
        /// string. Example: %db_%YYYY%MM%DD with db Sales on 7 July 2012 gives Sales_20120707.
        /// </summary>
        public static string GetFileNameWithTemplate(string instance, string db, string backupType, string template, System.DateTime currentDate, bool correctFileName)
        {
            string fileName = template ?? string.Empty;
            fileName = fileName.Replace(TEMPLATE_SQL_SERVER, instance);
            fileName = fileName.Replace(TEMPLATE_DB, db);

            System.DateTime date = currentDate;
            fileName = fileName.Replace("%YYYY", date.Year.ToString("D4"));
            fileName = fileName.Replace("%MM", date.Month.ToString("D2"));
            fileName = fileName.Replace("%DD", date.Day.ToString("D2"));
            fileName = fileName.Replace("%HH", date.Hour.ToString("D2"));
            fileName = fileName.Replace("%mm", date.Minute.ToString("D2"));

            if (!string.IsNullOrEmpty(backupType))
            {
                fileName = fileName.Replace(TEMPLATE_REV_TYPE, backupType);
            }

            if (correctFileName)
            {
                fileName = IoWorker.CorrectFileName(fileName);
            }

            return fileName;
        }

        /// <summary>
        /// Maps a backup type to the short word used for %type. A full backup stored as changed
        /// fragments becomes full_delta. These four words are the alternatives IsMatch accepts for
        /// %type. Any other backup type throws NotSupportedException.
        /// </summary>
        public static string BackupTypeToShortString(RevBackupType backupType, RevStorageType storageType)
        {
            switch (backupType)
            {
                case RevBackupType.Full:
                    if (storageType == RevStorageType.ChangedFragments)
                    {
                        return "full_delta";
                    }
                    return "full";
                case RevBackupType.Differential:
                    return "diff";
                case RevBackupType.TransactionLog:
                    return "log";
                default:
                    throw new System.NotSupportedException(backupType.ToString());
            }
        }

        /// <summary>
        /// database file name can contains instance, db, date
        /// e.g. sqlauto.AdventureWorks_20120707_0000
        /// a template can be: %instance.%db_%YYYY%MM%DD_%HH%mm
        /// </summary>
        public static bool IsMatch(string filename, string template)
        {
            // The template becomes a regular expression: instance and db match any text (lazily),
            // date parts match fixed digit counts, and %type matches full_delta, full, log or diff.
            string pattern = template;
            pattern = pattern.Replace(TEMPLATE_SQL_SERVER, ".*?");
            pattern = pattern.Replace(TEMPLATE_DB, ".*?");
            pattern = pattern.Replace("%YYYY", "\\d{4}");
            pattern = pattern.Replace("%MM", "\\d{2}");
            pattern = pattern.Replace("%DD", "\\d{2}");
            pattern = pattern.Replace("%HH", "\\d{2}");
            pattern = pattern.Replace("%mm", "\\d{2}");
            pattern = pattern.Replace(TEMPLATE_REV_TYPE, @"(full_delta|full|log|diff)");

            // If no token was replaced, the template is a plain name and is compared with the file
            // name as a whole, ignoring case, without a regex.
            if (pattern == template)
            {
                return string.Compare(filename, template, true) == 0;
            }
            else
            {
                // Only the most recent pattern is cached. A call with a different template
                // rebuilds the Regex, so alternating between two templates compiles it each time.
                if (_Regex == null || _Regex_pattern != pattern)
                {
                    _Regex_pattern = pattern;
                    _Regex = new Regex(_Regex_pattern, RegexOptions.IgnoreCase);
                }

                return _Regex.IsMatch(filename);
            }
        }

        private static Regex _Regex = null;
        private static string _Regex_pattern = null;

        /// <summary>
        /// Returns true as soon as the path contains any token allowed by the flags. Null or empty
        /// paths return false. Paths whose only token is %ext also return false, because %ext is
        /// never among the components.
        /// </summary>
        public static bool ContainTemplate(string templatePath, TemplateFlags allowedTemplates)
        {
            if (!string.IsNullOrEmpty(templatePath))
            {
                foreach (string s in GetAllTemplateComponents(allowedTemplates))
                {
                    if (templatePath.Contains(s))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fills %ext with the extension of filename minus its dot. For example, %db_data.%ext with
        /// sales.mdf becomes %db_data.mdf; the remaining tokens are left for
        /// GetFileNameWithTemplate.
        /// </summary>
        public static string ReplaceExtension(string template, string filename)
        {
            string result = template ?? string.Empty;
            if (result.Contains(TEMPLATE_EXT))
            {
                string ext = Path.GetExtension(filename).TrimStart('.');
                result = result.Replace(TEMPLATE_EXT, ext);
            }
            return result;
        }

        /// <summary>
        /// Builds a help text with one row per allowed token group, joined by CRLF. The
        /// SqlServerAndDb group lists only %db.
        /// </summary>
        public static string GetTemplateTooltip(TemplateFlags allowedTemplates)
        {
            List<string> rows = new List<string>();

            if ((allowedTemplates & TemplateFlags.BackupType) != 0)
            {
                rows.Add("%type - backup type");
            }

            if ((allowedTemplates & TemplateFlags.Datetime) != 0)
            {
                rows.Add("%YYYY - year\r\n%MM - month\r\n%DD - day\r\n%HH - hours\r\n%mm - minutes");
            }

            if ((allowedTemplates & TemplateFlags.FileExtension) != 0)
            {
                rows.Add("%ext - file extension");
            }

            if ((allowedTemplates & TemplateFlags.SqlServerAndDb) != 0)
            {
                rows.Add("%db - database name");
            }

            return string.Join("\r\n", rows.ToArray());
        }

        /// <summary>
        /// Chooses the name of a database file being restored according to the task's naming mode.
        /// The name is then placed in the task's log folder or data folder, depending on the file
        /// type; a null folder leaves the result as a bare name. Unknown naming modes throw
        /// NotSupportedException.
        /// </summary>
        public static string GenerateNewFileName(ScheduledRestoreTask task, RepositoryBLL.RepoSections.BackupFileInfo dataFile, string originalSqlServerName, string originalDbName, string targetDbName, string backupType)
        {
            string s = Path.GetFileName(dataFile.PhysicalName);

            string newFileName;
            switch (task.DataFileNaming)
            {
                case RestoredDataFileNaming.UseOriginal:
                    newFileName = s;
                    break;
                case RestoredDataFileNaming.UseTemplate:
                    if (dataFile.Type == RepositoryBLL.RepoSections.DatabaseFileType.Log)
                    {
                        newFileName = ReplaceExtension(task.LogFilesTemplate, s);
                    }
                    else
                    {
                        newFileName = ReplaceExtension(task.DataFilesTemplate, s);
                    }

                    // The template is filled with the original server name, the target database
                    // name and the current local time. A null backupType leaves %type unreplaced.
                    newFileName = StorageFileNameGenerator.GetFileNameWithTemplate(originalSqlServerName, targetDbName, backupType, newFileName, System.DateTime.Now, true);
                    break;
                case RestoredDataFileNaming.AutomaticallyRename:
                    // Swaps the original database name for the target one in the file's name. If
                    // that reports an error, the original file name is kept rather than failing.
                    var tmp = dataFile.SubstituteDbInFilename(originalDbName, targetDbName, string.Empty);
                    string filePath = tmp.Item1;
                    string error = tmp.Item2;
                    if (!string.IsNullOrEmpty(error))
                    {
                        newFileName = s;
                    }
                    else
                    {
                        newFileName = Path.GetFileName(filePath);
                    }
                    break;
                default:
                    throw new System.NotSupportedException(task.DataFileNaming.ToString());
            }

            string dir = dataFile.Type == RepositoryBLL.RepoSections.DatabaseFileType.Log ? task.LogFilesFolder : task.DataFilesFolder;
            if (dir == null)
            {
                dir = string.Empty;
            }

            return Path.Combine(dir, newFileName);
        }
    }
}
