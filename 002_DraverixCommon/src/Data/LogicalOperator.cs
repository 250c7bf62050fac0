/*
 * Operators that join filter conditions; None is the zero value and so the default.
 */
namespace Draverix.Common.Data
{
	public enum LogicalOperator
	{
		None,

		And,

		Or
	}
}
