namespace Draverix.SystemFrameworks.Remoting
{
	/// <summary>
	/// Implement this interface if your class will be used by a SqInnerRemoter
	/// server as an object to remote.
	/// </summary>
	public interface IRunable
	{
		/// <summary>
		/// The argument is untyped; each implementer decides what type it expects.
		/// </summary>
		void Run( object o );
	}
}
