/*
 * Reads operation data with SQL statements supplied by POperationSQLStatementFactory for the
 * configured provider and run through QueryRunner. One method maps each reader row by hand into a
 * POperationMethodQueryRow. The other two let QueryRunner fill a GenericDataTable from metadata,
 * after their statement is passed through ApplyOrderByToQueryStatement. Each method builds its own
 * metadata, statement provider and runner, so calls share no state.
 */
namespace Draverix.DataAccess.InterProj.Queries
{
	using System.Collections;
	using System.Data;
	using System.Reflection;
	using Draverix.DataAccess;
	using Draverix.DataAccess.SQLStatements.Queries;
	using System.Text;
	using Draverix.Common.Data;
	using Draverix.DataAccess.Transactions;
    using Draverix.InterProj.Common.Data.Queries.Metadata;
    using Draverix.DataAccess.InterProj.Queries.Definitions;
    using Draverix.InterProj.Common.Data.Queries.Row;

    /// <summary>
	/// Query used to return operations information.
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	public class POperationQuery : BaseQuery
	{
        public POperationQuery()
		{
		}
        
        /// <summary>
        /// Returns an ArrayList of POperationMethodQueryRow, one per result row in reader order; it
        /// is empty when the query yields no rows.
        /// </summary>
        public ArrayList GetOperations()
        { 
            
            POperationMethodQueryMetadata _meta = new POperationMethodQueryMetadata();
            POperationSQLStatement stmtProvider = POperationSQLStatementFactory.GetSelectStatement();
            ArrayList operations = new ArrayList();
   
            POperationMethodQueryRow row;

            int idPOperationOrdinal;
            int methodOrdinal;
            int assemblyOrdinal;
            int forAlertsOrdinal;
            

            using (QueryRunner runner = new QueryRunner(stmtProvider.GetOperationsMethods))
            {
                IDataReader reader = runner.Execute();
                // Column ordinals are looked up once by the metadata's column names before the
                // loop, so each row is read by index rather than by name.
                idPOperationOrdinal = reader.GetOrdinal(_meta[POperationMethodQueryMetadata.IdPOperation].ColumnName);
                methodOrdinal = reader.GetOrdinal(_meta[POperationMethodQueryMetadata.Method].ColumnName);
                assemblyOrdinal = reader.GetOrdinal(_meta[POperationMethodQueryMetadata.Assembly].ColumnName);
                forAlertsOrdinal = reader.GetOrdinal(_meta[POperationMethodQueryMetadata.ForAlerts].ColumnName);

                while (reader.Read())
                {
                    row = new POperationMethodQueryRow();
                    
                    row.IdOperation = reader.GetInt32(idPOperationOrdinal);
                    row.Method = reader.GetString(methodOrdinal);
                    row.Assembly = reader.GetString(assemblyOrdinal);
                    row.ForAlerts = reader.GetBoolean(forAlertsOrdinal);
                    operations.Add(row);

                    
                }

            }
            return operations;
        }

        /// <summary>
        /// Returns the operations of one entity, bound through a parameter named after the
        /// metadata's IdPEntity column.
        /// </summary>
        public GenericDataTable GetAllPOperationsForPEntity(int idPEntity) 
        {
            POperationQueryMetadata _meta = new POperationQueryMetadata();
            GenericDataTable dt = null;
         
            POperationSQLStatement  stmtProvider = POperationSQLStatementFactory.GetSelectStatement();
            QueryStatement stmt = stmtProvider.GetAllPOperationsForPEntity;

            // The (Filter)null cast selects the runner constructor that takes a filter, here with
            // no filter applied.
            using(QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(stmt,_meta), (Filter)null))
            {
                runner.SetParameter(_meta[POperationQueryMetadata.IdPEntity].ColumnName, idPEntity);
                dt = runner.Execute(_meta);
            }

            return dt;
        }

        /// <summary>
        /// Same flow as the per-entity query, but with no parameter and no filter.
        /// </summary>
        public GenericDataTable GetAllPOperations()
        {
            POperationQueryMetadata _meta = new POperationQueryMetadata();
            GenericDataTable dt = null;

            POperationSQLStatement stmtProvider = POperationSQLStatementFactory.GetSelectStatement();
            QueryStatement stmt = stmtProvider.GetAllPOperations;

            using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(stmt, _meta), (Filter)null))
            {
                dt = runner.Execute(_meta);
            }

            return dt;
        
        }
    }
}
