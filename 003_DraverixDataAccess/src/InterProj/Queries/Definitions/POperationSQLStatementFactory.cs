using Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    /// <summary>
    /// Summary description for POperationSQLStatementFactory
    /// </summary>
    public class POperationSQLStatementFactory
    {
        public POperationSQLStatementFactory()
        {
        }

        /// <summary>
        /// Return the select statement based on the current kind of database provider used.
        /// Only SQL Server is handled; any other configured provider throws
        /// DALProviderNotImplementedException.
        /// </summary>
        /// <returns></returns>
        public static POperationSQLStatement GetSelectStatement()
        {
            switch (AppSettings.DbSettings.ProviderType)
            {
                case ProviderType.SQLServer:
                    return new POperationSQLStatementSQLServer();
                default:
                    throw new DALProviderNotImplementedException();
                    
            }
        }
    }
}
