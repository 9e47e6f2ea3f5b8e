/*
 * Forwards set-level calls to a reflected virtual device set: build it from an instance name and a
 * set name, configure it with a timeout, open devices by name, signal abort and dispose. Each
 * method resolves its MethodInfo on first call and caches it on the instance. OpenDevice wraps
 * whatever object comes back in a VirtualDeviceWrapper.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace TalreRix.AgentBLL.VDI_wrappers
{
    class VirtualDeviceSetWrapper : IDisposable
    {
        static readonly Type SelfType = AssemblyKeeper.GetVDType(WrapperType.VirtualDeviceSet);

        public readonly object Self;

        public VirtualDeviceSetWrapper(string instanceName, string deviceSetName)
        {
            ConstructorInfo constructorInfo = SelfType.GetConstructor(new[] { typeof(string), typeof(string) });
            Self = constructorInfo.Invoke(BindingFlags.Default, null, new object[] { instanceName, deviceSetName }, CultureInfo.InvariantCulture);
        }

        

        public void InitConfiguration(TimeSpan timeout)
        {
            if (methodInitConfiguration == null)
            {
                // If no method matches the exact signature, GetMethod returns null and the Invoke
                // call throws NullReferenceException. Exceptions raised inside the reflected
                // method arrive wrapped in TargetInvocationException.
                methodInitConfiguration = SelfType.GetMethod("InitConfiguration", new[] { typeof(TimeSpan) });
            }
            methodInitConfiguration.Invoke(Self, new object[] { timeout });
        }

        public VirtualDeviceWrapper OpenDevice(string deviceName, TimeSpan? timeout)
        {
            if (methodOpenDevice == null)
            {
                // The nullable TimeSpan is part of the lookup signature, so passing null as the
                // timeout still binds to this overload.
                methodOpenDevice = SelfType.GetMethod("OpenDevice", new[] { typeof(string), typeof(TimeSpan?) });
            }
            object virtualDevice = methodOpenDevice.Invoke(Self, new object[] { deviceName, timeout });
            return new VirtualDeviceWrapper(virtualDevice);          
        }

        public void SignalAbort()
        {
            if (methodSignalAbort == null)
            {
                methodSignalAbort = SelfType.GetMethod("SignalAbort", Type.EmptyTypes);
            }
            methodSignalAbort.Invoke(Self, null);
        }

        public void Dispose()
        {
            if (methodDispose == null)
            {
                methodDispose = SelfType.GetMethod("Dispose", Type.EmptyTypes);
            }
            methodDispose.Invoke(Self, null);
        }
        

        MethodInfo methodInitConfiguration;
        MethodInfo methodOpenDevice;
        MethodInfo methodSignalAbort;
        MethodInfo methodDispose;
    }

   
}
