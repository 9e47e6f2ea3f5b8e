/*
 * Builds the application's identity strings and version once, in a static constructor, and widens
 * the process-wide set of TLS protocols that ServicePointManager connections may use. The short
 * name and the folders come from RepositoryBLL.AppInfo, while Name, FullName and Version are built
 * here from a fixed string and this assembly's version.
 */
using System;
using System.Net;
using System.Reflection;

namespace TalreRix.SharedLocalBLL
{
    public static class AppInfo
    {
        public static readonly string Name;
        public static readonly string NameForEnvironment;
        public static readonly string FullName;
        public static readonly string Version;

        /// <summary>
        /// The short name, the folders and the backup file extension are those of
        /// TalreRix.RepositoryBLL.AppInfo; they are read through, so neither class needs the other
        /// initialized first.
        /// </summary>
        public const string Extension = TalreRix.RepositoryBLL.AppInfo.Extension;

        public static string ShortName
        {
            get { return NameForEnvironment; }
        }

        public static string AppDataLocal
        {
            get { return TalreRix.RepositoryBLL.AppInfo.AppDataLocal; }
        }

        public static string AppLogFolder
        {
            get { return TalreRix.RepositoryBLL.AppInfo.AppLogFolder; }
        }

        /// <summary>
        /// Runs once, before any static member is first used, and assigns every readonly field, so
        /// readers never see them unset.
        /// </summary>
        static AppInfo()
        {
            NameForEnvironment = "GalviRen Backup";
            Name = NameForEnvironment + " 2015";

            Assembly sBCommonAssembly = typeof(AppInfo).Assembly;
            AssemblyName assemblyInfo = sBCommonAssembly.GetName();
            Version = assemblyInfo.Version.ToString(3);
            FullName = Name + " " + Version;

            // This is a plain assignment, not an OR, so the set starts with TLS 1.0 only and each
            // later step adds one protocol.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;

            #region << TLS1.1 and TLS1.2 >>
            // Each addition has its own try, so a runtime that rejects one value keeps the
            // protocols added before it and still tries the next.
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
            }
            catch
            {
            }
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch
            {
            }
            try
            {
                ServicePointManager.SecurityProtocol |= (SecurityProtocolType)(12288);
                // Declaring .Tls13 causes compilation error on PreviousFramework build cause it compiled with .NET 4.5. This error appears when compiled only
            }
            catch
            {
            }
            #endregion
        }
    }
}
