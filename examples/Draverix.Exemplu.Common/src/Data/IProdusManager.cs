using Draverix.Common.Data;

namespace Draverix.Exemplu.Common.Data
{
	/// <summary>
	/// The manager of Produs that the server publishes and the clients call remotely.
	/// </summary>
	public interface IProdusManager : IEntityManager, IRemoteObject
	{
	}
}
