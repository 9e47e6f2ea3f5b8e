/*
 * Reads database upgrade scripts that are embedded as resources in a given assembly, one script
 * per target version. GetScriptUpgradingTo builds the resource name from the folder prefix and
 * returns the script's full text. For example, folder X and version 5 give X.upgrade_to_5.sql.
 */
using System.IO;
using System.Reflection;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DalServiceObjects;

namespace TalreRix.AgentBLL.DAL
{
    public abstract class BaseUpgradeStorage : IUpgradeStorage
    {
        private readonly Assembly _Assembly;
        private readonly string _Folder;

        public BaseUpgradeStorage(Assembly assembly, string folder)
        {
            _Assembly = assembly;
            _Folder = folder;
        }

        public string GetScriptUpgradingTo(int version)
        {
            using (Stream stream = _Assembly.GetManifestResourceStream(string.Format("{0}.upgrade_to_{1}.sql", _Folder, version)))
            {
                // A missing resource for that version yields null instead of an exception.
                if (stream == null) return null;
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Virtual, so a derived storage can supply a step-specific upgrader; here there is none.
        /// </summary>
        public virtual IOneStepUpgrader GetSpecialUpgrader(SqlCeConnection connection, int toVersion)
        {
            return null;
        }
    }
}
