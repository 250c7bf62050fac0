/*
 * Commit and Rollback delegate to internal methods that act on the Transaction held by the base
 * class, and other code in this assembly can also call those methods directly.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;

namespace Draverix.DataAccess.Transactions.Wrappers 
{
	public class SqlTransactionWrapper : AbstractTransactionWrapper
	{
	
		public SqlTransactionWrapper(IDbTransaction transaction) : base(transaction)
		{			
		}			

		#region ITransaction Members
		internal void InternalCommit()
		{
			Transaction.Commit();
		}

		public override void Commit() 
		{
			InternalCommit();
		}
		
		internal void InternalRollback()
		{
			Transaction.Rollback();
		}

		public override void Rollback()
		{
			InternalRollback();
		}
		#endregion

		[Conditional("DEBUG")]
		private void ThrowErrorForInvalidCall()
		{
			throw new InvalidOperationException("You must not use a direct call to IDbTransaction");
		}
	}
}
