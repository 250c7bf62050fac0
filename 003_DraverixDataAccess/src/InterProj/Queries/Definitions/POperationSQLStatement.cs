namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    using Draverix.DataAccess.SQLStatements.Queries;

    /// <summary>
    /// POperationSQLStatement
    /// Provider-neutral operation queries: operations joined with their methods, all operations,
    /// and operations for one entity.
    /// </summary>
    public abstract class POperationSQLStatement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public POperationSQLStatement()
        {
        }

        /// <summary>
        /// Query statement - Select all operation methods
        /// </summary>
        public abstract QueryStatement GetOperationsMethods
        {
            // Each implementation returns the statement text for its own database dialect.
            get;
        }

        /// <summary>
        /// Query statement - Gets POperations for PEntity
        /// </summary>
        public abstract QueryStatement GetAllPOperationsForPEntity
        {
            // Implementations take the entity id as a parameter; see the SQL Server version for
            // its name.
            get;
        }

        /// <summary>
        /// Query statement - Gets all POperations
        /// </summary>
        public abstract QueryStatement GetAllPOperations
        {
            // No filter is expected, so every operation is returned.
            get;
        }
    }
}
