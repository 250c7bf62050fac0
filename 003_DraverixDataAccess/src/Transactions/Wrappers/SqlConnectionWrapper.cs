/*
 * Gives the base connection wrapper a SqlConnection built from the given string, and wraps each
 * command created from it in SqlCommandWrapper.
 */
using System;
using System.Data.SqlClient;

namespace Draverix.DataAccess.Transactions.Wrappers
{
	internal class SqlConnectionWrapper : AbstractConnectionWrapper
	{
		public SqlConnectionWrapper(String connectionString) :
			base(new SqlConnection(connectionString))
		{
		}

		protected override AbstractCommandWrapper InternalCreateCommand()
		{
			SqlConnection sqlConnection = Connection as SqlConnection;
			// Throws if the base Connection is not a SqlConnection.
			if (null == sqlConnection)
			{
				throw new InvalidOperationException("InvalidState");
			}
			SqlCommand sqlCommand = sqlConnection.CreateCommand();
			// Every command gets a 120-second timeout instead of the SqlCommand default of 30.
			sqlCommand.CommandTimeout = 120;
			return new SqlCommandWrapper(sqlCommand);
		}
	}
}
