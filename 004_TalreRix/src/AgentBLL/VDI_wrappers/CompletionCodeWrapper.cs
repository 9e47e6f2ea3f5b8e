/*
 * Holds a completion code as a plain int in Value, with fixed numbers for success and three named
 * outcomes. SelfType is the matching reflected type, which VirtualDeviceWrapper uses when it
 * resolves CompleteCommand.
 */
using System;

namespace TalreRix.AgentBLL.VDI_wrappers
{
    public class CompletionCodeWrapper
    {
        public static readonly Type SelfType = AssemblyKeeper.GetVDType(WrapperType.CompletionCode); 
        
        public int Value;        

        public static int Success
        {
            get
            {
                return 0;
            }
        }

        

        public static int HandleEof
        {
            get
            {
                return 38;
            }
        }

        

        public static int DiskFull
        {
            get
            {
                return 112;
            }
        }
         
        public static int NotSupported
        {
            get
            {
                return 50;
            }
        }
    }
}
