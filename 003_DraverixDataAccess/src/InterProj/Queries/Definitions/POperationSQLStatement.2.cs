using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    /// <summary>
    /// Provider-neutral operation queries: operations joined with their methods, all operations,
    /// and operations for one entity.
    /// </summary>
    public abstract class POperationSQLStatement
    {
        public abstract QueryStatement GetOperationsMethods { get; }
        public abstract QueryStatement GetAllPOperations { get; }
        public abstract QueryStatement GetAllPOperationsForPEntity { get; }

    }
}
