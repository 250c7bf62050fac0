/*
 * Wraps one database connection and at most one transaction so that nested data-access calls share
 * them through a context storage obtained for the logical call context. The first context created
 * on an empty storage opens the connection and becomes its owner. Later contexts find the
 * connection and transaction in the storage and reuse them, and only the owner of each one closes,
 * commits or rolls back for real. GetDbContext opens the connection and optionally begins a
 * transaction; callers then create commands, may group them with BeginBatch and EndBatch, end with
 * Commit or Rollback, and must Dispose. Debug builds trace each step.
 */
namespace Draverix.DataAccess.Transactions
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using Draverix.DataAccess.Transactions.Wrappers;
    using Draverix.SystemFrameworks;
    using Draverix.SystemFrameworks.ErrorManagement;
    using Draverix.SystemFrameworks.Exceptions.DAL;
    using Draverix.SystemFrameworks.Threading;

    public sealed class MyDbContext : IDbConnection, IDisposable
    {
        /// <summary>
        /// Tests one bit of the packed flags byte; each private property below maps to exactly one
        /// bit.
        /// </summary>
        private bool GetFlag(Flags someFlag) { return (flags & someFlag) != 0; }
        /// <summary>
        /// Sets or clears one bit. Example: with flags 1 (only AllowLogMessagesInDb), setting
        /// IsTransactionOwner (4) gives 5, and clearing it again gives 1.
        /// </summary>
        private void SetFlag(Flags someFlag, bool value)
        {
            if (value) flags |= someFlag; else flags &= ~someFlag;
        }

        /// <summary>
        /// Read only by LogMessageInDb, which also writes each trace message to the database when
        /// this bit is set.
        /// </summary>
        private bool AllowLogMessagesInDb
        {
            get { return GetFlag(Flags.AllowLogMessagesInDb); } set { SetFlag(Flags.AllowLogMessagesInDb, value); }
        }
        /// <summary>
        /// Set by CreateNewConnection; only the owner closes the connection in Dispose.
        /// </summary>
        private bool IsConnectionOwner { get { return GetFlag(Flags.IsConnectionOwner); } set { SetFlag(Flags.IsConnectionOwner, value); } }
        /// <summary>
        /// Set by BeginNewTransaction; only the owner really commits or rolls back, and other
        /// contexts treat Commit and Rollback as no-ops returning false.
        /// </summary>
        private bool IsTransactionOwner { get { return GetFlag(Flags.IsTransactionOwner); } set { SetFlag(Flags.IsTransactionOwner, value); } }
        /// <summary>
        /// Set by BeginBatch so that Dispose also disposes a batch command left in the storage.
        /// </summary>
        private bool IsBatchOwner { get { return GetFlag(Flags.IsBatchOwner); } set { SetFlag(Flags.IsBatchOwner, value); } }
        /// <summary>
        /// Set by BeginTransaction; Commit and Rollback throw when it is clear, so a context from
        /// GetDbContext(false) cannot end a transaction.
        /// </summary>
        private bool IsTransactionAware { get { return GetFlag(Flags.IsTransactionAware); } set { SetFlag(Flags.IsTransactionAware, value); } }
        /// <summary>
        /// Checked by Dispose to decide whether an owned transaction still needs rolling back.
        /// </summary>
        private bool IsTransactionCommitedOrRollbacked { get { return GetFlag(Flags.IsTransactionCommitedOrRollbacked); } set { SetFlag(Flags.IsTransactionCommitedOrRollbacked, value); } }
        private bool IsDisposed { get { return GetFlag(Flags.IsDisposed); } set { SetFlag(Flags.IsDisposed, value); } }

        /// <summary>
        /// Turned on by the constructor; BeginTransaction then links the transactional cache to the
        /// end of the transaction.
        /// </summary>
        private bool TransactionCacheActive { get { return GetFlag(Flags.TransactionCacheActive); } set { SetFlag(Flags.TransactionCacheActive, value); } }

        public delegate void OnEndTransactionEventHandler(bool commit);

        /// <summary>
        /// Subscriptions are combined into the delegate kept in the context storage rather than in
        /// this object, so handlers added through one context fire when the owning context ends the
        /// transaction.
        /// </summary>
        public event OnEndTransactionEventHandler EndTransaction 
        { 
            add { EndTransactionHandler = (OnEndTransactionEventHandler) Delegate.Combine(EndTransactionHandler, value); }
            remove { EndTransactionHandler = (OnEndTransactionEventHandler) Delegate.Remove(EndTransactionHandler, value); }
        }

        /// <summary>
        /// Backed by the END_TRANSACTION slot of the storage, which every context using that
        /// storage shares.
        /// </summary>
        private OnEndTransactionEventHandler EndTransactionHandler 
        {
            get { return (OnEndTransactionEventHandler)contextStorage.Get(END_TRANSACTION); } 
            set { contextStorage.Set(END_TRANSACTION, value); }
        }

        /// <summary>
        /// Holds the shared CONNECTION, TRANSACTION, COMMAND and END_TRANSACTION slots;
        /// AttachToCurrentThread reassigns it.
        /// </summary>
        private IContextStorage contextStorage;
        /// <summary>
        /// Stack captured in the constructor and reported by the finalizer when a context is never
        /// disposed.
        /// </summary>
        private string contextCreationStackTrace;

        private const string CONNECTION = "Connection";
        private const string TRANSACTION = "Transaction";
        private const string COMMAND = "Command";
        private const string END_TRANSACTION = "EndTransaction";

        /// <summary>
        /// Byte-sized flag set; the eight values use bits 0 to 7, so all of them fit in one byte.
        /// </summary>
        [Flags]
        private enum Flags : byte
        {
            AllowLogMessagesInDb = 1,
            IsConnectionOwner = 1 << 1,
            IsTransactionOwner = 1 << 2,
            IsBatchOwner = 1 << 3,
            IsTransactionAware = 1 << 4,
            IsTransactionCommitedOrRollbacked = 1 << 5,
            IsDisposed = 1 << 6,
            TransactionCacheActive = 1 << 7,
        }

        /// <summary>
        /// Either created by this context, which then owns it, or taken from the storage.
        /// </summary>
        private IDbConnection connection;
        /// <summary>
        /// Separate, lazily created connection used only for database logging.
        /// </summary>
        private IDbConnection loggingConnection;
        /// <summary>
        /// Null when no transaction exists; otherwise it may be one begun by another context
        /// sharing the storage.
        /// </summary>
        private IDbTransaction transaction;
        private Flags flags;

        /// <summary>
        /// Transactional cache instance obtained in BeginTransaction while the cache is active.
        /// </summary>
        private TransactionalCache tc = null;

        /// <summary>
        /// The default context always joins or begins a transaction.
        /// </summary>
        public static MyDbContext GetDbContext()
        {
            return GetDbContext(true);
        }

        /// <summary>
        /// Opens the connection, which does nothing when a shared one is already open, and, if
        /// asked, joins or begins a transaction. On any failure the half-built context is disposed,
        /// closing a connection it owns, and the exception is rethrown with its original stack.
        /// </summary>
        public static MyDbContext GetDbContext(bool needTransaction)
        {
            MyDbContext context = new MyDbContext();

            try
            {
                context.Open();
                if (needTransaction)
                    context.BeginTransaction();
            }
            catch
            {
                context.Dispose();
                throw;
            }

            return context;
        }

        /// <summary>
        /// Looks at the storage rather than at an instance, so it reports a transaction begun by
        /// any context sharing the storage.
        /// </summary>
        public static bool ContextHasTransaction()
        {
            IContextStorage context = GetContextStorage();
            object transaction = context.Get(TRANSACTION);

            if (transaction == null)
                return false;
            else
                return true;

        }

        /// <summary>
        /// Identifies the stored transaction by its object hash code; throws when no transaction is
        /// stored.
        /// </summary>
        internal static int GetCurrentTransactionId()
        {
            IContextStorage context = GetContextStorage();
            object transaction = context.Get(TRANSACTION);

            if (transaction == null)
                throw new InvalidOperationException("You aren't in a transaction");

            return transaction.GetHashCode();
        }

        /// <summary>
        /// Only disposing calls do work, and a repeated call is ignored once IsDisposed is set. A
        /// context that does not own the connection returns after releasing a batch command it
        /// owns, leaving the connection and transaction to the owner.
        /// </summary>
        private void Dispose(bool disposing)
        {
            TraceAction("Dispose");

            if (!disposing || IsDisposed)
                return;

            // The batch command lives in the shared slot, so the slot is cleared as well as the
            // command disposed.
            if (IsBatchOwner)
            {
                AbstractCommandWrapper cmd = (AbstractCommandWrapper)contextStorage.Get(COMMAND);
                if (cmd != null)
                {
                    cmd.Dispose();
                    contextStorage.Set(COMMAND, null);
                }
            }

            if (!IsConnectionOwner)
                return;

            // Marked before cleanup so that a repeated Dispose returns at the check above.
            IsDisposed = true;
            try
            {
                // An owned transaction that was neither committed nor rolled back is rolled back
                // here, so leaving a using block early undoes its work. When beginning it failed
                // there is none to roll back.
                if (connection.State != ConnectionState.Closed && IsTransactionOwner && !IsTransactionCommitedOrRollbacked && transaction != null)
                    Rollback();
            }
            finally
            {
                // Close sits in finally so the connection is closed even when the rollback throws.
                LogMessageInDb(GetHashCode() + " MyDbContext Close connection " + connection.GetHashCode());
                connection.Close();
            }
            // The storage and the logging connection are released after the connection has been
            // closed.
            DisposeContextStorage();
            DisposeLoggingConnection();
        }

        public void DisposeContextStorage()
        {
            if (contextStorage != null) contextStorage.Dispose();
        }

        /// <summary>
        /// Suppressing finalization means the finalizer below runs only for contexts that were
        /// never disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reports a context that was collected without Dispose, together with the stack where it
        /// was created; the assert fires in debug builds.
        /// </summary>
        ~MyDbContext()
        {
            string message = GetHashCode() + " DbContext not closed " + contextCreationStackTrace;
            ErrorManager.Publish(new Exception(message));
            Debug.Assert(false, message);
        }

        /// <summary>
        /// Private, so contexts come from GetDbContext. Reuses the connection and transaction
        /// stored for the current logical call when present; otherwise it creates a connection,
        /// stores it for later contexts and becomes its owner. Joining a stored transaction never
        /// makes this context its owner.
        /// </summary>
        private MyDbContext()
        {
            TransactionCacheActive = true;

            contextCreationStackTrace = Util.GetStackTrace();
            string stackTrace = null;
            // Line breaks become tabs so the whole stack fits in one log message.
            if (contextCreationStackTrace != null)
                stackTrace = contextCreationStackTrace.Replace("\r\n", "\t");
            else
                stackTrace = "No stack";
            LogMessageInDb("MyDbContext ctor - enter - stack " + stackTrace);

            contextStorage = GetContextStorage();
            object connectionObj = contextStorage.Get(CONNECTION);
            if (connectionObj == null)
            {
                IDbConnection newConnection = CreateNewConnection();
                contextStorage.Set(CONNECTION, newConnection);
                connection = newConnection;
                LogMessageInDb("MyDbContext ctor - !!!!!!!!!!!! new connection - hashcode " + connection.GetHashCode());
            }
            else
            {
                connection = (IDbConnection)connectionObj;
                LogMessageInDb("MyDbContext ctor - connection found in context - hashcode " + connection.GetHashCode());
            }

            object transactionObj = contextStorage.Get(TRANSACTION);
            if (transactionObj == null)
            {
                transaction = null;
                LogMessageInDb("MyDbContext ctor - no transaction found in context");
            }
            else
            {
                transaction = (IDbTransaction)transactionObj;
                LogMessageInDb("MyDbContext ctor - transaction found in context - hashcode " + transaction.GetHashCode());
            }

            LogMessageInDb("MyDbContext ctor - exit - context created - hashcode " + GetHashCode());
        }

        /// <summary>
        /// True both for a joined transaction and for one this context began.
        /// </summary>
        public bool IsInTransaction()
        {
            return transaction != null;
        }

        #region IDbConnection Members

        /// <summary>
        /// The connection-level interface members throw, so callers using the interface can only
        /// create commands; opening, transactions and closing stay with this class.
        /// </summary>
        string IDbConnection.ConnectionString
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }

        }

        int IDbConnection.ConnectionTimeout
        {
            get { throw new InvalidOperationException(); }
        }

        string IDbConnection.Database
        {
            get { throw new InvalidOperationException(); }
        }

        ConnectionState IDbConnection.State
        {
            get { throw new InvalidOperationException(); }
        }

        void IDbConnection.Open()
        {
            throw new InvalidOperationException();
        }

        void IDbConnection.Close()
        {
            throw new InvalidOperationException();
        }

        void IDbConnection.ChangeDatabase(string database)
        {
            throw new InvalidOperationException();
        }

        IDbTransaction IDbConnection.BeginTransaction()
        {
            throw new InvalidOperationException();
        }

        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel isoLevel)
        {
            throw new InvalidOperationException();
        }

        IDbCommand IDbConnection.CreateCommand()
        {
            return InternalCreateCommand();
        }

        #endregion

        #region Methods

        /// <summary>
        /// During a batch this returns the shared batch command instead of a new one.
        /// </summary>
        public IDbCommand CreateCommand()
        {
            return InternalCreateCommand();
        }

        /// <summary>
        /// Open the connection to database
        /// </summary>
        /// <returns>boolean - if openWasPerformed</returns>
        private bool Open()
        {
            // Returns false when a shared connection is already open, so only the first context
            // actually opens it.
            bool openWasPerformed = false;
            LogMessageInDb("MyDbContext Open - enter");
            if (connection.State == ConnectionState.Open)
                LogMessageInDb("MyDbContext Open - context already open");
            else
            {
                try
                {
                    LogMessageInDb("MyDbContext Open - !!!!!!!!!!!!!!! before context opening");
                    connection.Open();
                    LogMessageInDb("MyDbContext Open - after context opening - connection hashcode " + connection.GetHashCode());

                }
                catch (Exception ex)
                {
                    // The raw exception is published before being translated into a data-access
                    // exception for the caller.
                    ErrorManager.Publish(ex);
                    throw DALExceptionTranslator.Translate(ex);
                }
                openWasPerformed = true;
            }

            LogMessageInDb("MyDbContext Open - exit");

            return openWasPerformed;
        }

        /// <summary>
        /// Commit the current transaction
        /// </summary>
        /// <returns>boolean - if transaction was commited</returns>
        public bool Commit()
        {
            IsTransactionCommitedOrRollbacked = true;
            LogMessageInDb("MyDbContext Commit - enter");
            if (!IsTransactionAware)
                throw new Exception("You aren't in a transaction");
            if (transaction == null && IsTransactionAware)
                throw new Exception("Invalid state");
            // Example: an outer GetDbContext begins transaction T; an inner one finds T in the
            // storage and does not own it, so the inner Commit returns false and only the outer
            // Commit reaches the database.
            return InternalCommit();
        }

        /// <summary>
        /// Rollback the current transaction
        /// </summary>
        /// <returns>boolean - if transaction was rollbacked</returns>
        public bool Rollback()
        {
            IsTransactionCommitedOrRollbacked = true;
            LogMessageInDb("MyDbContext Rollback - enter");
            if (!IsTransactionAware)
                throw new Exception("You aren't in a transaction");
            if (transaction == null && IsTransactionAware)
                throw new Exception("Invalid state");
            // As with Commit, only the owning context rolls back; other contexts log and return
            // false.
            return InternalRollback();
        }

        /// <summary>
        /// Points this context at the storage of the current logical call and publishes its
        /// connection and transaction there, so contexts created afterwards on that call reuse
        /// them. Always returns true.
        /// </summary>
        public bool AttachToCurrentThread()
        {
            contextStorage = GetContextStorage();
            contextStorage.Set(CONNECTION, connection);
            contextStorage.Set(TRANSACTION, transaction);

            return true;
        }

        /// <summary>
        /// Joins the stored transaction or begins a new one, returning true only when it began one
        /// and therefore owns it.
        /// </summary>
        private bool BeginTransaction()
        {
            bool transactionWasBegan = false;
            LogMessageInDb("MyDbContext BeginTransaction - enter");
            Debug.Assert(connection != null, "Connection is null - strange");

            IsTransactionAware = true;


            // The connection must already be open, as GetDbContext ensures, before a transaction
            // can begin.
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Invalid operation. Connection is closed");

            if (transaction == null)
            {
                transactionWasBegan = true;

                LogMessageInDb("MyDbContext BeginTransaction - !!!!!!!!!! before beginning new transaction");

                transaction = BeginNewTransaction();

                LogMessageInDb("MyDbContext BeginTransaction - after beginning new transaction - hashcode " + transaction.GetHashCode());
                contextStorage.Set(TRANSACTION, transaction);
            }
            else
                LogMessageInDb("MyDbContext BeginTransaction - returning old transaction");

         // The cache handler is added only by the context that began the transaction, so it is
         // registered once per real transaction; joining contexts still receive the cache
         // instance.
         if (TransactionCacheActive)
			{
                TransactionalCache.CheckStatus();
                tc = TransactionalCache.GetInstance();
				if (transactionWasBegan)
					EndTransaction += new OnEndTransactionEventHandler(tc.OnEndTransactionEventHandler);
			}
			LogMessageInDb("MyDbContext BeginTransaction - exit");
			return transactionWasBegan;
        }

        /// <summary>
        /// Starts a batch on a command and stores it in the shared COMMAND slot, so every
        /// CreateCommand call on contexts sharing the storage returns it until EndBatch.
        /// </summary>
        public void BeginBatch()
        {
            AbstractCommandWrapper batchCommand = (AbstractCommandWrapper)InternalCreateCommand();
            batchCommand.BeginBatch();
            contextStorage.Set(COMMAND, batchCommand);
            IsBatchOwner = true;
        }

        /// <summary>
        /// Completes the batch held in the storage, disposes the command and empties the slot so
        /// that later commands are created normally; throws if no batch is active.
        /// </summary>
        public object EndBatch()
        {
            AbstractCommandWrapper batchCommand = (AbstractCommandWrapper)contextStorage.Get(COMMAND);
            if (batchCommand == null)
                throw new InvalidOperationException("You must call BeginBatch first.");

            object batchResult = batchCommand.EndBatch();

            batchCommand.Dispose();
            contextStorage.Set(COMMAND, null);
            return batchResult;
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// A batch command in the storage takes priority; otherwise a new command is created on the
        /// open connection.
        /// </summary>
        private IDbCommand InternalCreateCommand()
        {
            IDbCommand cmd = (IDbCommand)contextStorage.Get(COMMAND);
            if (cmd != null)
                return cmd;

            Debug.Assert(connection != null, "Connection is null - strange");
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Invalid operation. Connection is closed");

            return connection.CreateCommand();
        }

        private bool InternalCommit()
        {
            bool transactionCommited = false;

            LogMessageInDb("MyDbContext InternalCommit - enter");

            if (IsTransactionOwner)
            {
                transactionCommited = true;

                // Handlers run, and are cleared, before the database commit is issued.
                OnEndTransaction(true);

                LogMessageInDb("MyDbContext InternalCommit - !!!!!!!!!! before real commit called - hashcode - "
                               + transaction.GetHashCode());
                PrivateCommit(transaction);
                LogMessageInDb("MyDbContext InternalCommit - after real commit called");

                transaction = null;
                // Contexts created later in the call must not join the finished transaction.
                contextStorage.Set(TRANSACTION, null);
            }
            else
            {
                LogMessageInDb("MyDbContext InternalCommit - no real commit called - dummy transaction - hashcode - "
                               + transaction.GetHashCode());
            }

            LogMessageInDb("MyDbContext InternalCommit - exit");

            return transactionCommited;
        }

        private bool InternalRollback()
        {
            bool transactionRollbacked = false;

            LogMessageInDb("MyDbContext InternalRollback - enter");

            if (IsTransactionOwner)
            {
                transactionRollbacked = true;
                // Handlers receive false so they can discard work tied to this transaction.
                OnEndTransaction(false);
                LogMessageInDb("MyDbContext InternalRollback - !!!!!!!!!!!!! before real commit called - hashcode - "
                               + transaction.GetHashCode());
                PrivateRollback(transaction);
                LogMessageInDb("MyDbContext InternalRollback - after real commit called");
                // Contexts created afterwards on the same storage start a fresh transaction
                // instead of joining the rolled-back one.
                contextStorage.Set(TRANSACTION, null);
            }
            else
            {
                LogMessageInDb("MyDbContext InternalRollback - no real commit called - dummy transaction - hashcode - "
                               + transaction.GetHashCode());
            }


            LogMessageInDb("MyDbContext InternalCommit - exit");

            return transactionRollbacked;
        }

        /// <summary>
        /// Takes the handler chain from the storage and clears it before invoking it, so each
        /// subscriber runs once per transaction end and the next transaction starts with no
        /// handlers.
        /// </summary>
        private void OnEndTransaction(bool commit)
        {
            OnEndTransactionEventHandler myHandler = EndTransactionHandler;
            EndTransactionHandler = null;
            if (null != myHandler) myHandler(commit);
        }

        private IDbTransaction BeginNewTransaction()
        {
            // Ownership is recorded before the provider call is made.
            IsTransactionOwner = true;
            IDbTransaction transaction = connection.BeginTransaction();
            TraceAction("Begin a new transaction " + transaction.GetHashCode());
            return transaction;
        }

        private IDbConnection CreateNewConnection()
        {
            // The context that creates the connection is the one that closes it in Dispose.
            IsConnectionOwner = true;
            IDbConnection conn = Database.GetConnection();
            TraceAction("Create a new connection " + conn.GetHashCode());
            return conn;
        }

        /// <summary>
        /// Each call asks the factory for the logical-call-context storage; contexts share state
        /// through the object it returns.
        /// </summary>
        private static IContextStorage GetContextStorage()
        {
            return ContextStorageFactory.GetContext(
                ContextStorageFactory.ContextType.LogicalCallContext);
        }

        /// <summary>
        /// The commit itself is delegated to DALUtil, then traced with the transaction hash code.
        /// </summary>
        private void PrivateCommit(IDbTransaction tran)
        {
            DALUtil.Commit(tran);

            TraceAction("Commit " + tran.GetHashCode());
        }

        private void PrivateRollback(IDbTransaction tran)
        {
            DALUtil.Rollback(tran);

            TraceAction("Rollback " + tran.GetHashCode());
        }

        #endregion

        #region TraceAction (console)

        /// <summary>
        /// Debug.WriteLine is compiled only into debug builds.
        /// </summary>
        private void TraceAction(string message)
        {
            Debug.WriteLine("MyDBContext: " + this.ToString() + " : " + message);
        }

        #endregion

        #region Logging in DB
        private void DisposeLoggingConnection()
        {
            if (loggingConnection != null)
            {
                loggingConnection.Close();
            }
        }

        /// <summary>
        /// Created on first use and kept separate from the context's connection, so log commands
        /// carry none of this context's transaction.
        /// </summary>
        private IDbConnection GetLoggingConnection()
        {
            if (loggingConnection == null)
            {
                loggingConnection = Database.GetConnection();
            }
            return loggingConnection;
        }

        /// <summary>
        /// With Conditional DEBUG, calls and their argument expressions are dropped from non-debug
        /// builds, so the string building at every call site costs nothing there.
        /// </summary>
        [Conditional("DEBUG")]
        private void LogMessageInDb(string messageToLog)
        {
            Debug.WriteLine(messageToLog);
            // Database logging runs only when the flag is set, opening the logging connection if
            // needed.
            if (AllowLogMessagesInDb)
            {
                IDbConnection lconnection = GetLoggingConnection();

                if (lconnection.State != ConnectionState.Open)
                {
                    lconnection.Open();
                }

                IDbCommand cmd = lconnection.CreateCommand();

                try
                {
                    // Quotes are doubled so the message stays inside the N'...' literal, and line
                    // breaks become spaces so the -- comment covers the whole message.
                    string safeMessage = (messageToLog ?? string.Empty)
                        .Replace("'", "''").Replace("\r", " ").Replace("\n", " ");
                    // The statement is only a SQL comment passed to sp_executesql, so it sends the
                    // text to the server without reading or changing data.
                    cmd.CommandText =
                        String.Format("sp_executesql N'--{0}'", safeMessage);
                    cmd.ExecuteScalar();
                }
                finally { if (cmd != null) cmd.Dispose(); }
            }
        }

        #endregion
    }
}
