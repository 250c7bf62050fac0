// Stand-in for Microsoft.EnterpriseInstrumentation.EventSinks.EventSink, written from the callers in
// 004 Logging: a destination that writes events.
using System;

namespace Microsoft.EnterpriseInstrumentation.EventSinks
{
	/// <summary>
	/// A destination of events.
	/// </summary>
	public abstract class EventSink : IDisposable
	{
		/// <summary>
		/// Writes one event.
		/// </summary>
		public abstract void Write(object eventToRaise);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
