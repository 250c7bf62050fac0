// Stand-in for Microsoft.ApplicationBlocks.Logging.EventSinks.BaseSink, written from the callers in
// 004 Logging: the base of the logging block's sinks, built from its parameters and its source.
using System;
using System.Collections;

using Microsoft.EnterpriseInstrumentation;
using Microsoft.EnterpriseInstrumentation.EventSinks;

namespace Microsoft.ApplicationBlocks.Logging.EventSinks
{
	/// <summary>
	/// A sink of the logging block: Write hands the event to WriteToLog.
	/// </summary>
	public abstract class BaseSink : EventSink
	{
		protected BaseSink(IDictionary parameters, EventSource eventSource)
		{
		}

		public override void Write(object eventToRaise)
		{
			WriteToLog(eventToRaise);
		}

		/// <summary>
		/// Writes the values to the sink's log.
		/// </summary>
		public abstract void WriteToLog(params object[] list);
	}
}
