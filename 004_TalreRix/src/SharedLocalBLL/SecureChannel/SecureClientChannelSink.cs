using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    /// <summary>
    /// Client side of the secure channel: encrypts each serialized request with the provider of
    /// its ChannelSinkOptions (the key read from the server key file) and decrypts the response.
    /// A response that is not marked as encrypted is refused.
    /// </summary>
    internal class SecureClientChannelSink : BaseChannelSinkWithProperties, IClientChannelSink
    {
        private readonly IClientChannelSink _next;
        private readonly ChannelSinkOptions _options;

        public SecureClientChannelSink(IClientChannelSink next, ChannelSinkOptions options)
        {
            _next = next;
            _options = options;
        }

        public IClientChannelSink NextChannelSink
        {
            get { return _next; }
        }

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
            out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            Stream encryptedRequest = EncryptRequest(requestHeaders, requestStream);
            _next.ProcessMessage(msg, requestHeaders, encryptedRequest, out responseHeaders, out responseStream);
            responseStream = DecryptResponse(responseHeaders, responseStream);
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers,
            Stream stream)
        {
            Stream encryptedRequest = EncryptRequest(headers, stream);
            sinkStack.Push(this, null);
            _next.AsyncProcessRequest(sinkStack, msg, headers, encryptedRequest);
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state,
            ITransportHeaders headers, Stream stream)
        {
            sinkStack.AsyncProcessResponse(headers, DecryptResponse(headers, stream));
        }

        /// <summary>
        /// The whole request is encrypted at once, so no stream is handed out for it.
        /// </summary>
        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            return null;
        }

        private Stream EncryptRequest(ITransportHeaders headers, Stream stream)
        {
            SecureChannelHeaders.Set(headers, SecureTransaction.SendingEncryptedMessage);
            return CryptoHelper.GetEncryptedStream(stream, _options.Provider);
        }

        private Stream DecryptResponse(ITransportHeaders headers, Stream stream)
        {
            if (!SecureChannelHeaders.Is(headers, SecureTransaction.SendingEncryptedResult))
            {
                throw new SecureRemotingException("The response is not encrypted.");
            }
            return CryptoHelper.GetDecryptedStream(stream, _options.Provider);
        }
    }
}
