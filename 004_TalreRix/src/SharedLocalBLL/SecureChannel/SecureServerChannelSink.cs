/*
 * Server half of the secure remoting channel. Requests marked with the encrypted-message
 * transaction header are decrypted with the shared symmetric provider and handed to the next sink.
 * Completed responses are encrypted and marked as encrypted results. SecureChannelHeaders writes
 * and checks that marker; the client sink uses the same two values in the opposite roles. The sink
 * pushes itself on the stack before forwarding the request, and pops itself again when the reply
 * is synchronous or one-way.
 */
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;

namespace TalreRix.SharedLocalBLL.SecureChannel
{
    /// <summary>
    /// Server side of the secure channel: decrypts each request with the key of the server key
    /// file before it is deserialized, and encrypts the response. A request that is not marked
    /// as encrypted is refused.
    /// </summary>
    internal class SecureServerChannelSink : BaseChannelSinkWithProperties, IServerChannelSink
    {
        private readonly IServerChannelSink _next;
        private readonly SymmetricAlgorithm _provider;

        public SecureServerChannelSink(IServerChannelSink next, SymmetricAlgorithm provider)
        {
            _next = next;
            _provider = provider;
        }

        public IServerChannelSink NextChannelSink
        {
            get { return _next; }
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg,
            ITransportHeaders requestHeaders, Stream requestStream,
            out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            // The marker is checked before decrypting, so an unmarked request throws rather than
            // being fed to the decryptor.
            if (!SecureChannelHeaders.Is(requestHeaders, SecureTransaction.SendingEncryptedMessage))
            {
                throw new SecureRemotingException("The request is not encrypted.");
            }
            Stream decryptedRequest = CryptoHelper.GetDecryptedStream(requestStream, _provider);

            // Being on the stack lets an asynchronous reply come back through
            // AsyncProcessResponse, where it is encrypted.
            sinkStack.Push(this, null);
            ServerProcessing processing = _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, decryptedRequest,
                out responseMsg, out responseHeaders, out responseStream);

            // For Async the sink stays on the stack and the response is encrypted later in
            // AsyncProcessResponse; OneWay has no response to encrypt.
            switch (processing)
            {
                case ServerProcessing.Complete:
                    sinkStack.Pop(this);
                    EncryptResponse(ref responseHeaders, ref responseStream);
                    break;
                case ServerProcessing.OneWay:
                    sinkStack.Pop(this);
                    break;
            }
            return processing;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg,
            ITransportHeaders headers, Stream stream)
        {
            EncryptResponse(ref headers, ref stream);
            sinkStack.AsyncProcessResponse(msg, headers, stream);
        }

        /// <summary>
        /// The whole response is encrypted at once, so no stream is handed out for it.
        /// </summary>
        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg,
            ITransportHeaders headers)
        {
            return null;
        }

        private void EncryptResponse(ref ITransportHeaders headers, ref Stream stream)
        {
            // The next sink may return no headers, so a new set is made to hold the result marker.
            if (headers == null)
            {
                headers = new TransportHeaders();
            }
            // Encrypts from the stream's current position to its end and returns a new stream
            // positioned at its start.
            stream = CryptoHelper.GetEncryptedStream(stream, _provider);
            SecureChannelHeaders.Set(headers, SecureTransaction.SendingEncryptedResult);
        }
    }

    /// <summary>
    /// The transaction header that marks a message of the secure channel.
    /// </summary>
    internal static class SecureChannelHeaders
    {
        public static void Set(ITransportHeaders headers, SecureTransaction transaction)
        {
            headers[CommonHeaders.Transaction] = transaction.ToString();
        }

        public static bool Is(ITransportHeaders headers, SecureTransaction transaction)
        {
            // Compares the enum's name as text; missing headers or a header value that is not a
            // string give false.
            return headers != null && transaction.ToString().Equals(headers[CommonHeaders.Transaction] as string);
        }
    }
}
