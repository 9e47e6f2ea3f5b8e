/*
 * Reads SQL upgrade scripts that are embedded as manifest resources in an assembly, choosing each
 * by the version it upgrades to.
 */
using System.IO;
using System.Reflection;

namespace TalreRix.AgentBLL.DAL
{
    public class UpgradeScriptStorage : IUpgradeScriptStorage
    {
        /// <summary>
        /// Looks in the assembly running this code, under a fixed resource name prefix.
        /// </summary>
        public static UpgradeScriptStorage Default = new UpgradeScriptStorage(Assembly.GetExecutingAssembly(), "TalreRix.AgentBLL.DalServiceObjects.UpgradeScripts");

        private readonly Assembly _Assembly;
        private readonly string _Folder;

        public UpgradeScriptStorage(Assembly assembly, string folder)
        {
            _Assembly = assembly;
            _Folder = folder;
        }
        public string GetScriptUpgradingTo(int version)
        {
            // The resource name is built as prefix, version and suffix: with folder "F" and
            // version 5 it is "F.upgrade_to_5.sql".
            using (var stream = _Assembly.GetManifestResourceStream(string.Format("{0}.upgrade_to_{1}.sql", _Folder, version)))
            {
                // No matching resource gives null, so callers must read null as "no script for
                // this version".
                if (stream == null) return null;
                    
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
