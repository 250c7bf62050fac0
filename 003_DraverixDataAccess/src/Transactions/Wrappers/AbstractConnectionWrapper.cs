/*
 * Wraps a provider connection so that the connection, its transactions and its commands report to
 * DbLogger. Most properties forward to the inner connection, while Open, Close, BeginTransaction
 * and the Log and On methods add logging around it. The wrapper remembers the transaction it last
 * began, so CreateCommand enlists each new command in it until commit or rollback clears it. A
 * finalizer reports any wrapper that was never disposed, together with the stack trace of its
 * creation.
 */
using System;
using System.Data;
using System.Diagnostics;

using Draverix.DataAccess.Transactions.Logging;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.ErrorManagement;

namespace Draverix.DataAccess.Transactions.Wrappers
{
    public abstract class AbstractConnectionWrapper : IDbConnection
    {
        private IDbConnection _connection = null;
        private IDbTransaction _transaction = null;
		/// <summary>
		/// Captured when the wrapper is built, so the finalizer can tell where an undisposed
		/// connection came from.
		/// </summary>
		private string _connectionCreationStackTrace = Util.GetStackTrace();

		protected abstract AbstractCommandWrapper InternalCreateCommand();

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization. It
        /// publishes an error and fails a debug assertion rather than closing anything.
        /// </summary>
        ~AbstractConnectionWrapper() 
		{
			string msg = GetHashCode() + " Connection not closed " + this._connectionCreationStackTrace;
			ErrorManager.Publish(new Exception(), msg);
			Debug.Assert(false, msg);
        }

		#region Constructor, Dispose, Open, Close
        protected AbstractConnectionWrapper(IDbConnection conn)
        {
            if (null == conn)
                throw new System.ArgumentNullException("conn", "Null argument - Connection");
            
            _connection = conn;
			
			Debug.WriteLine("AbstractConnectionWrapper.Create " + GetHashCode()
			   + " Connection " + _connection.GetHashCode() + " state " + _connection.State);
        }
		
        protected internal IDbConnection Connection
        {
            get
            {
                return _connection;
            }
        }

		/// <summary>
		/// Implements IDbConnection::Dispose
		/// </summary>
        public void Dispose() 
		{
			Debug.WriteLine("AbstractConnectionWrapper.Cleanup " + GetHashCode()
				+ " Connection " + _connection.GetHashCode() + " state " + _connection.State);

			// Dispose logs no close event; only Close does, and Close then calls Dispose, so both
			// have the same effect on the inner connection.
			_connection.Dispose();
            System.GC.SuppressFinalize(this);
        }

        public string ConnectionString
        {
            get
            {
                return _connection.ConnectionString;
            }
            set
            {
                // The connection string cannot change once the inner connection exists;
                // ChangeDatabase is refused in the same way.
                throw new NotSupportedException("Not supported method");
            }
        }

        public int ConnectionTimeout
        {
            get
            {
				return _connection.ConnectionTimeout;
			}
        }

        public string Database
        {
            get
            {
				return _connection.Database;
			}
        }

		public System.Data.ConnectionState State
		{
			get { return _connection.State; }
		}

        /// <summary>
        /// Open connection
        /// </summary>
        public void Open()
        {
            _connection.Open();
			OnConnectionOpen();
        }

        /// <summary>
        /// Close connection
        /// </summary>
        public void Close()
        {
			OnConnectionClose();
            Dispose();
        }

        public void ChangeDatabase(string database)
        {
            throw new NotSupportedException("Not supported method");
        }
		#endregion Constructor, Dispose, Open, Close

		#region BeginTransaction, CreateCommand
        /// <summary>
        /// Returns a transaction wrapped for logging purposes
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            // The raw transaction is kept in _transaction for logging and for enlisting commands.
            // The caller receives the wrapper, which is given a back reference to this connection
            // wrapper.
            IDbTransaction result = this.GetTransactionWrapper(this._transaction = this._connection.BeginTransaction());
			//set the current instance as the creators connection wrapper
			((AbstractTransactionWrapper)result).AbstractConnection = this;
			DbLogger.TheInstance.LogTransactionStartEvent(_connection, _transaction);
            return result;
        }
        public IDbTransaction BeginTransaction(IsolationLevel isoLevel)
        {
            IDbTransaction result = this.GetTransactionWrapper(this._transaction = this._connection.BeginTransaction(isoLevel));
			//set the current instance as the creators connection wrapper
			((AbstractTransactionWrapper)result).AbstractConnection = this;
			DbLogger.TheInstance.LogTransactionStartEvent(_connection, _transaction);
			return result;
        }

        public IDbCommand CreateCommand()
        {
            // Every command is tied to this wrapper for logging and joins the current
            // transaction, which is null before BeginTransaction and after its end.
            AbstractCommandWrapper result = InternalCreateCommand();
            result.ConnectionWrapper = this;
            result.Transaction = this._transaction;
            return result;
        }
		
		/// <summary>
		/// Returns a TransactionWrapper for IDbTransaction passed as argument.
		/// </summary>
		/// <param name="transaction">IDbTransaction</param>
        private AbstractTransactionWrapper GetTransactionWrapper(IDbTransaction transaction)
        {
            return new AbstractTransactionWrapper(transaction);
        }
		#endregion BeginTransaction, CreateCommand

		#region Logging routines
		internal void LogCommandBeforeExecute(IDbCommand cmd)
		{
			DbLogger.TheInstance.LogCommandBeforeExecuteEvent(_connection, _transaction, cmd);
		}

		internal void LogCommandAfterExecute(IDbCommand cmd)
		{
			DbLogger.TheInstance.LogCommandAfterExecuteEvent(_connection, _transaction, cmd);
		}

		/// <summary>
		/// Clearing _transaction after commit or rollback means commands created later run outside
		/// any transaction, and a new BeginTransaction can set a fresh one.
		/// </summary>
		internal void OnTransactionCommit()
		{
			DbLogger.TheInstance.LogTransactionCommitEvent(_connection, _transaction);
			_transaction = null;
		}

		internal void OnTransactionRollback()
		{
			DbLogger.TheInstance.LogTransactionRollbackEvent(_connection, _transaction);
			_transaction = null;
		}

		private void OnConnectionOpen()
		{
			DbLogger.TheInstance.LogConnectionOpenEvent(_connection);
		}

		private void OnConnectionClose()
		{
			DbLogger.TheInstance.LogConnectionCloseEvent(_connection);
		}
		#endregion Logging routines

		/// <summary>
		/// Returns the inner connection's hash code, so the wrapper and its connection print the
		/// same number in the trace lines and log entries that use it.
		/// </summary>
		public override int GetHashCode()
		{
			return _connection.GetHashCode();
		}
    }
}
