/*
 * Builds the SQL Server form of each operation query as a QueryStatement, reading every column
 * name from a metadata object instead of writing it inline. Each getter creates a new metadata
 * instance and a new statement on every access, so nothing is cached between calls. Column names
 * are wrapped in square brackets and the view name in double quotes.
 */
namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    using Draverix.DataAccess.SQLStatements.Queries;
    using Draverix.InterProj.Common.Data.Queries.Metadata;

    /// <summary>
    /// POperationSQLStatementSQLServer
    /// </summary>
    public class POperationSQLStatementSQLServer : POperationSQLStatement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public POperationSQLStatementSQLServer()
            : base()
        {
        }

        /// <summary>
        /// Get all operations methods
        /// </summary>
        public override QueryStatement GetOperationsMethods
        {
            get
            {
                POperationMethodQueryMetadata metadata = new POperationMethodQueryMetadata();
                // The column list is the operation id, assembly, method and alerts flag. The third
                // and fourth strings are empty, so no filter is given and every row of the method
                // view is selected.
                QueryStatement query = new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("[{0}],[{1}],[{2}],[{3}]",
                      metadata[POperationMethodQueryMetadata.IdPOperation].ColumnName,
                      metadata[POperationMethodQueryMetadata.Assembly].ColumnName,
                      metadata[POperationMethodQueryMetadata.Method].ColumnName,
                      metadata[POperationMethodQueryMetadata.ForAlerts].ColumnName), string.Format("\"{0}\"", POperationMethodQueryMetadata.ViewName), string.Empty, string.Empty);
                return query;
            }
        }

        /// <summary>
        /// Query statement - Gets POperations for PEntity
        /// </summary>
        public override QueryStatement GetAllPOperationsForPEntity
        {
            get
            {
                // This selects the same three columns from the same view as GetAllPOperations;
                // only the filter differs.
                POperationQueryMetadata metadata = new POperationQueryMetadata();
                // The filter names its parameter after the column: if the entity id column is
                // named C, the filter reads "C"=@C. The caller must then bind a parameter called
                // @C to the entity id before running the query.
                return new QueryStatement(QueryStatement.SelectType.Select,
                  string.Format("[{0}],[{1}],[{2}]", metadata[POperationQueryMetadata.IdPK].ColumnName, metadata[POperationQueryMetadata.Name].ColumnName, metadata[POperationQueryMetadata.IdPEntity].ColumnName),
                  string.Format("\"{0}\"", POperationQueryMetadata.ViewName), string.Format("\"{0}\"=@{0}", metadata[POperationQueryMetadata.IdPEntity].ColumnName), string.Empty);
            }
        }

        /// <summary>
        /// Query statement - Gets all POperations
        /// </summary>
        public override QueryStatement GetAllPOperations
        {
            get
            {
                POperationQueryMetadata metadata = new POperationQueryMetadata();
                // The filter is empty, so this returns the operations of every entity, not just
                // one.
                return new QueryStatement(QueryStatement.SelectType.Select,
                     string.Format("[{0}],[{1}],[{2}]", metadata[POperationQueryMetadata.IdPK].ColumnName, metadata[POperationQueryMetadata.Name].ColumnName, metadata[POperationQueryMetadata.IdPEntity].ColumnName),
                     string.Format("\"{0}\"", POperationQueryMetadata.ViewName), string.Empty, string.Empty);
            }
        }
    }
}
