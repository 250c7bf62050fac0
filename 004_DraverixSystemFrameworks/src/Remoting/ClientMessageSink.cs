/*
 * A client-side remoting message sink that forwards messages to the next sink in the chain.
 * Synchronous calls are logged and passed to the static BeforeCall and AfterCall subscribers
 * before and after forwarding. Asynchronous calls are forwarded without them, and the channel-sink
 * members throw RemotingException.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Draverix.SystemFrameworks.Remoting
{
	public class ClientMessageSink :
										BaseChannelObjectWithProperties ,
										IClientChannelSink ,
										IChannelSinkBase ,
										IMessageSink
	{
		/// <summary>
		/// The events are static, so one subscription applies to calls through every instance of
		/// this sink.
		/// </summary>
		public static event  BeforeInterceptor BeforeCall;
		public static event  AfterInterceptor AfterCall;

		private          IMessageSink _nextMsgSink;

		public IMessageCtrl AsyncProcessMessage( IMessage msg , IMessageSink replySink )
		{
			SinkTracer.TraceMyName("Enter");
			// Asynchronous messages skip BeforeCall and AfterCall entirely.
			IMessageCtrl retCtrl = _nextMsgSink.AsyncProcessMessage( msg , replySink );
			SinkTracer.TraceMyName("Exit");
			return retCtrl;
		}

		public IMessage SyncProcessMessage( IMessage msg )
		{
			SinkTracer.TraceMyName("Enter");
			/////////////////////////////////////////////////////
			IMethodCallMessage invocation = (IMethodCallMessage)msg;

			// The placeholders are used out of order: {1} is the method, {3} the first parameter's
			// name and {2} the type. A call to Save(order) therefore reads "Save(order...) : "
			// followed by the type name.
			const string msgX = "-------CLIENTMESSAGESINK OBJECT({0}): {1}({3}...) : {2} --------";
			Debug.WriteLine( String.Format(msgX,
				this.GetHashCode() ,
				invocation.MethodName ,
				invocation.TypeName ,								
				(invocation.ArgCount > 0 )?invocation.GetArgName(0):String.Empty
				)
				);
					
			/////////////////////////////////////////////////////

			if( BeforeCall != null  )
			{
				// An exception from a BeforeCall handler propagates before the message is
				// forwarded, so the call is not made.
				BeforeCall( invocation );
			}

			IMethodReturnMessage retMsg = (IMethodReturnMessage) _nextMsgSink.SyncProcessMessage( msg );

			if( AfterCall != null)
			{
				AfterCall( invocation , retMsg );
			}
			
			SinkTracer.TraceMyName("Exit");
			return retMsg;
		}

		// ---------------------- Constructors -----------------

		public ClientMessageSink( object next )
		{
			SinkTracer.TraceMyName("Enter");
			// Any object that is not an IMessageSink leaves _nextMsgSink null, and the process
			// methods then fail when they try to forward.
			if( next as IMessageSink != null )
			{
				_nextMsgSink       = (IMessageSink)next;
			}
			SinkTracer.TraceMyName("Exit");
		}


		#region Neimplementate

		public IMessageSink NextSink
		{
			get
			{
				SinkTracer.TraceMyName();
				return _nextMsgSink;
			}
		}
		public IClientChannelSink NextChannelSink
		{
			get
			{
				SinkTracer.TraceMyName();
				throw new RemotingException("Wrong sequence.");
			}
		}

		public void AsyncProcessRequest(
			IClientChannelSinkStack sinkStack,
			IMessage msg,
			ITransportHeaders headers,
			System.IO.Stream stream
			) 
		{
			throw new RemotingException("Wrong sequence.");
		}

		public void AsyncProcessResponse(
			IClientResponseChannelSinkStack sinkStack,
			object state,
			ITransportHeaders headers,
			System.IO.Stream stream
			) 
		{
			throw new RemotingException("Wrong sequence.");
		}

		public System.IO.Stream GetRequestStream(
			IMessage msg,
			ITransportHeaders headers
			)
		{
			throw new RemotingException("Wrong sequence.");
		}

		public void ProcessMessage(
			IMessage msg,
			ITransportHeaders requestHeaders,
			System.IO.Stream requestStream,
			out ITransportHeaders responseHeaders,
			out System.IO.Stream responseStream) 
		{
			throw new RemotingException("Wrong sequence.");
		}
		#endregion      
	} 

}
