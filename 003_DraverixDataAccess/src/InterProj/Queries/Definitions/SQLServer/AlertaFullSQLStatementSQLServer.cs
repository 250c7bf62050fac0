/*
 * Builds SQL Server select statements over the full alert view and the missed-alerts view. Each
 * property getter creates fresh metadata, asks the SQL Server metadata builder for the field list,
 * and wraps the quoted view name, an optional where clause and the order-by text in a
 * QueryStatement. Every read of a property therefore returns a new object, and nothing is cached
 * between calls.
 */
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.DataAccess.InterProj.Queries.Definitions;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    public class AlertaFullSQLStatementSQLServer : AlertaFullSQLStatement
    {
        public AlertaFullSQLStatementSQLServer()
        {
        }

        public override QueryStatement GetAllAlertaFull
        {			
            get
            {
                AlertaFullQueryMetadata qm = new AlertaFullQueryMetadata();

                // There is no where clause, so every row of the view is returned, sorted by the
                // minutes interval column and then by the next run date. The interval column is
                // found with AlertaQueryMetadata's key, looked up in the full-alert metadata.
                return new QueryStatement(QueryStatement.SelectType.SelectWithoutCount,
                    new SqlBuilderFromMetadataSQLServer().GetFieldList(qm),
                    string.Format("\"{0}\"", AlertaFullQueryMetadata.ViewName), string.Empty, qm[AlertaQueryMetadata.MinutesInterval].ColumnName + ", " + qm[AlertaFullQueryMetadata.NextRunDate].ColumnName );
            }
        }

        public override QueryStatement GetAllMissedAlerts
        {
            get
            {
                AlertaFullQueryMetadata qm = new AlertaFullQueryMetadata();

                // Uses the same field list as the full view but reads from the missed-alerts view,
                // sorted only by the minutes interval column.
                return new QueryStatement(QueryStatement.SelectType.SelectWithoutCount,
                    new SqlBuilderFromMetadataSQLServer().GetFieldList(qm),
                    string.Format("\"{0}\"", AlertaFullQueryMetadata.MissedAlertsViewName), string.Empty, qm[AlertaQueryMetadata.MinutesInterval].ColumnName);
            }
        }

        public override QueryStatement GetAlertaFullById
        {
            get
            {
                AlertaFullQueryMetadata qm = new AlertaFullQueryMetadata();

                // The where clause uses the primary key column name both as the quoted column and
                // as the parameter name. For a key column named Id it yields "Id"=@Id, so the
                // caller must bind a parameter with exactly that name.
                return new QueryStatement(QueryStatement.SelectType.SelectWithoutCount,
                    new SqlBuilderFromMetadataSQLServer().GetFieldList(qm),
                    string.Format("\"{0}\"", AlertaFullQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0}", qm.PrimaryKey.ColumnName),
                    string.Empty);
            }
        }
    }
}
