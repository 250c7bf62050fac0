using System;
using System.Collections;
using System.Threading;

using Microsoft.ApplicationBlocks.Logging.EventSinks;
using Microsoft.EnterpriseInstrumentation;

using Draverix.SystemFrameworks.Logging;
using Draverix.SystemFrameworks.Threading;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J38: AsyncEventSink hands the events of an Enterprise Instrumentation source to the sink it
	/// wraps, on the LogQueue thread (stand-in types in stubs/EnterpriseInstrumentation); LoggingQueue
	/// keeps the messages of each logger in the thread's context.
	/// </summary>
	public class LoggingTests
	{
		/// <summary>
		/// A sink of the logging block, named in the parameters of AsyncEventSink: it keeps what it
		/// writes and on which thread.
		/// </summary>
		public class SinkScris : BaseSink
		{
			public static ArrayList Scrise = ArrayList.Synchronized(new ArrayList());
			public static ManualResetEvent Gata = new ManualResetEvent(false);

			public SinkScris(IDictionary parameters, EventSource eventSource)
				: base(parameters, eventSource)
			{
			}

			public override void WriteToLog(params object[] list)
			{
				Scrise.Add(list[0] + " " + Thread.CurrentThread.Name);
				if ("ultimul".Equals(list[0]))
				{
					Gata.Set();
				}
			}
		}

		[Fact]
		public void EventsAreWrittenOnTheQueueAndMessagesKeptPerLogger()
		{
			Hashtable parameters = new Hashtable();
			parameters[AsyncEventSink.WrappedSinkTypeKey] = typeof(SinkScris).AssemblyQualifiedName;
			AsyncEventSink sink = new AsyncEventSink(parameters, new EventSource("Draverix"));
			sink.Write("primul");
			sink.Write("ultimul");
			Assert.True(SinkScris.Gata.WaitOne(5000));
			Assert.Equal(new object[] { "primul LogQueue - 0", "ultimul LogQueue - 0" }, SinkScris.Scrise.ToArray());
			sink.Dispose();

			SortedList messages = LoggedOnAThread("Alerter", "Email");
			Assert.Equal(new object[] { "Alerter", "Email" }, new ArrayList(messages.Keys).ToArray());
		}

		/// <summary>
		/// Fault: EnterMessage stored the bare message under the logger's name, without its time, and a
		/// second message of the same logger threw on the duplicate name.
		/// </summary>
		[Fact]
		public void LoggingQueueKeepsEveryTimedMessageOfALogger()
		{
			DateTime before = DateTime.Now;
			ArrayList alerter = (ArrayList) LoggedOnAThread("Alerter", "Alerter")["Alerter"];
			Assert.Equal(2, alerter.Count);
			Assert.Equal("mesaj 2", alerter[1].GetType().GetField("Message").GetValue(alerter[1]));
			Assert.True((DateTime) alerter[0].GetType().GetField("DateTimeOfMessage").GetValue(alerter[0]) >= before);
		}

		/// <summary>
		/// Each logger enters a message through its own LoggingQueue, on a thread of its own; gives what
		/// that thread's context holds.
		/// </summary>
		private static SortedList LoggedOnAThread(params string[] loggers)
		{
			SortedList messages = null;
			Exception failure = null;
			Thread thread = new Thread(delegate()
			{
				try
				{
					for (int i = 0; i < loggers.Length; i++)
					{
						new LoggingQueue().EnterMessage(loggers[i], "mesaj " + (i + 1));
					}
					messages = (SortedList) ContextStorageFactory.GetContext(ContextStorageFactory.ContextType.Thread).Get("LoggingKey");
				}
				catch (Exception exception)
				{
					failure = exception;
				}
			});
			thread.Start();
			thread.Join();
			Assert.Null(failure);
			return messages;
		}
	}
}
