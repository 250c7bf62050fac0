using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.Definitions;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
	/// <summary>
	/// Summary description for RaportSQLStatementFactory.
	/// </summary>
	public class RaportSQLStatementFactory
	{
		#region Constructor
		public RaportSQLStatementFactory()
		{
		}
		#endregion

		#region Public static methods
		/// <summary>
		///	Creates and returns the appropriate instance of RaportSQLStatement 
		///	accordingly with the configuration settings (ProviderType)
		/// </summary>
		public static RaportSQLStatement GetSelectStatement()
		{
			switch (AppSettings.DbSettings.ProviderType)
			{
				case ProviderType.SQLServer:
					return new SQLServer.RaportSQLStatementSQLServer();
				case ProviderType.Oracle:
					return new Oracle.RaportSQLStatementOracle();
				default:
					throw new DALProviderNotImplementedException();
			}
		}
		#endregion
	}
}
