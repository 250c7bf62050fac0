/*
 * Writes the calling method's declaring type and name, plus an optional message, to Trace; the
 * Conditional attribute drops the calls when DEBUG is not defined.
 */
namespace Draverix.SystemFrameworks.Remoting
{
	using System.Diagnostics;

	public class SinkTracer
	{
		[Conditional("DEBUG")]
		public static void TraceMyName()
		{
			StackTrace st = new StackTrace();
			// Frame 1 is the caller; frame 0 is TraceMyName itself.
			StackFrame sf = st.GetFrame(1);
			Trace.WriteLine("==>"+sf.GetMethod().DeclaringType.ToString() + "."+sf.GetMethod().Name);
		}

		[Conditional("DEBUG")]
		public static void TraceMyName(string message)
		{
			StackTrace st = new StackTrace();
			StackFrame sf = st.GetFrame(1);
			Trace.WriteLine("==>"+sf.GetMethod().DeclaringType.ToString() + "."+sf.GetMethod().Name + "==>"+message);
		}
	}
}
