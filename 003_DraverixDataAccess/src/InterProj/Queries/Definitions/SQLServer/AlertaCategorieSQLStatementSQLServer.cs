/*
 * Builds the SQL Server select statements for alert categories from AlertaCategorieQueryMetadata.
 * Both properties take their column list from SqlBuilderFromMetadataSQLServer and select from the
 * view named by the metadata, wrapped in double quotes. Each get creates a new metadata object and
 * statement, so callers receive a fresh QueryStatement every time.
 */
using System.Data;

using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.DataAccess.Transactions;

using Draverix.InterProj.Common.Data.Queries.Metadata;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    public class AlertaCategorieSQLStatementSQLServer:AlertaCategorieSQLStatement
    {
        public AlertaCategorieSQLStatementSQLServer()
        { }
        
        public override QueryStatement GetAllAlertaCategorie
        {
            get
            {
                AlertaCategorieQueryMetadata meta = new AlertaCategorieQueryMetadata();
                SqlBuilderFromMetadataSQLServer queryBuilder = new SqlBuilderFromMetadataSQLServer();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    queryBuilder.GetFieldList(meta),
                    string.Format("\"{0}\"", AlertaCategorieQueryMetadata.ViewName), string.Empty, null);
            }
        }

        public override QueryStatement GetAlertaCategorieById
        {
            get
            {
                AlertaCategorieQueryMetadata meta = new AlertaCategorieQueryMetadata();
                SqlBuilderFromMetadataSQLServer queryBuilder = new SqlBuilderFromMetadataSQLServer();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    queryBuilder.GetFieldList(meta),
                    string.Format("\"{0}\"", AlertaCategorieQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0}", meta.PrimaryKey.ColumnName), string.Empty);
            }
        }                     
    }
}
