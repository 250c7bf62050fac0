/*
 * Wraps an IDbTransaction and passes IsolationLevel, Connection and Dispose straight through to
 * it. Commit and Rollback first notify the owning AbstractConnectionWrapper and then act on the
 * inner transaction. Only code inside the assembly can create the wrapper, and it needs a non-null
 * transaction. The connection wrapper must be assigned through AbstractConnection before Commit or
 * Rollback is called.
 */
using System;
using System.Data;

namespace Draverix.DataAccess.Transactions.Wrappers
{
    /// <summary>
    /// Transaction Wrapper class.
    /// </summary>
	public class AbstractTransactionWrapper
		: IDbTransaction
	{
        private IDbTransaction _transaction;
        /// <summary>
        /// This stays null until the AbstractConnection setter runs, because the constructor never
        /// sets it.
        /// </summary>
        private AbstractConnectionWrapper _connectionWrapper;

        internal AbstractTransactionWrapper(IDbTransaction transaction)
		{
            if(transaction == null)
            {
			    throw new ArgumentNullException("transaction", "Null:Trasanction");
            }
            _transaction = transaction;
		}

        protected IDbTransaction Transaction
        {
            get { return _transaction; }
        }


        #region IDbTransaction Members

        public void Dispose()
        {
            _transaction.Dispose();
        }

        public virtual void Commit()
        {
            // notify the connection that the transaction was committed
            AbstractConnection.OnTransactionCommit();
            _transaction.Commit();
        }

        public virtual void Rollback()
        {
            // notify the connection that the transaction was aborted
            AbstractConnection.OnTransactionRollback();
            _transaction.Rollback();
        }

        public IsolationLevel IsolationLevel
        {
		    get { return _transaction.IsolationLevel; }
        }

        public IDbConnection Connection
        {
            get { return _transaction.Connection; }
        }

        #endregion


        /// <summary>
        /// The asserts only fire in debug builds. In release builds a null is stored and returned
        /// unchecked, and Commit and Rollback would then call through that null reference.
        /// </summary>
        protected internal AbstractConnectionWrapper AbstractConnection
        {
            get 
            {
                System.Diagnostics.Debug.Assert(_connectionWrapper != null, "Oops - connection wrapper is null");
                return _connectionWrapper; 
            }
            set 
            {
                System.Diagnostics.Debug.Assert(value != null, "Oops - connection wrapper is null");
                _connectionWrapper = value; 
            }
        }        
    }
}
