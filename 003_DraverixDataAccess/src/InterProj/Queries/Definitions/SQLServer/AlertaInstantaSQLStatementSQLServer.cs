/*
 * Builds the SQL Server select statements for instant-alert rows. Each property builds a new
 * QueryStatement from a new AlertaInstantaQueryMetadata instance. Column lists come from
 * SqlBuilderFromMetadataSQLServer, except in the max query. The source is always the metadata's
 * view name in double quotes. Every filter names its parameter as @ followed by the column name,
 * so callers must bind parameters under those exact names. The properties share no state and can
 * be read in any order.
 */
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.InterProj.Common.Data.Queries;
using Draverix.InterProj.Common.Data.Queries.Metadata;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    /// <summary>
    /// Overrides each statement property of AlertaInstantaSQLStatement with SQL Server text.
    /// Nothing is cached, so every read builds the statement again.
    /// </summary>
    public class AlertaInstantaSQLStatementSQLServer : AlertaInstantaSQLStatement
    {
        public override QueryStatement GetAllAlertaInstanta
        {
            get
            {
                var metadata = new AlertaInstantaQueryMetadata();
                var sqlBuilder = new SqlBuilderFromMetadataSQLServer();
                // Selects the whole view with no filter. The ordering argument here is null, where
                // the other properties pass text or an empty string.
                return new QueryStatement(
                    QueryStatement.SelectType.Select,
                    sqlBuilder.GetFieldList(metadata),
                    $"\"{AlertaInstantaQueryMetadata.ViewName}\"",
                    string.Empty,
                    null
                );
            }
        }
        public override QueryStatement GetAlertaInstantaById
        {
            get
            {
                var metadata = new AlertaInstantaQueryMetadata();
                var sqlBuilder = new SqlBuilderFromMetadataSQLServer();
                // The key column comes from metadata.PrimaryKey rather than the IdPK indexer, so
                // both the column and the parameter name follow whatever that property reports.
                return new QueryStatement(
                    QueryStatement.SelectType.Select,
                    sqlBuilder.GetFieldList(metadata),
                    $"\"{AlertaInstantaQueryMetadata.ViewName}\"",
                    $"\"{metadata.PrimaryKey.ColumnName}\"=@{metadata.PrimaryKey.ColumnName}",
                    string.Empty
                );
            }
        }
        public override QueryStatement GetAlertaInstantaByUser
        {
            get
            {
                var metadata = new AlertaInstantaQueryMetadata();
                var sqlBuilder = new SqlBuilderFromMetadataSQLServer();
                // Keeps one user's rows and sorts them on the Data column in descending order.
                return new QueryStatement(
                    QueryStatement.SelectType.Select,
                    sqlBuilder.GetFieldList(metadata),
                    $"\"{AlertaInstantaQueryMetadata.ViewName}\"",
                    $"\"{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName}\"=@{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName}",
                    $"{metadata[AlertaInstantaQueryMetadata.Data].ColumnName} DESC"
                );
            }
        }
        public override QueryStatement GetAlertaInstantaByUserAndDate
        {
            get
            {
                AlertaInstantaQueryMetadata metadata = new AlertaInstantaQueryMetadata();
                SqlBuilderFromMetadataSQLServer sqlBuilder = new SqlBuilderFromMetadataSQLServer();

                // The second condition subtracts the column from the @Data parameter and keeps
                // rows where the result is at most 1. Rows dated after the parameter give a
                // negative difference, so they pass as well. Results are ordered by Data
                // descending.
                return new QueryStatement(
                    QueryStatement.SelectType.Select,
                    sqlBuilder.GetFieldList(metadata),
                    $"\"{AlertaInstantaQueryMetadata.ViewName}\"",
                    $"\"{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName}\"=@{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName} AND @{metadata[AlertaInstantaQueryMetadata.Data].ColumnName}-\"{metadata[AlertaInstantaQueryMetadata.Data].ColumnName}\"<=1",
                    $"{metadata[AlertaInstantaQueryMetadata.Data].ColumnName} DESC"
                );
            }
        }
        public override QueryStatement GetMaxAlertaInstantaByUser
        {
            get
            {
                var metadata = new AlertaInstantaQueryMetadata();
                // Selects a single value, the highest IdPK for the user. ISNULL turns the empty
                // case into 0: keys 3 and 7 give 7, and no rows give 0.
                return new QueryStatement(QueryStatement.SelectType.Select,
                $"ISNULL(MAX({metadata[AlertaInstantaQueryMetadata.IdPK].ColumnName}), 0)",
                    $"\"{AlertaInstantaQueryMetadata.ViewName}\"",
                    $"\"{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName}\"=@{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName}",
                    string.Empty
                );
            }
        }
        public override QueryStatement GetAlertaInstantaByUserGreaterThan
        {
            get
            {
                var metadata = new AlertaInstantaQueryMetadata();
                var sqlBuilder = new SqlBuilderFromMetadataSQLServer();
                // Returns the user's rows whose IdPK exceeds @IdPK, highest key first. With @IdPK
                // 7 and keys 5, 8 and 9, the result is 9 then 8.
                return new QueryStatement(
                    QueryStatement.SelectType.Select,
                    sqlBuilder.GetFieldList(metadata),
                    $"\"{AlertaInstantaQueryMetadata.ViewName}\"",
                    $"\"{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName}\"=@{metadata[AlertaInstantaQueryMetadata.IdUser].ColumnName} AND \"{metadata[AlertaInstantaQueryMetadata.IdPK].ColumnName}\">@{metadata[AlertaInstantaQueryMetadata.IdPK].ColumnName}",
                    $"{metadata[AlertaInstantaQueryMetadata.IdPK].ColumnName} DESC"
                );
            }
        }
    }
}
