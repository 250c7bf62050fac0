/*
 * Puts a cookie on outgoing remoting calls: before forwarding each method-call message, it copies
 * the value stored under CookieConstants.COOKIE_STRING in the thread context storage into the
 * message's logical call context, so the value travels with the call. The synchronous and
 * asynchronous paths do the same step and then hand the message to the next message sink. Every
 * IClientChannelSink member throws RemotingException, so the object works only as a message sink
 * in the chain. The constructor keeps the next object only when it is an IMessageSink.
 */
using System;
using System.IO;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;
using System.Net;
using System.Collections;
using System.Runtime.Remoting.Contexts;
using Draverix.SystemFrameworks.Threading;

namespace Draverix.SystemFrameworks.Remoting.Cookie
{
	/// <summary>
	/// For setup a chain of IClientChannelSink, assign an IClientChannelSink or IClientChannelSinkProvider to the 
	/// IClientChannelSinkProvider.Next property of the previous sink or provider.
	/// </summary>
	public class CookieClientMessageSink : BaseChannelObjectWithProperties, IClientChannelSink, IMessageSink
	{
		/// <summary>
		/// Assigned only by the constructor; it stays null if the object passed there is not an
		/// IMessageSink.
		/// </summary>
		private IMessageSink _nextMsgSink ;
		#region IMessageSink Members
		public IMessageCtrl AsyncProcessMessage (IMessage msg, IMessageSink replySink)
		{
			// Only method-call messages get the cookie; any other message passes through
			// unchanged.
			if (msg as IMethodCallMessage !=null )
			{
				LogicalCallContext lcctx = (LogicalCallContext)msg.Properties["__CallContext"];
				// the cookie the client keeps in its thread context travels with the call
				lcctx.SetData(CookieConstants.COOKIE_STRING, ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread).Get(CookieConstants.COOKIE_STRING));
			}

			// The reply sink is passed on as given, so replies do not come back through this sink.
			return _nextMsgSink.AsyncProcessMessage (msg, replySink);
		}

		/// <summary>
		/// Same cookie step as the asynchronous path, but the call blocks and returns the reply
		/// message.
		/// </summary>
		public IMessage SyncProcessMessage (IMessage msg)
		{
			if (msg as IMethodCallMessage !=null )
			{
				LogicalCallContext lcctx = (LogicalCallContext)msg.Properties["__CallContext"];
				// the cookie the client keeps in its thread context travels with the call
				lcctx.SetData(CookieConstants.COOKIE_STRING, ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread).Get(CookieConstants.COOKIE_STRING));
			}

			return _nextMsgSink.SyncProcessMessage(msg);
		}
			
		/// <summary>
		/// The parameter is typed object, so the "as" check decides whether it is kept as the next
		/// sink.
		/// </summary>
		public CookieClientMessageSink (object next)
		{
			if (next as IMessageSink !=null  )
			{
				_nextMsgSink = (IMessageSink)next;
			}
		}
		public IMessageSink NextSink 
		{
			get	
			{
				return _nextMsgSink;
			}
		}
		#endregion

		#region IClientChannelSink Members
		
		/// <summary>
		/// Throws on every read, as do the other channel-sink members below.
		/// </summary>
		public IClientChannelSink NextChannelSink
		{
			get
			{
				throw new RemotingException("Wrong sequence.");
			}
		}
		public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream )
		{
			throw new RemotingException("Wrong sequence.");
		}
		public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, Object state, ITransportHeaders headers, Stream stream )
		{
			throw new RemotingException("Wrong sequence.");
		}
		public Stream GetRequestStream(IMessage msg, ITransportHeaders headers )
		{
			throw new RemotingException("Wrong sequence.");
		}
		public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream )
		{
			throw new RemotingException("Wrong sequence.");
		}
		#endregion
	}
}
