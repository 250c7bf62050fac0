using System;

namespace Draverix.SystemFrameworks.Threading
{
	/// <summary>
	/// Summary description for ContextStorageFactory.
	/// </summary>
	public class ContextStorageFactory
	{
		/// <summary>
		/// LogicalCallContext names the storage that the data access context uses: the thread's own.
		/// </summary>
		public enum ContextType { Thread, LogicalContext, Application, LogicalCallContext = Thread };

		public static IContextStorage GetContext(ContextType contextType)
		{
			// Only thread storage is available; the other context types throw.
			switch (contextType)
			{
				case ContextType.Thread   : return new ThreadLocalContextStorage();
				default : throw new NotImplementedException();
			}
		}
	}
}
