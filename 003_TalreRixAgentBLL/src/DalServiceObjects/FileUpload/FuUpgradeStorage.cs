/*
 * Passes BaseUpgradeStorage the executing assembly and the FileUpload UpgradeScripts namespace
 * string. All upgrade behaviour for the file-upload settings database comes from the base class.
 */
using System.Reflection;

using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL;

using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.AgentBLL.DAL.Factories;

namespace TalreRix.AgentBLL.DalServiceObjects.FileUpload
{
	public class FuUpgradeStorage : BaseUpgradeStorage
	{
        public FuUpgradeStorage()
            : base(System.Reflection.Assembly.GetExecutingAssembly(), "TalreRix.AgentBLL.DalServiceObjects.FileUpload.UpgradeScripts")
		{
		}

	}
}
