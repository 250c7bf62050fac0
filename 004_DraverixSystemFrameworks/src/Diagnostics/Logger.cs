namespace Draverix.SystemFrameworks.Diagnostics
{
	/// <summary>
	/// Summary description for Logger.
	/// </summary>
	public class Logger
	{
		public Logger()
		{
		}

		/// <summary>
		/// Does nothing; calls have no effect.
		/// </summary>
		public static void Log(string str) {
		}

	}
}
