/*
 * Read-only access to one row's values by column name, returned as object.
 */
namespace Draverix.Common.Data
{
	public interface IDataRow
	{
		object this [string columnName]{get;}
	}
}
