/*
 * Picks the provider-specific RaportWithoutTextSQLStatement implementation for the configured
 * database provider, returning a new instance on each call.
 */
namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.Exceptions.DAL;

	public class RaportWithoutTextSQLStatementFactory
	{
        public RaportWithoutTextSQLStatementFactory()
		{
		}
		
		public static RaportWithoutTextSQLStatement GetSelectStatement()
		{
           
            // Only SQLServer is mapped; any other ProviderType throws
            // DALProviderNotImplementedException, so a new provider needs its own case here.
            switch (ApplicationConfiguration.AppSettings.DbSettings.ProviderType)
            {
                case ProviderType.SQLServer:
                    return new SQLServer.RaportWithoutTextSQLStatementSQLServer();

                default:
                    throw new DALProviderNotImplementedException();
            }
		}
	}
}
