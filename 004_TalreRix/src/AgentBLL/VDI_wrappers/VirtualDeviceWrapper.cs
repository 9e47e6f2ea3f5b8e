/*
 * Wraps a reflected virtual device returned by VirtualDeviceSetWrapper.OpenDevice. It forwards
 * command retrieval and completion to that device, handing over the underlying objects held by
 * DeviceCommandWrapper and CompletionCodeWrapper.
 */
using System;
using System.Reflection;

namespace TalreRix.AgentBLL.VDI_wrappers
{
    class VirtualDeviceWrapper
    {
        static readonly Type SelfType = AssemblyKeeper.GetVDType(WrapperType.VirtualDevice);

        public object Self;

        public VirtualDeviceWrapper(object self)
        {
            Self = self;
        }
                
        public bool GetCommand(DeviceCommandWrapper deviceCmd, bool isBackup)
        {
            if (methodGetCommand == null)
            {
                // The lookup uses the runtime type of the first command passed in; later calls
                // reuse the cached method.
                methodGetCommand = SelfType.GetMethod("GetCommand", new[] { deviceCmd.Self.GetType(), typeof(bool) });
            }
            return (bool)methodGetCommand.Invoke(Self, new object[] { deviceCmd.Self, isBackup });
        }
        

        public void CompleteCommand(DeviceCommandWrapper deviceCmd, CompletionCodeWrapper completionCode, UInt32 bytesTransferred, UInt64 position)
        {
            if (methodCompleteCommand == null)
            {
                methodCompleteCommand = SelfType.GetMethod("CompleteCommand", new[] { deviceCmd.Self.GetType(), CompletionCodeWrapper.SelfType });
            }

            // Only the command and the completion code's integer Value are passed to the reflected
            // call.
            methodCompleteCommand.Invoke(Self, new object[] { deviceCmd.Self, completionCode.Value });
        }
        

        MethodInfo methodGetCommand;
        MethodInfo methodCompleteCommand;       
    }
}
