/*
 * Collects log messages per logger name in context storage that the queue gets from
 * ContextStorageFactory for the thread context type. The constructor looks for a SortedList under
 * one fixed key and creates and stores one when it is absent. Queues that get the same storage
 * therefore share one set of per-logger lists.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Threading;


namespace Draverix.SystemFrameworks.Logging
{
	public class LoggingQueue
	{

		#region class LogMessage
		
		class LogMessage
		{
			public DateTime DateTimeOfMessage;
			public object Message;

			public LogMessage(DateTime dateTimeOfMessage, object message)
			{
				DateTimeOfMessage = dateTimeOfMessage;
				Message = message;
			}
		}
		#endregion

		#region Efectiv variables
		private  SortedList messages;
		private static string LOGGING_KEY="LoggingKey";
		private IContextStorage contextStorage;
		#endregion
		
		#region Constructors
		public LoggingQueue()
		{
			contextStorage=ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread);
			object loggingManagerObject=contextStorage.Get(LOGGING_KEY);

			if (loggingManagerObject==null)
			{
				messages = new SortedList();
				contextStorage.Set(LOGGING_KEY,messages);
			}
			else
			{
				messages=(SortedList)loggingManagerObject;
			}
		}
		#endregion

		public void EnterMessage(string logger, object msg)
		{
			// Each message is stamped with the local time it was entered and appended to the
			// ArrayList for its logger, which is created on first use. The SortedList keeps logger
			// names in sorted order.
			LogMessage message=new LogMessage(DateTime.Now, msg);
			ArrayList loggerMessages=(ArrayList)messages[logger];
			if (loggerMessages==null)
			{
				loggerMessages=new ArrayList();
				messages.Add(logger, loggerMessages);
			}
			loggerMessages.Add(message);
		}
	}
}
