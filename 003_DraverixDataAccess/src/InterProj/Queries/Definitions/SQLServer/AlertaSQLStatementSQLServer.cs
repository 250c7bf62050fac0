/*
 * Builds SQL Server select statements for alerts, mostly over the alert view and once directly
 * over the alert table. Each getter creates fresh metadata on every access and returns a new
 * QueryStatement. Its where clause names each parameter after the column it filters, so callers
 * bind parameters using those column names.
 */
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.DataAccess.InterProj.Queries.Definitions;
using Draverix.InterProj.Common.Data.Tables;
using Draverix.InterProj.Common.Data.Tables.Metadata;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    public class AlertaSQLStatementSQLServer : AlertaSQLStatement
    {
        public AlertaSQLStatementSQLServer()
        {
        }

        public override QueryStatement GetAllAlerta
        {			
            get
            {
                // With no where clause and a null order-by, every row of the view is returned in
                // no defined order.
                return new QueryStatement(QueryStatement.SelectType.SelectWithoutCount,
                    new SqlBuilderFromMetadataSQLServer().GetFieldList(new AlertaQueryMetadata()),
                    string.Format("\"{0}\"", AlertaQueryMetadata.ViewName), string.Empty, null);
            }
        }

        public override QueryStatement GetIdAlertaByOperationAndEntity
        {
            get
            {
                AlertaQueryMetadata qm = new AlertaQueryMetadata();

                // Selects only the IdAlerta column, using SelectType.Select rather than
                // SelectWithoutCount. Both parameters are named after the entity and operation
                // columns, and both must be bound, because the filter matches on entity and
                // operation together.
                return new QueryStatement(QueryStatement.SelectType.Select,
                    " IdAlerta ",
                    string.Format("\"{0}\"", AlertaQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0} AND \"{1}\" = @{1} ",
                    qm[AlertaQueryMetadata.IdPEntity].ColumnName,
                    qm[AlertaQueryMetadata.IdPOperation].ColumnName), string.Empty);
            }
        }

        public override QueryStatement GetAlertaById
        {
            get
            {
                AlertaQueryMetadata qm = new AlertaQueryMetadata();

                // Uses the same field list and view as GetAllAlerta, narrowed to the one primary
                // key value bound to a parameter named after the key column.
                return new QueryStatement(QueryStatement.SelectType.SelectWithoutCount,
                    new SqlBuilderFromMetadataSQLServer().GetFieldList(new AlertaQueryMetadata()),
                    string.Format("\"{0}\"", AlertaQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0}", qm.PrimaryKey.ColumnName),
                    string.Empty);
            }
        }

        public override QueryStatement GetAlertaByIdFromTable
        {
            get
            {
                AlertaQueryMetadata qm = new AlertaQueryMetadata();
                AlertaMetadata am = new AlertaMetadata();
                // The column list is a literal rather than built from metadata, so it has to be
                // kept in step with the alert table by hand. string.Format with no arguments
                // returns the text unchanged.
                string fieldList = string.Format(
                    "IdAlerta, sNume, nTip, Autor, sText, IdPOperation, IdFiltru, nMinutesInterval, dStartDate, sFullAssemblyName, sFullTypeName");

                // Reads the base table named by the table metadata, while the where clause takes
                // the key column name from the view metadata, so both must name the key column the
                // same way.
                string fromClause = string.Format("\"{0}\"", am.TableName);
                string whereClause = string.Format("\"{0}\"=@{0}", qm.PrimaryKey.ColumnName);
                string orderByClause = string.Empty;

                return new QueryStatement(QueryStatement.SelectType.Select,
                    fieldList, fromClause, whereClause, orderByClause);
            }
        }

        /// <summary>
        /// Recipients are filtered by alert id and by the condition that IdPOperation is null.
        /// </summary>
        public override QueryStatement GetDestinatarByAlertaId
        {			
            get
            {
                AlertaDestinatarQueryMetadata qm = new AlertaDestinatarQueryMetadata();

                // The alert id parameter takes its name from the IdAlerta column in the recipient
                // metadata, while the IdPOperation column name is written directly into the
                // condition.
                return new QueryStatement(QueryStatement.SelectType.SelectWithoutCount,
                    new SqlBuilderFromMetadataSQLServer().GetFieldList(qm),
                    string.Format("\"{0}\"", AlertaDestinatarQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0} AND IdPOperation IS NULL",qm[AlertaDestinatarQueryMetadata.IdAlerta].ColumnName),
                    string.Empty);
            }
        }

    }
}
