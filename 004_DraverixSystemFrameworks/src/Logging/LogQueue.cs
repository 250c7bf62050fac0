using Microsoft.EnterpriseInstrumentation;
using Microsoft.EnterpriseInstrumentation.EventSinks;
using Draverix.SystemFrameworks.Threading;

namespace Draverix.SystemFrameworks.Logging
{
	/// <summary>
	/// <para>Queue for handling logging requests</para>
	/// </summary>
    public class LogQueue : GenericQueue
    {
        /// <summary>
        /// Singleton Pattern
        /// </summary>
        public static readonly LogQueue Instance = new LogQueue();

        /// <summary>
        /// Private Constructor
        /// </summary>
        private LogQueue() : base("LogQueue", true)
        {}

        /// <summary>
        /// Called when the processing thread dequeues an request item
        /// </summary>
		/// <param name="item">item to be processed</param>
        protected override void ProcessQueueItem(object item)
        {
            // Only LogQueueItem objects may be enqueued; any other item, or a Sink that is not an
            // EventSink, throws InvalidCastException on the processing thread.
            LogQueueItem messageItem = (LogQueueItem) item;
            Microsoft.EnterpriseInstrumentation.EventSinks.EventSink sink = ((EventSink)messageItem.Sink);
            sink.Write(messageItem.Event);
        }
    }
}
