/*
 * Declares the four report queries as abstract QueryStatement properties, so each derived class
 * supplies its own statements while callers read them in the same way.
 */
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    public abstract class RaportGeneratSQLStatement
    {
        #region Properties

        public abstract QueryStatement GetAllRaportGenerat { get; }

        public abstract QueryStatement GetRaportGeneratById { get; }

        public abstract QueryStatement GetAllRaportGeneratFromCategory { get; }

        public abstract QueryStatement GetRaportGeneratByIdRaportAndDate { get; }

        #endregion Properties
    }
}
