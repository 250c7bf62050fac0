/*
 * Wraps another logging sink so that events are handed to the shared LogQueue instead of being
 * written by the caller. The constructor creates the wrapped sink from a type name in the
 * parameters, and Write enqueues each event together with that sink. A static count of live
 * instances lets the last one disposed stop the queue.
 */
using System;
using System.Collections;
using System.Threading;
using Microsoft.EnterpriseInstrumentation;
using Microsoft.ApplicationBlocks.Logging.EventSinks;

using Draverix.SystemFrameworks.Logging;


namespace Draverix.SystemFrameworks.Logging
{
	/// <summary>
	/// Summary description for AsyncEventSink.
	/// </summary>
	public class AsyncEventSink : BaseSink
	{
		public const string WrappedSinkTypeKey    = "wrappedSinkType";

    private static int sinkCount = 0;

    private BaseSink wrappedSink ;

    public AsyncEventSink (IDictionary parameters, EventSource eventSource): base(null,null)
		{
			// The value must be a type name that Type.GetType can resolve, such as a
			// namespace-qualified name followed by its assembly.
			string sinkTypeName = (string) parameters[WrappedSinkTypeKey];
			Type sinkType;
            if (sinkTypeName == null || 
				sinkTypeName.Length == 0 ||
				 (sinkType = Type.GetType(sinkTypeName)) == null)
			{
                throw new ArgumentException("The type of the wrapped sink is invalid (the format is \"NamespaceQualifiedTypeName, FullAssemblyName\").", "parameters[\"sinkType\"]");            
			}

			// The key is removed before the same dictionary goes to the wrapped sink's
			// constructor, which must take an IDictionary and an EventSource.
			parameters.Remove(WrappedSinkTypeKey);

			this.wrappedSink = ((BaseSink) Activator.CreateInstance(sinkType, new object[] {parameters, eventSource}));

      //incrementam variabila private static int sinkCount = 0;
      Interlocked.Increment(ref sinkCount);


    } //end AsyncEventSink

    public override void Write( object eventRaised )
		{
			LogQueue.Instance.Enqueue(new LogQueueItem(this.wrappedSink, eventRaised));

    } //end Write
		
    public override void WriteToLog (params object[] list)
		{
			throw new NotSupportedException("AsyncEventSink.WriteToLog should never be called. The method of the wrapped sink should be called instead.");

    } //end WriteToLog
		
    protected override void Dispose(bool disposing)
		{
			try
			{
        // Interlocked keeps the count right when sinks are created and disposed on different
        // threads.
        if (Interlocked.Decrement(ref sinkCount) == 0)
        {
          LogQueue.Instance.Kill();
        }
        
        if (disposing)
					((Microsoft.EnterpriseInstrumentation.EventSinks.EventSink) this.wrappedSink).Dispose();
				
      }
			finally
			{
        base.Dispose(disposing);
			}

    } //end Dispose

  } //end class AsyncEventSink

}
