/*
 * Wraps an IDbTransaction held by the base class. Commit and Rollback delegate to internal methods
 * that call the wrapped transaction's own Commit or Rollback.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;

namespace Draverix.DataAccess.Transactions.Wrappers
{
	/// <summary>
	/// Summary description for OracleTransactionWrapper.
	/// </summary>
	public class OracleTransactionWrapper : AbstractTransactionWrapper
	{
		#region Constructors
		public OracleTransactionWrapper(IDbTransaction transaction) : base(transaction) {}
		#endregion

		#region Private Methods
		/// <summary>
		/// Calls to this method are compiled only where the DEBUG symbol is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private void ThrowErrorForInvalidCall()
		{
			throw new InvalidOperationException("You must not use a direct call to IDbTransaction");
		}
		#endregion

		#region Internal Methods
		internal void InternalCommit() 
		{
			Transaction.Commit();
		}
		#endregion

		#region Overriden Methods
		public override void Commit() 
		{
			InternalCommit();
		}
		#endregion

		#region Internal Methods
		internal void InternalRollback() 
		{
			Transaction.Rollback();
		}
		#endregion

		#region Overriden Methods
		
		public override void Rollback() 
		{
			InternalRollback();
		}
		#endregion
	}
}
