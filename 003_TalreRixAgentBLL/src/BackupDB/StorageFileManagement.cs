/*
 * Builds backup file paths and decides when backups should start a new storage file.
 * GetBackupNewFileName joins the schedule's root folder, an optional per-database folder and a
 * name that GetFileNameWithTemplate expands from the schedule's template. NeedCreateNewStorageFile
 * and GetLastDateOfStorageRecreation read the same split mode, and both throw
 * NotImplementedException for a value outside it. GetUniqueFileName adds a number to a path until
 * no existing file has that name.
 */
using System;
using System.IO;

using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.BackupDB
{
    public static class StorageFileManagement
    {
        public static string GetBackupNewFileName(ScheduleInfo schedule, string instance, string db, DateTime currentDate)
        {
            var dirPath = schedule.BackupRootPath;
            if (schedule.CreateSubFolder)
            {
                var dbPath = IoWorker.CorrectPath(db);
                dirPath = Path.Combine(dirPath, dbPath);
            }
            var fileName = GetFileNameWithTemplate(instance, db, schedule.BackupFileTemplate, currentDate);
            // A name that already ends in an extension keeps it; otherwise a dot and the
            // application extension are appended.
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                fileName = fileName + "." + AppInfo.Extension;
            }
            return Path.Combine(dirPath, fileName);
        }

        public static string GetFileNameWithTemplate(string instance, string db, string template, DateTime currentDate)
        {
            var fileName = template;
            fileName = fileName.Replace("%instance", instance);
            fileName = fileName.Replace("%db", db);
            var current = currentDate;
            // Replacements are ordinal and case-sensitive, so %MM (month) and %mm (minute) do not
            // collide. Month 3, day 5, hour 9 and minute 7 become 03, 05, 09 and 07, so a template
            // of %db_%HH%mm for database Sales gives Sales_0907.
            fileName = fileName.Replace("%YYYY", current.Year.ToString("D4"));
            fileName = fileName.Replace("%MM", current.Month.ToString("D2"));
            fileName = fileName.Replace("%DD", current.Day.ToString("D2"));
            fileName = fileName.Replace("%HH", current.Hour.ToString("D2"));
            fileName = fileName.Replace("%mm", current.Minute.ToString("D2"));
            fileName = IoWorker.CorrectFileName(fileName);
            return fileName;
        }

        /// <summary>
        /// Monthly and weekly add one calendar month or seven days to the creation time, so a
        /// weekly file created on the 10th at 14:00 is kept until the 17th at 14:00.
        /// </summary>
        public static bool NeedCreateNewStorageFile(TypeCreateNewStorageFile createNewStorageFile, DateTime fileCreationDate, DateTime currentDate)
        {
            DateTime checkDateCreateFile;
            switch (createNewStorageFile)
            {
                case TypeCreateNewStorageFile.NoSplit:
                    return false;
                case TypeCreateNewStorageFile.Monthly:
                    checkDateCreateFile = fileCreationDate.AddMonths(1);
                    if (currentDate < checkDateCreateFile)
                    {
                        return false;
                    }
                    break;
                case TypeCreateNewStorageFile.Weekly:
                    checkDateCreateFile = fileCreationDate.AddDays(7);
                    if (currentDate < checkDateCreateFile)
                    {
                        return false;
                    }
                    break;
                case TypeCreateNewStorageFile.Daily:
                    // Daily compares calendar dates only, so a file created at 23:50 is replaced
                    // by a call at 00:10 the next day.
                    if (fileCreationDate.Date == currentDate.Date)
                    {
                        return false;
                    }
                    break;
                // Hourly returns true on every call without looking at the dates.
                case TypeCreateNewStorageFile.Hourly:
                    break;
                default:
                    throw new NotImplementedException(((int)createNewStorageFile).ToString());
            }
            return true;
        }

        /// <summary>
        /// Returns the name unchanged when no file has it; otherwise x.bak becomes x_1.bak, then
        /// x_2.bak and so on, joined with a backslash. A name without an extension is first checked
        /// as given, but the numbered candidates get the application extension.
        /// </summary>
        public static string GetUniqueFileName(string fileName)
        {
            var dirPath = Path.GetDirectoryName(fileName);
            var resultFileName = fileName;
            var numFile = 1;
            var nameFile = Path.GetFileNameWithoutExtension(fileName);
            var fileExt = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(fileExt))
            {
                fileExt = "." + AppInfo.Extension;
            }
            while (File.Exists(resultFileName))
            {
                resultFileName = string.Format("{0}\\{1}_{2}{3}", dirPath, nameFile, numFile, fileExt);
                numFile++;
            }
            return resultFileName;
        }

        /// <summary>
        /// Returns the latest split boundary on or before currentDate, at midnight for monthly,
        /// weekly and daily. NoSplit gives DateTime.MinValue, and hourly returns currentDate
        /// unchanged.
        /// </summary>
        public static DateTime GetLastDateOfStorageRecreation(TypeCreateNewStorageFile createNewStorageFile, DateTime startDate, DateTime currentDate)
        {
            switch (createNewStorageFile)
            {
                case TypeCreateNewStorageFile.NoSplit:
                    return DateTime.MinValue;
                case TypeCreateNewStorageFile.Monthly:
                    if (currentDate.Day >= startDate.Day)
                    {
                        return new DateTime(currentDate.Year, currentDate.Month, startDate.Day);
                    }
                    else
                    {
                        // When this month's anniversary is still ahead, the previous month is used
                        // and its day is clamped to that month's length. A start on the 31st, seen
                        // on the 15th, gives the 30th if the previous month has 30 days.
                        var lastMonth = currentDate.AddMonths(-1);
                        var days = DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month);
                        if (startDate.Day <= days)
                        {
                            days = startDate.Day;
                        }
                        lastMonth = new DateTime(lastMonth.Year, lastMonth.Month, days);
                        return lastMonth;
                    }
                case TypeCreateNewStorageFile.Weekly:
                    var dateTime = currentDate.Date;
                    while (dateTime.DayOfWeek != startDate.DayOfWeek)
                    {
                        dateTime = dateTime.AddDays(-1);
                    }
                    return dateTime;
                case TypeCreateNewStorageFile.Daily:
                    return currentDate.Date;
                case TypeCreateNewStorageFile.Hourly:
                    return currentDate;
                default:
                    throw new NotImplementedException(((int)createNewStorageFile).ToString());
            }
        }
    }
}
