/*
 * Builds the SQL Server SELECT statements for generated reports. Each property creates a fresh
 * RaportGeneratQueryMetadata, takes the column list from SqlBuilderFromMetadataSQLServer and reads
 * from the quoted view name. Conditions use @-parameters named after their columns. Unlike the
 * Oracle statements, no ParameterDefinition objects are passed, so only the names in the condition
 * text identify the parameters.
 */
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;

using Draverix.InterProj.Common.Data.Queries.Metadata;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
	/// <summary>
	/// SQL Server query definitions for generated reports; every statement reads all the metadata
	/// columns from the generated-report view, and the parameters are named after their columns.
	/// </summary>
	public class RaportGeneratSQLStatementSQLServer : RaportGeneratSQLStatement
	{
		public RaportGeneratSQLStatementSQLServer()
		{ }

		public override QueryStatement GetAllRaportGenerat
		{
			get
			{
				// There is no condition, so the whole view is read.
				return new QueryStatement(QueryStatement.SelectType.Select,
					new SqlBuilderFromMetadataSQLServer().GetFieldList(new RaportGeneratQueryMetadata()),
					string.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName), string.Empty, string.Empty);
			}
		}

		public override QueryStatement GetRaportGeneratById
		{
			get
			{
				RaportGeneratQueryMetadata meta = new RaportGeneratQueryMetadata();
				// For a column named C the condition is "C"=@C, so the parameter name must equal
				// the column name exactly.
				return new QueryStatement(QueryStatement.SelectType.Select,
					new SqlBuilderFromMetadataSQLServer().GetFieldList(meta),
					string.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName),
					string.Format("\"{0}\"=@{0}", meta[RaportGeneratQueryMetadata.IdPK].ColumnName), string.Empty);
			}
		}

		public override QueryStatement GetAllRaportGeneratFromCategory
		{
			get
			{
				RaportGeneratQueryMetadata meta = new RaportGeneratQueryMetadata();
				// Filters on the category id in the same way, returning every generated report in
				// that category.
				return new QueryStatement(QueryStatement.SelectType.Select,
					new SqlBuilderFromMetadataSQLServer().GetFieldList(meta),
					string.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName),
					string.Format("\"{0}\"=@{0}", meta[RaportGeneratQueryMetadata.IdCategorieRaport].ColumnName), string.Empty);
			}
		}

		public override QueryStatement GetRaportGeneratByIdRaportAndDate
		{
			get
			{
				RaportGeneratQueryMetadata meta = new RaportGeneratQueryMetadata();
				// Joins the report id and the start date with AND and compares the date for
				// equality, so only an exact timestamp match is returned.
				return new QueryStatement(QueryStatement.SelectType.Select,
					new SqlBuilderFromMetadataSQLServer().GetFieldList(meta),
					string.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName),
					string.Format("\"{0}\"=@{0} AND \"{1}\"=@{1}",
					meta[RaportGeneratQueryMetadata.IdRaport].ColumnName,
					meta[RaportGeneratQueryMetadata.DataStartGenerare].ColumnName), string.Empty);
			}
		}
	}
}
