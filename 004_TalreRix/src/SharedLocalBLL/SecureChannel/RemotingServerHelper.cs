/*
 * Sets up the server side of the same secure HTTP remoting. ConfigureServer obtains a symmetric
 * key via ChannelKeyFileWorker and builds a sink chain with the secure sink ahead of a low-filter
 * SOAP formatter. It then replaces any same-named channel, registers an HTTP server channel, and
 * publishes the service type as a singleton under ServiceManager. RemoveServerKeyFile deletes the
 * key file. ValidatePortAvailable probes a port with a throwaway channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using TalreRix.SharedLocalBLL.ServiceManagerInterfaces;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    public class RemotingServerHelper
    {
        private static RemotingServerHelper _Inst;
        public static RemotingServerHelper Inst
        {
            get
            {
                if (_Inst == null)
                    _Inst = new RemotingServerHelper();
                return _Inst;
            }
        }

        public void ConfigureServer(string channelName, int port, Type serviceType,
            bool onlyLocal) // user is using internally inside host, normally is website on machine (loopback)
        {
            // The one SymmetricAlgorithm returned here is shared by every secure sink this
            // provider creates.
            var provider = ChannelKeyFileWorker.CreateServerKeyFile();
           var sf = new SecureServerChannelSinkProvider(provider);
            // Incoming messages pass through the secure sink before the SOAP formatter
            // deserializes them.
            sf.Next = new System.Runtime.Remoting.Channels.SoapServerFormatterSinkProvider
            {
                TypeFilterLevel = TypeFilterLevel.Low
            };

            var ch = ChannelServices.GetChannel(channelName);
            if (ch != null)
                ChannelServices.UnregisterChannel(ch);

            var properties = new Dictionary<string, object>();
            properties["name"] = channelName;
            properties["port"] = port;
            if (onlyLocal)
            {
                properties["bindTo"] = "127.0.0.1";
                properties["useIpAddress"] = true;
            }
            var channel = new HttpServerChannel(properties, sf);
            ChannelServices.RegisterChannel(channel, false);

            var ifc = typeof (IXmlServiceManager_10);
            // The service type must implement IXmlServiceManager_10, the interface the client
            // proxy is cast to.
            if (!ifc.IsAssignableFrom(serviceType))
                throw new ArgumentException("serviceType");

            // The "ServiceManager" URI matches the path GetServiceObjectUrl builds; Singleton
            // means one instance serves every call.
            RemotingConfiguration.RegisterWellKnownServiceType(serviceType, "ServiceManager", WellKnownObjectMode.Singleton);
        }
        public void RemoveServerKeyFile()
        {
            try
            {
                // Any failure while checking or deleting the key file is swallowed.
                if (File.Exists(ChannelKeyFileWorker.KeyFileName))
                    File.Delete(ChannelKeyFileWorker.KeyFileName);
            }
            catch
            {
            }
        }
        public static bool ValidatePortAvailable(int port)
        {
            try
            {
                // Constructing the channel binds the port, so a port that is in use throws; any
                // exception here yields false, and on success the channel is unregistered at once.
                var channel = new HttpServerChannel(port);
                ChannelServices.RegisterChannel(channel, false);
                ChannelServices.UnregisterChannel(channel);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    internal class SecureServerChannelSinkProvider : IServerChannelSinkProvider
    {
        private IServerChannelSinkProvider _next;
        private readonly SymmetricAlgorithm _provider;

        public SecureServerChannelSinkProvider(SymmetricAlgorithm provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// The next sink is built first, and a null from it aborts with null; the secure sink then
        /// wraps it with the shared key provider.
        /// </summary>
        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            IServerChannelSink next_sink = null;
            if (_next != null)
            {
                if ((next_sink = _next.CreateSink(channel)) == null)
                    return null;
            }

            return new SecureServerChannelSink(next_sink, _provider);
        }

        /// <summary>
        /// Publishes no channel data.
        /// </summary>
        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        public IServerChannelSinkProvider Next
        {
            get { return _next; }
            set { _next = value; }
        }
    }
}
