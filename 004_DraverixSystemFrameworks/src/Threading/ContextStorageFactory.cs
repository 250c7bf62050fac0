using System;

namespace Draverix.SystemFrameworks.Threading
{
	/// <summary>
	/// Summary description for ContextStorageFactory.
	/// </summary>
	public class ContextStorageFactory
	{
		public enum ContextType { Thread, LogicalContext, Application };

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
