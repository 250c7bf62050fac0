/*
 * Contract for objects that reset themselves, given a state object supplied by the caller.
 */
namespace Draverix.Common.Data
{
	public interface IClearable
	{
		void Clear(object state);
	}
}
