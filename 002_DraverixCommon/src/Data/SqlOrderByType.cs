/*
 * Sort direction of an order-by term; None is the zero value and so the default.
 */
namespace Draverix.Common.Data
{
	public enum SqlOrderByType
	{
		None,

		Asc,

		Desc
	}
}
