/*
 * Sets up the client side of .NET Remoting over HTTP. CreateChannel registers an HTTP client
 * channel, named after the host, whose SOAP formatter hands messages to a secure sink. The proxy
 * and version-query methods build a ServiceManager URL and call Activator.GetObject, passing
 * ChannelSinkOptions as remote channel data. SecureClientChannelSinkProvider requires those
 * options to build its sink. CreateChannel and GetVersions serialize on the shared singleton
 * instance.
 */
using System;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.ServiceManagerInterfaces;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    public class RemotingClientHelper
    {
        private static RemotingClientHelper _Inst;
        /// <summary>
        /// Lazily created shared instance; the same object is the lock used by GetVersions and
        /// CreateChannel.
        /// </summary>
        public static RemotingClientHelper Inst
        {
            get
            {
                if (_Inst == null)
                    _Inst = new RemotingClientHelper();
                return _Inst;
            }
        }

        public IXmlServiceManager_10 ClientGetProxyServiceManager(string host, int port, ChannelSinkOptions options, int version)
        {
            // A host containing a backslash is rejected, with the host as the message, before any
            // URL is built.
            if (host.Contains("\\"))
            {
                throw new ArgumentException(host);
            }

            var url = GetServiceObjectUrl(host, port);

            IXmlServiceManager_10 object_o;
            // Only interface version 10 and above map onto IXmlServiceManager_10; any lower
            // version throws NotSupportedException.
            if (version >= 10)
            {
                // GetObject only builds a proxy; options travel as the remote channel data that
                // SecureClientChannelSinkProvider.CreateSink insists on.
                object_o = (IXmlServiceManager_10)Activator.GetObject(typeof(IXmlServiceManager_10), url, options);
            }
            else
            {
                throw new NotSupportedException("interface version: " + version);
            }
            return object_o;
        }

        public VersionQueryResult GetVersions(string host, int port, ChannelSinkOptions options)
        {
            VersionQueryResult vq;
            lock (Inst)
            {
                try
                {
                    var url = GetServiceObjectUrl(host, port);
                    var server = (IVersionedServiceManager)Activator.GetObject(typeof(IVersionedServiceManager), url, options);    // exception normally thrown later
                    // This is the first real remote call, so connection and channel failures
                    // surface here rather than at GetObject.
                    vq = server.GetVersions();
                }
                catch (Exception exception)
                {
                    // Only WebException and SecureRemotingException become a failed
                    // VersionQueryResult with FailReason Exception; every other exception is
                    // rethrown.
                    if (exception is WebException || exception is SecureRemotingException)
                        vq = new VersionQueryResult {Error = exception.Message, FailReason = ServiceFailReason.Exception};
                    else
                        throw;
                }
            }
            return vq;
        }
        public string GetServiceObjectUrl(string host, int port)
        {
            var url = port > 0 ? string.Format("http://{0}:{1}/ServiceManager", host, port) : string.Format("http://{0}/ServiceManager", host);
            return url;
        }
        public bool ValidateServiceUrl(MarshalByRefObject serviceManager, string host, int port)
        {
            if (serviceManager == null)
                return false;
            var url = GetServiceObjectUrl(host, port);
            var objectUri = RemotingServices.GetObjectUri(serviceManager);
            // Case-insensitive match of the expected URL against the proxy's object URI, so the
            // proxy counts as valid only for this exact host and port.
            var objectsEqual = string.Compare(url, objectUri, true) == 0;
            return objectsEqual;
        }

        public void CreateChannel(string host)
        {
            lock (Inst)
            {
                // Any channel already registered under this name is removed first, because
                // registering a second channel with the same name throws.
                CloseChannel(host);

                var sf = new System.Runtime.Remoting.Channels.SoapClientFormatterSinkProvider();
                // Outgoing calls are serialized to SOAP first and then passed to the secure sink.
                sf.Next = new SecureClientChannelSinkProvider();

                var channel = new HttpClientChannel(host, sf);
                ChannelServices.RegisterChannel(channel, false);
            }
        }

        private void CloseChannel(string host)
        {
            var channel = ChannelServices.GetChannel(host);
            if(channel != null)
                ChannelServices.UnregisterChannel(channel);
        }

    }

    internal class SecureClientChannelSinkProvider : IClientChannelSinkProvider
    {
        private IClientChannelSinkProvider _next;

        public SecureClientChannelSinkProvider()
        {
        }

        /// <summary>
        /// The downstream sink is built first, and a null from it aborts the chain with null. A
        /// missing or non-ChannelSinkOptions remoteChannelData throws ArgumentNullException.
        /// </summary>
        public IClientChannelSink CreateSink(IChannelSender channel, string url, Object remoteChannelData)
        {
            IClientChannelSink next_sink = null;
            if (_next != null)
            {
                if ((next_sink = _next.CreateSink(channel, url, remoteChannelData)) == null)
                    return null;
            }

            var c = remoteChannelData as ChannelSinkOptions;
            if (c == null)
                throw new ArgumentNullException("remoteChannelData");

            return new SecureClientChannelSink(next_sink, c);
        }

        public IClientChannelSinkProvider Next
        {
            get { return _next; }
            set { _next = value; }
        }
    }
}
