/*
 * Resolves a service by its type argument, which must be a reference type.
 */
namespace Draverix.Common.Data
{
	public interface ITNIServiceProvider
	{
		T GetService<T>() where T : class;
	}
}
