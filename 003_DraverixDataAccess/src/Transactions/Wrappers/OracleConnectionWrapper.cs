using System;
using System.Data.OracleClient;

namespace Draverix.DataAccess.Transactions.Wrappers
{
	internal class OracleConnectionWrapper : AbstractConnectionWrapper
	{
		public OracleConnectionWrapper(String connectionString) :
			base(new OracleConnection(connectionString))
		{
		}

		protected override AbstractCommandWrapper InternalCreateCommand()
		{
			// The base connection must be an OracleConnection for this wrapper to build commands.
			OracleConnection oracleConnection = Connection as OracleConnection;
			if (null == oracleConnection)
			{
				throw new InvalidOperationException("InvalidState");
			}
			return new OracleCommandWrapper(oracleConnection.CreateCommand());
		}
	}
}
