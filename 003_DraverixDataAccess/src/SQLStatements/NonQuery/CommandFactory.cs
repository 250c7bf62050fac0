/*
 * Hands out insert, delete and update table commands bound to the caller's MyDbContext. The
 * private constructor leaves only the static methods, and each returns a new command on every
 * call.
 */
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.DataAccess.SQLStatements;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.Transactions;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	public class CommandFactory
	{
		private CommandFactory()
		{

		}

		public static InsertTableCommand GetInsertTableCommand(MyDbContext dbContext)
		{
			return new InsertTableCommand(dbContext);
		}

		public static DeleteTableCommand GetDeleteTableCommand(MyDbContext dbContext)
		{
            return new DeleteTableCommand(dbContext);
		}

		public static UpdateTableCommand GetUpdateTableCommand(MyDbContext dbContext)
		{
            return new UpdateTableCommand(dbContext);
		}
	}
}
