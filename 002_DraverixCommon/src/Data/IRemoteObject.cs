namespace Draverix.Common.Data
{
	/// <summary>
	/// Marks the manager interfaces that the server publishes and the clients register for remoting.
	/// </summary>
	public interface IRemoteObject
	{
	}
}
