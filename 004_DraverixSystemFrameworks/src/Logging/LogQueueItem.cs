using Microsoft.ApplicationBlocks.Logging.EventSinks ; // for BaseSink

namespace Draverix.SystemFrameworks.Logging
{
	/// <summary>
	/// Summary description for LogQueueItem.
	/// </summary>
	public class LogQueueItem
	{
		/// <summary>
		/// Pairs an event with its target sink, so one queue can serve many sinks.
		/// </summary>
		public readonly BaseSink Sink;
		public readonly object Event;

		public LogQueueItem(BaseSink sink, object eventRaised)
		{
			this.Event = eventRaised;
			this.Sink = sink;
		}
	}
}
