/*
 * Loads the virtual device interface assembly once, from the folder that holds this assembly, and
 * hands out its types by enum so the wrapper classes can reach them through reflection. The static
 * constructor picks the 32-bit or 64-bit build. Each wrapper's static SelfType field calls
 * GetVDType to find its own type.
 */
using System;
using System.Reflection;
using System.IO;

namespace TalreRix.AgentBLL.VDI_wrappers
{
    /// <summary>
    /// возвращает тип класса по названию
    /// </summary>
    public class AssemblyKeeper
    {
        private static readonly Assembly _AssemblyVD;
        static AssemblyKeeper()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            // CodeBase is a URI, so it goes through Uri to get a local file path; that path's
            // directory is where both assembly files are looked for.
            string pathToAgentDLL = new Uri(currentAssembly.CodeBase).LocalPath;
            var folderWithAgentDLL = Path.GetDirectoryName(pathToAgentDLL);

            // A failure to load here surfaces as a TypeInitializationException on the first use of
            // this class.
            if (IntPtr.Size == 4) //Specifies the size, in bytes, of a pointer on the platform, and for 32 it's 4 bytes.
            {
                _AssemblyVD = Assembly.LoadFrom(System.IO.Path.Combine(folderWithAgentDLL, "TalreRix.VirtualDeviceInterface.dll"));
            }
            else
            {
                _AssemblyVD = Assembly.LoadFrom(System.IO.Path.Combine(folderWithAgentDLL, "TalreRix.VirtualDeviceInterface_x64.dll"));
            }            
        }
        public static Type GetVDType(WrapperType wrapperType)
        {
            switch (wrapperType)
            {
                case WrapperType.DeviceCommand:
                    return _AssemblyVD.GetType("TalreRix.VirtualDeviceInterface.DeviceCommand");
                case WrapperType.VirtualDevice:
                    return _AssemblyVD.GetType("TalreRix.VirtualDeviceInterface.VirtualDevice");
                case WrapperType.VirtualDeviceSet:
                    return _AssemblyVD.GetType("TalreRix.VirtualDeviceInterface.VirtualDeviceSet");
                case WrapperType.DeviceCommandCode:
                    return _AssemblyVD.GetType("TalreRix.VirtualDeviceInterface.DeviceCommandCode");
                case WrapperType.CompletionCode:
                    return _AssemblyVD.GetType("TalreRix.VirtualDeviceInterface.CompletionCode");
                // Assembly.GetType returns null when a name is absent, so a missing type shows up
                // later as a null SelfType rather than here. Only an enum value without a case
                // throws.
                default:
                    throw new Exception("Invalid type");
            }
        }
    }

    public enum WrapperType
    {
        DeviceCommand,
        VirtualDevice,
        VirtualDeviceSet,
        DeviceCommandCode,
        CompletionCode,
    }
}
