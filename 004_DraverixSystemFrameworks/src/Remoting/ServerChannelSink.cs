/*
 * A remoting server channel sink that hands each incoming call to the next sink in the chain.
 * Around that call it raises the static BeforeCall and AfterCall events. If a process-wide
 * interceptor delegate has been set, the call goes to that delegate instead of straight to the
 * next sink. The events and the interceptor are static, so they apply to every instance of this
 * sink. The asynchronous response and response-stream members only trace.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.IO;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Lifetime;

namespace Draverix.SystemFrameworks.Remoting
{
	public class ServerChannelSink : BaseChannelObjectWithProperties, IServerChannelSink
	{
		public static event BeforeInterceptor BeforeCall;
		public static event AfterInterceptor AfterCall;
		public delegate ServerProcessing ServerMessageInterceptor(
			IServerChannelSink callee,
			IServerChannelSinkStack sinkStack,
			IMessage requestMsg,  
			ITransportHeaders requestHeaders,  
			Stream requestStream,
			out IMessage responseMsg,
			out ITransportHeaders responseHeaders,
			out Stream responseStream);
	
		private IServerChannelSink _next;

		private static ServerMessageInterceptor interceptor;

		/// <summary>
		/// Once a non-null interceptor is stored, any later call throws ArgumentException. Passing
		/// null leaves the slot open, so a later call can still set it.
		/// </summary>
		public static void SetInterceptor(ServerMessageInterceptor anInterceptor)
		{
			if (interceptor != null)
			{
				throw new ArgumentException("Interceptor is already set");
			}
			interceptor = anInterceptor;
		}

		public ServerChannelSink(IServerChannelSink next)
		{
			SinkTracer.TraceMyName("Enter");
			_next = next;
			SinkTracer.TraceMyName("Exit");
		}

		public void AsyncProcessResponse(
			IServerResponseChannelSinkStack sinkStack,
			Object state,
			IMessage msg,
			ITransportHeaders headers,
			Stream stream)
		{
			SinkTracer.TraceMyName("Enter");
		}
	
	
		public Stream GetResponseStream(
			IServerResponseChannelSinkStack sinkStack,
			Object state,
			IMessage msg,
			ITransportHeaders headers)
		{
			SinkTracer.TraceMyName("Enter");

			return null;
		}


		public ServerProcessing ProcessMessage(
			IServerChannelSinkStack sinkStack,
			IMessage requestMsg,  
			ITransportHeaders requestHeaders,  
			Stream requestStream,
			out IMessage responseMsg,
			out ITransportHeaders responseHeaders,
			out Stream responseStream) 
		{
			SinkTracer.TraceMyName("Enter");
			
			// The placeholders are filled as follows: {0} is the sink's hash code, {1} the method
			// name, {2} the type name, and {3} the first argument name, or empty when the call has
			// no arguments.
			string debugString = "-------SERVERMESSAGESINK OBJECT({0}): {1}({3}...) : {2} --------";
			Debug.WriteLine(string.Format(debugString,
				this.GetHashCode(),
			((IMethodCallMessage) requestMsg).MethodName,((IMethodCallMessage) requestMsg).TypeName,(((IMethodCallMessage) requestMsg).ArgCount > 0)?((IMethodCallMessage) requestMsg).GetArgName(0):string.Empty));
			

			// requestMsg must be an IMethodCallMessage; any other message makes this cast throw
			// InvalidCastException.
			IMethodCallMessage message = (IMethodCallMessage) requestMsg;
			
			if (BeforeCall !=null)
			{
				BeforeCall(message);
			}
			ServerProcessing ret;

			if (interceptor != null)
			{
				// The interceptor receives _next and must itself call it, or otherwise produce the
				// return value and fill all three out parameters.
				ret = interceptor(_next, sinkStack, requestMsg, requestHeaders, requestStream,
					out responseMsg, out responseHeaders, out responseStream);
			}
			else
			{
				ret = _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream,
					out responseMsg, out responseHeaders, out responseStream);
			}
			if (AfterCall!=null)
			{
				// AfterCall receives the response cast to IMethodReturnMessage, after the next
				// sink or the interceptor has returned.
				AfterCall(message,(IMethodReturnMessage) responseMsg);
			}
			SinkTracer.TraceMyName("Exit");
			return ret;
		}

		// Returns the next sink in the sink chain;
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
	}
}
