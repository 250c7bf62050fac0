/*
 * Lists two concurrency choices, Optimistic and Pesimistic, valued 0 and 1.
 */
namespace Draverix.SystemFrameworks.Definitions
{
	public enum ConcurrencyType
	{
		Optimistic,
		Pesimistic
	}
}
