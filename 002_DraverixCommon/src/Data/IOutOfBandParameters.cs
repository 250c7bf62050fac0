using System.Runtime.Remoting.Messaging;
using System.Xml.Serialization;

namespace Draverix.Common.Data
{
	/// <summary>
	/// Base interface for out of band parameters.
	/// </summary>
	public interface IOutOfBandParameters : ILogicalThreadAffinative
	{
		/// <summary>
		/// Through ILogicalThreadAffinative, an instance placed in CallContext flows with the
		/// logical call, carrying this EntityId.
		/// </summary>
		int EntityId { get; }
	}
}
