/*
 * Out-of-band parameters that carry the entity itself in addition to the inherited entity id.
 */
using System.Runtime.Remoting.Messaging;
using System.Xml.Serialization;

namespace Draverix.Common.Data
{
	public interface IEntityOutOfBandParameters: IOutOfBandParameters
	{
		Entity Entity { get; }
	}
}
