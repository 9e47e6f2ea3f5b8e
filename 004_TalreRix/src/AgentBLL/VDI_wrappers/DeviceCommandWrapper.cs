/*
 * Wraps one reflected device command object so callers can read its code, size, data and retry
 * flag, and hand back a data portion, without a compile-time reference. Each member looks up its
 * MethodInfo or PropertyInfo on first use and caches it in an instance field, so every new wrapper
 * pays that lookup once.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace TalreRix.AgentBLL.VDI_wrappers
{
    class DeviceCommandWrapper
    {
        static readonly Type SelfType = AssemblyKeeper.GetVDType(WrapperType.DeviceCommand);

        public readonly object Self;

        public DeviceCommandWrapper()
        {
            // Builds the underlying command with its parameterless constructor; this object is
            // what VirtualDeviceWrapper passes to the reflected GetCommand.
            ConstructorInfo constructorInfo = SelfType.GetConstructor(Type.EmptyTypes);
            Self = constructorInfo.Invoke(BindingFlags.Default, null, new object[] { }, CultureInfo.InvariantCulture);
        }
        
        public void RestorePortion(byte[] buffer, int count)
        {
            if (methodRead == null)
            {
                // Binding is by exact parameter types, so a byte array and an Int32 must match the
                // remote signature, or GetMethod returns null.
                methodRead = SelfType.GetMethod("RestorePortion", new[] { typeof(byte[]), typeof(Int32) });
            }
            methodRead.Invoke(Self, new object[] { buffer, count });
        }

        public DeviceCommandCodeWrapper CommandCode
        {
            get
            {
                if (propertyCommandCode == null)
                {
                    propertyCommandCode = SelfType.GetProperty("CommandCode");
                }
                // The boxed value is cast to the local enum, so its numbering must match the
                // remote command codes.
                return (DeviceCommandCodeWrapper)propertyCommandCode.GetValue(Self, null);
            }
        }
                
        public uint DataSize
        {
            get
            {
                if (propertyDataSize == null)
                {
                    propertyDataSize = SelfType.GetProperty("DataSize");
                }
                return (uint)propertyDataSize.GetValue(Self, null);
            }
        }
               
        public bool RetryGetCommand
        {
            get
            {
                if (propertyRetryGetCommand == null)
                {
                    propertyRetryGetCommand = SelfType.GetProperty("RetryGetCommand");
                }
                return (bool)propertyRetryGetCommand.GetValue(Self, null);
            }
        }

        public byte[] Data
        {
            get
            {
                if (propertyData == null)
                {
                    propertyData = SelfType.GetProperty("Data");
                }
                return (byte[])propertyData.GetValue(Self, null);
            }
        }
        

        MethodInfo methodRead;

        PropertyInfo propertyCommandCode;
        PropertyInfo propertyDataSize;
        PropertyInfo propertyRetryGetCommand;
        PropertyInfo propertyData;
    }
}
