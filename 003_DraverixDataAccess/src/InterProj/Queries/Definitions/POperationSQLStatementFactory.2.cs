using Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    /// <summary>
    /// Summary description for POperationSQLStatementFactory
    /// </summary>
    public class POperationSQLStatementFactory
    {
        public POperationSQLStatementFactory()
        { }

        /// <summary>
        /// Return the select statement based on the current kind of database provider used.
        /// </summary>
        /// <returns></returns>
        public static POperationSQLStatement GetSelectStatement()
        {

            switch (ApplicationConfiguration.AppSettings.DbSettings.ProviderType)
            {
                case ProviderType.SQLServer:
                    return new POperationSQLStatementSQLServer();

                default:
                    throw new DALProviderNotImplementedException();
            }
        }
    }
}
