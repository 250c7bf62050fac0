/*
 * Registers an HTTP server channel and an HTTP client channel on a free loopback port, each chain
 * holding the project's cookie sink and Before/After sink, then calls a SingleCall server object
 * through a proxy from RemotingCreatorHelper. The cookie set in the client thread's context
 * storage must reach the server object, which returns its "utilizator" entry. Interceptor handlers
 * record each stage in a shared list to check their order. SerializableHelper is then checked by
 * round trips and against a plain BinaryFormatter stream.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Messaging;

using Draverix.SystemFrameworks.Remoting;
using Draverix.SystemFrameworks.Remoting.Cookie;
using Draverix.SystemFrameworks.Threading;
using Draverix.Tests.SystemFrameworks.BusinessFacade;
using Xunit;

namespace Draverix.Tests.SystemFrameworks.BusinessFacade
{
	/// <summary>
	/// A BusinessFacade type of this assembly, which the section CommonAsm lists.
	/// </summary>
	public interface ICookieReader
	{
		string CineSunt();
	}
}

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J34: the cookie sinks, the Before/After sinks and RemotingCreatorHelper over an HTTP channel
	/// on loopback; SerializableHelper.
	/// </summary>
	public class RemotingTests
	{
		/// <summary>
		/// The server object: it answers with what the client's cookie holds.
		/// </summary>
		public class CookieReader : MarshalByRefObject, ICookieReader
		{
			public string CineSunt()
			{
				// The cast to string means a missing "utilizator" entry comes back as null, and
				// the expected "ion" fails the assertion.
				return (string) ServerCookie.GetCookie()["utilizator"];
			}
		}

		/// <summary>
		/// The list is synchronized because the client-side and server-side handlers may run on
		/// different threads.
		/// </summary>
		private ArrayList calls = ArrayList.Synchronized(new ArrayList());

		private void OnClientBefore(IMethodCallMessage requestMessage)
		{
			Record("client before", requestMessage);
		}

		private void OnClientAfter(IMethodCallMessage requestMessage, IMethodReturnMessage returnMessage)
		{
			Record("client after " + returnMessage.ReturnValue, requestMessage);
		}

		private void OnServerBefore(IMethodCallMessage requestMessage)
		{
			Record("server before", requestMessage);
		}

		private void OnServerAfter(IMethodCallMessage requestMessage, IMethodReturnMessage returnMessage)
		{
			Record("server after " + returnMessage.ReturnValue, requestMessage);
		}

		private void Record(string what, IMethodCallMessage requestMessage)
		{
			// The sink events are static and see every call through the sinks, so only CineSunt
			// calls are recorded.
			if (requestMessage.MethodName == "CineSunt")
			{
				calls.Add(what);
			}
		}

		[Fact]
		public void ServerReadsTheClientsCookieThroughTheProjectSinks()
		{
			// Binding port 0 lets the system pick a free port. The probe is stopped before the
			// channel binds that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();

			Hashtable serverProperties = new Hashtable();
			serverProperties["name"] = "J34Server";
			serverProperties["port"] = port;
			serverProperties["bindTo"] = "127.0.0.1";
			// The server chain runs in this order: the binary formatter, then the cookie sink,
			// then the Before/After sink.
			BinaryServerFormatterSinkProvider serverSinks = new BinaryServerFormatterSinkProvider();
			serverSinks.Next = new CookieServerChannelSinkProvider(null, null);
			serverSinks.Next.Next = new ServerChannelSinkProvider(null, null);
			HttpServerChannel server = new HttpServerChannel(serverProperties, serverSinks);

			Hashtable clientProperties = new Hashtable();
			clientProperties["name"] = "J34Client";
			// A higher priority makes remoting prefer this client channel over others already
			// registered.
			clientProperties["priority"] = 100;
			// The client chain puts the message sinks ahead of the formatter, so they see the call
			// before it is serialized.
			CookieClientMessageSinkProvider clientSinks = new CookieClientMessageSinkProvider(null, null);
			clientSinks.Next = new ClientMessageSinkProvider(null, null);
			clientSinks.Next.Next = new BinaryClientFormatterSinkProvider();
			HttpClientChannel client = new HttpClientChannel(clientProperties, clientSinks);

			ChannelServices.RegisterChannel(server, false);
			ChannelServices.RegisterChannel(client, false);
			// With SingleCall, each call gets a new CookieReader.
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(CookieReader), "CookieReader", WellKnownObjectMode.SingleCall);
			// These are static events, so the finally block removes the handlers again.
			ClientMessageSink.BeforeCall += new BeforeInterceptor(OnClientBefore);
			ClientMessageSink.AfterCall += new AfterInterceptor(OnClientAfter);
			ServerChannelSink.BeforeCall += new BeforeInterceptor(OnServerBefore);
			ServerChannelSink.AfterCall += new AfterInterceptor(OnServerAfter);
			IContextStorage storage = ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread);
			try
			{
				RemotingCreatorHelper.RemoteServerName = "127.0.0.1";
				RemotingCreatorHelper.RemoteServerPort = port;
				ICookieReader reader = (ICookieReader) RemotingCreatorHelper.GetObject(typeof(ICookieReader));

				Hashtable cookie = new Hashtable();
				cookie["utilizator"] = "ion";
				// The cookie is set after the proxy is created and before the call, because the
				// sink reads it when the call is made.
				storage.Set(CookieConstants.COOKIE_STRING, cookie);
				Assert.Equal("ion", reader.CineSunt());
				// The four stages nest: each client handler surrounds both server handlers, and
				// each After handler sees the return value "ion".
				Assert.Equal(new object[] { "client before", "server before", "server after ion", "client after ion" }, calls.ToArray());
			}
			finally
			{
				storage.Dispose();
				ClientMessageSink.BeforeCall -= new BeforeInterceptor(OnClientBefore);
				ClientMessageSink.AfterCall -= new AfterInterceptor(OnClientAfter);
				ServerChannelSink.BeforeCall -= new BeforeInterceptor(OnServerBefore);
				ServerChannelSink.AfterCall -= new AfterInterceptor(OnServerAfter);
				// Unregistering frees the port and the channel names for later tests.
				ChannelServices.UnregisterChannel(client);
				ChannelServices.UnregisterChannel(server);
			}

			Hashtable state = new Hashtable();
			state["Zile"] = 30;
			Assert.Equal(30, ((Hashtable) SerializableHelper.BinaryDeserialize(SerializableHelper.BinarySerialize(state)))["Zile"]);
			Assert.Equal(30, ((Hashtable) SerializableHelper.SoapDeserialize(SerializableHelper.SoapSerialize(state)))["Zile"]);
		}

		/// <summary>
		/// Fault: the stream's whole buffer was returned, with its unused tail.
		/// </summary>
		[Fact]
		public void BinarySerializeGivesOnlyTheData()
		{
			MemoryStream stream = new MemoryStream();
			SerializableHelper.GetBinaryFormatter().Serialize(stream, "J34");
			// ToArray gives only the bytes written, without the buffer's unused capacity.
			Assert.Equal(stream.ToArray(), SerializableHelper.BinarySerialize("J34"));
		}
	}
}
