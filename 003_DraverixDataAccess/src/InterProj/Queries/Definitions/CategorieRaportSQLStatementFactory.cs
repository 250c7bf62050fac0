using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.Definitions;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
	/// <summary>
	/// Summary description for CategorieRaportSQLStatementFactory.
	/// </summary>
	public class CategorieRaportSQLStatementFactory
	{
		#region Constructor
		public CategorieRaportSQLStatementFactory()
		{
		}
		#endregion

		#region Public static methods
		/// <summary>
		///	Creates and returns the appropriate instance of CategorieRaportSQLStatement 
		///	accordingly with the configuration settings (ProviderType)
		/// </summary>
		public static CategorieRaportSQLStatement GetSelectStatement()
		{
			switch (AppSettings.DbSettings.ProviderType)
			{
				case ProviderType.SQLServer:
					return new SQLServer.CategorieRaportSQLStatementSQLServer();
				case ProviderType.Oracle:
					return new Oracle.CategorieRaportSQLStatementOracle();
				default:
					throw new DALProviderNotImplementedException();
			}
		}
		#endregion
	}
}
