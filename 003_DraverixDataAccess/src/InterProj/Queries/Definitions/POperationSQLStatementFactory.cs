using Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    public class POperationSQLStatementFactory
    {
        public POperationSQLStatementFactory()
        {
        }

        /// <summary>
        /// Only SQL Server is handled; any other configured provider throws
        /// DALProviderNotImplementedException.
        /// </summary>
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
