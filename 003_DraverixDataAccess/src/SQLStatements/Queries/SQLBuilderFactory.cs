/*
 * Returns a copy of the static builder field, a struct whose methods only forward to
 * SqlBuilderFromMetadata and hold no state.
 */
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.DataAccess.Transactions;

namespace Draverix.DataAccess.SQLStatements.Queries
{
	public struct SQLBuilderFactory
	{
		static SqlBuilderFromMetadataSQLServer sqlBuilder;

		public static SqlBuilderFromMetadataSQLServer GetSqlBuilderFromMetadata()
		{
			return sqlBuilder;
		}
	}
}
