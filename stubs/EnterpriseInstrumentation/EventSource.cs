// Stand-in for Microsoft.EnterpriseInstrumentation.EventSource, written from the callers in
// 004 Logging, which only hand it on to their sinks.
using System;

namespace Microsoft.EnterpriseInstrumentation
{
	/// <summary>
	/// A named source of events.
	/// </summary>
	public class EventSource
	{
		private string name;

		public EventSource(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}
	}
}
