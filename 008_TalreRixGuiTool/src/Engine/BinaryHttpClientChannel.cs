using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Messaging;

namespace TalreRix.GuiTool.Engine
{
	/// <summary>
	/// The client channel the GUI calls the agent through: HTTP with the binary formatter, which
	/// the agent's HttpChannel accepts. Mono's SOAP formatter can't read the dates inside the
	/// agent's results, and its binary formatter sink leaves each HTTP response open, so a sink
	/// after it reads the response through and closes it.
	/// </summary>
	internal class BinaryHttpClientChannel : IClientChannelSinkProvider
	{
		private static readonly object Synchronizer = new object();
		private static bool _Registered;

		public IClientChannelSinkProvider Next { get; set; }

		public static void Register()
		{
			lock (Synchronizer)
			{
				if (_Registered)
					return;
				var properties = new Hashtable();
				properties["name"] = "GuiToolHttpClient";
				var formatter = new BinaryClientFormatterSinkProvider { Next = new BinaryHttpClientChannel() };
				ChannelServices.RegisterChannel(new HttpClientChannel(properties, formatter), false);
				_Registered = true;
			}
		}

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			return new ResponseClosingSink(Next.CreateSink(channel, url, remoteChannelData));
		}

		private class ResponseClosingSink : IClientChannelSink
		{
			private readonly IClientChannelSink _Next;

			public ResponseClosingSink(IClientChannelSink next)
			{
				_Next = next;
			}

			public IClientChannelSink NextChannelSink { get { return _Next; } }

			public IDictionary Properties { get { return _Next.Properties; } }

			public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
			{
				Stream response;
				_Next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out response);
				var copy = new MemoryStream();
				using (response)
					response.CopyTo(copy);
				copy.Position = 0;
				responseStream = copy;
			}

			public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
			{
				_Next.AsyncProcessRequest(sinkStack, msg, headers, stream);
			}

			public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
			{
				sinkStack.AsyncProcessResponse(headers, stream);
			}

			public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
			{
				return _Next.GetRequestStream(msg, headers);
			}
		}
	}
}
