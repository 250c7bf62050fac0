/*
 * Picks the report statement implementation that matches the database provider in application
 * settings, reading the setting on each call. Instances are never needed, because the only method
 * is static.
 */
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.Exceptions;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.DataAccess.InterProj.Queries.Definitions.Oracle;
using Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    public class RaportGeneratSQLStatementFactory
    {
        public RaportGeneratSQLStatementFactory()
        {
        }

        public static RaportGeneratSQLStatement GetSelectStatement()
        {
            switch (ApplicationConfiguration.AppSettings.DbSettings.ProviderType)
            {
                case ProviderType.SqlServer:
                    return new RaportGeneratSQLStatementSQLServer();
                case ProviderType.Oracle:
                    return new RaportGeneratSQLStatementOracle();
                default:
                    // Any provider other than SQL Server or Oracle ends here with
                    // DALProviderNotImplementedException instead of a null result, so callers
                    // never receive a null statement.
                    throw new DALProviderNotImplementedException();
            }
        }
    }
}
