/*
 * A server channel sink that copies a cookie value from the incoming message's logical call
 * context into thread context storage while the rest of the chain processes a method call. Other
 * kinds of message are passed to the next sink untouched, and the response side adds nothing.
 */
using System.Runtime.Remoting.Messaging; // LogicalCallContext
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;

namespace Draverix.SystemFrameworks.Remoting.Cookie
{
	public class CookieServerChannelSink : BaseChannelObjectWithProperties, IServerChannelSink 
	{
		// channel sinks
		private IServerChannelSink _next;

		public CookieServerChannelSink(IServerChannelSink next)
		{
			_next = next;
		}
		

		#region IServerChannelSink Members

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, System.IO.Stream stream)
		{
		}

		public System.IO.Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
		{
			return null;
		}

		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, 
			ITransportHeaders requestHeaders, System.IO.Stream requestStream, 
			out IMessage responseMsg, out ITransportHeaders responseHeaders, out System.IO.Stream responseStream)
		{
			// Move the contents of the LogicalCallContext onto the thread
			LogicalCallContext callContext =
				(LogicalCallContext)requestMsg.Properties["__CallContext"];
			// The cookie stays null when the message has no call context or the context has no
			// cookie entry; a method call then still gets null stored.
			object cookie = null;
			if (callContext != null && callContext.GetData(CookieConstants.COOKIE_STRING) != null)
			{
				// Get the cookie and store it on the thread
				cookie = callContext.GetData(CookieConstants.COOKIE_STRING);
			}

			ServerProcessing serverProcessing;
			if (requestMsg is MethodCall)
			{
				// The value is set before the next sink runs, and the storage is disposed when
				// that sink returns or throws.
				using (Draverix.SystemFrameworks.Threading.IContextStorage storage = Draverix.SystemFrameworks.Threading.ContextStorageFactory.GetContext(Draverix.SystemFrameworks.Threading.ContextStorageFactory.ContextType.Thread))
				{
					storage.Set(CookieConstants.COOKIE_STRING, cookie);
					serverProcessing = _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
				}
			}
			else
			{
				serverProcessing = _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
			}

			return serverProcessing;
		}

		/// <summary>
		/// The setter lets the chain replace the next sink after construction.
		/// </summary>
		public IServerChannelSink NextChannelSink
		{
			get
			{
				return _next;
			}
			set
			{
				_next = value;
			}
		}
		#endregion
	}
}
