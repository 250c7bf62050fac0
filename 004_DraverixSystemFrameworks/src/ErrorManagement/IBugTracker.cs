using System.Collections.Specialized;

namespace Draverix.SystemFrameworks.ErrorManagement
{
	/// <summary>
	/// Receives error reports sent via remoting.
	/// </summary>
	public interface IBugTracker
	{
		/// <summary>
		/// Called through a remoting proxy. The error text is the log tail, and additionalValues
		/// may be null.
		/// </summary>
		void Report(string error, NameValueCollection additionalValues );
	}
}
