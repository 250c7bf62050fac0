using System;

namespace Draverix.SystemFrameworks.Threading
{
	/// <summary>
	/// Persistence of the IDbTransaction object can be achieved using this interface.
	/// The interface purpose is to provide the DbContext to all layer of an distributed application.
	/// Usage of this interface is justified when further caching mechanisms need to be plugged in, e.g. HttpContext, RemotingContext.
	/// </summary>
	public interface IContextStorage : IDisposable
	{
		/// <summary>
		/// Values are stored as object, so callers cast what Get returns. Implementations are
		/// IDisposable, and their owner must dispose them.
		/// </summary>
		object Get( string keyName );
		void Set( string keyName, object objToStore );
		bool ContainsKey( string keyName );
	}
}
