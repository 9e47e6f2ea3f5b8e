using System.ServiceProcess;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.GuiTool.Engine
{
    /// <summary>
    /// Running is zero, which is the default of ServiceState.
    /// </summary>
    public enum ServiceState
    {
        Running = 0, 
        NotRunning = 1, 
        NotInstalled = 2, 
        // Not known yet: the agent has not been asked.
        Unknown = 3
    }
}
