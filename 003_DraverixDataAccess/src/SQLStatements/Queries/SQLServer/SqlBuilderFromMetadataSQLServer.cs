/*
 * Wraps the static SqlBuilderFromMetadata.GetFieldList overloads as instance methods, so a builder
 * value can reach them. Each overload passes its arguments through unchanged and adds no handling
 * of its own.
 */
using Draverix.Common.Data;

namespace Draverix.DataAccess.SQLStatements.Queries.SQLServer
{
	public struct SqlBuilderFromMetadataSQLServer
	{
		public string GetFieldList(QueryMetadata metadata)
		{
			return SqlBuilderFromMetadata.GetFieldList(metadata);
		}

		public string GetFieldList(QueryMetadata metadata, bool tableQualified)
		{
			return SqlBuilderFromMetadata.GetFieldList(metadata, tableQualified);
		}

		public string GetFieldList(TableMetadata metadata)
		{
			return SqlBuilderFromMetadata.GetFieldList(metadata);
		}

		public string GetFieldList(TableMetadata metadata, bool tableQualified)
		{
			return SqlBuilderFromMetadata.GetFieldList(metadata, tableQualified);
		}
	}
}
