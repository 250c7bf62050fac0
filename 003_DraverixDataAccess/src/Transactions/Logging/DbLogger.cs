/*
 * Keeps an in-memory record of database connections, their transactions and the commands run on
 * them, and writes a connection's record to a text file on timeout or deadlock errors. Every
 * logging entry point checks logActive first and does nothing when it is false. Open connections
 * sit in a Hashtable keyed by connection hash code; each ConnectionInfo holds its TransactionInfo
 * records keyed by transaction hash code, plus CommandInfo lists. The expected order per
 * connection is open, optional transaction start, before/after command pairs, commit or rollback,
 * then close, which moves the record into a list of weak references.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.IO;

namespace Draverix.DataAccess.Transactions.Logging
{
    public class DbLogger
    {
        /// <summary>
        /// Created once at type initialization; the constructor is private, so TheInstance is the
        /// only way to reach it.
        /// </summary>
        static DbLogger _theOnlyInstance = new DbLogger();
        /// <summary>
        /// Taken only as a writer lock in SaveStatusOnFatalException, so concurrent file dumps are
        /// serialized; the event methods lock _log.SyncRoot instead.
        /// </summary>
        static ReaderWriterLock databaseLock = new ReaderWriterLock();

        #region data structures
        /// <summary>
        /// Record for one open connection: open and close times, its transactions, the commands run
        /// outside any transaction, and whether a transaction is started but not yet ended.
        /// </summary>
        private class ConnectionInfo
        {
            public int _hashCodeConnection;
            public DateTime _openedAt;
            public DateTime _closedAt;
            /// <summary>
            /// SortedList orders by its int key, so index order is ascending hash code, not start
            /// order; transactions with codes 90 then 12 are listed 12, 90.
            /// </summary>
            public SortedList _transactions;
            public ArrayList _commandsNotInATransaction;
            public bool _isInTransaction;

            public ConnectionInfo(int hashCodeConnection, DateTime openDate)
            {
                _hashCodeConnection = hashCodeConnection;
                _openedAt = openDate;
                _isInTransaction = false;
                _transactions = new SortedList();
                _commandsNotInATransaction = new ArrayList();
            }
        }

        /// <summary>
        /// LogTransactionCommitAndRollbackEvent sets _commited or _rollbacked depending on its flag
        /// and stamps _commitedOrRollbackedAt.
        /// </summary>
        private class TransactionInfo
        {
            public int _hashCodeTransaction;
            public DateTime _startedAt;
            public DateTime _commitedOrRollbackedAt;
            public ArrayList _commandsInTransaction;
            public bool _commited = false;
            public bool _rollbacked = false;

            public TransactionInfo(int hashCodeTransaction, DateTime startDate)
            {
                _hashCodeTransaction = hashCodeTransaction;
                _startedAt = startDate;
                _commandsInTransaction = new ArrayList();
            }
        }

        /// <summary>
        /// _commandInfo is the command's ToString() taken before execution; _finalized turns true
        /// once the after-execute event stamps _endAt.
        /// </summary>
        private class CommandInfo
        {
            public int _hashCodeCommand;
            public DateTime _startedAt;
            public string _commandInfo;
            public DateTime _endAt;
            public bool _finalized;

            public CommandInfo(int hashCodeCommand, DateTime startDate, string commandInfo)
            {
                _hashCodeCommand = hashCodeCommand;
                _startedAt = startDate;
                _commandInfo = commandInfo;
                _finalized = false;
            }
        }


        #endregion

        /// <summary>
        /// _log maps connection hash code to ConnectionInfo for currently open connections;
        /// _logSyncronized is a synchronized wrapper over that same table.
        /// </summary>
        Hashtable _log;
        Hashtable _logSyncronized;
        /// <summary>
        /// Holds WeakReference entries to records of closed connections, which do not keep those
        /// records alive, so garbage collection can reclaim them.
        /// </summary>
        ArrayList _weakLog;
        ArrayList _weakLogSyncronized;

        //Set this property to true to activate logging functionality for database access
        bool logActive = false;


        private DbLogger()
        {
            _log = new Hashtable();
            _logSyncronized = Hashtable.Synchronized(_log);
            _weakLog = new ArrayList();
            _weakLogSyncronized = ArrayList.Synchronized(_weakLog);
        }

        internal static DbLogger TheInstance
        {
            get
            {
                return _theOnlyInstance;
            }
        }

        /// <summary>
        /// Writes the exception and the connection's record to a new file in the current directory,
        /// named with DateTime.Now.Ticks so successive dumps get distinct names. The connection
        /// must still be in _log, that is, opened and not yet closed.
        /// </summary>
        private void SaveStatusOnFatalException(Exception e, IDbConnection cn)
        {
            try
            {
                // Acquire the writer lock.
                databaseLock.AcquireWriterLock(Timeout.Infinite);
                // write all connection info to a file
                int cnCode = cn.GetHashCode();
                Debug.Assert(_log.ContainsKey(cnCode), "Connection not found while trying to log about exception");
                ConnectionInfo cnInfo = (ConnectionInfo)_log[cnCode];

                using (StreamWriter sw = File.CreateText(String.Format(@"DbException_time_{0}.txt", DateTime.Now.Ticks)))
                {
                    sw.WriteLine("->DB EXCEPTION");
                    sw.WriteLine(e.ToString());
                    sw.WriteLine("->INFO about current connection");
                    sw.WriteLine(GetInfoForConnection(cnInfo));

                    sw.WriteLine("->INFO about concurrent connections");
                }
            }
            finally
            {
                // Ensure that the lock is released.
                databaseLock.ReleaseWriterLock();

            }
        }

        /// <summary>
        /// Runs the dump only while logging is active, through the same path used for deadlocks.
        /// </summary>
        internal void SaveStatusOnTimeoutException(Exception e, IDbConnection cn)
        {
            if (logActive)
            {
                SaveStatusOnFatalException(e, cn);
            }
        }


        /// <summary>
        /// Deadlock counterpart of SaveStatusOnTimeoutException, with identical behavior.
        /// </summary>
        internal void SaveStatusOnDeadlockException(Exception e, IDbConnection cn)
        {
            if (logActive)
            {
                SaveStatusOnFatalException(e, cn);
            }
        }

        /// <summary>
        /// Builds the dump text: a header, each command run outside transactions, then each
        /// transaction's commands in the SortedList's key order, each entry starting a new line.
        /// </summary>
        private string GetInfoForConnection(ConnectionInfo cnInfo)
        {
            StringBuilder info = new StringBuilder();
            info.Append("----->Closing connection " + cnInfo);

            for (int i = 0; i < cnInfo._commandsNotInATransaction.Count; i++)
            {
                info.Append("\nCommands \n " + cnInfo._commandsNotInATransaction[i].ToString());
            }

            for (int j = 0; j < cnInfo._transactions.Count; j++)
            {
                TransactionInfo tran = (TransactionInfo)cnInfo._transactions.GetByIndex(j);
                for (int k = 0; k < tran._commandsInTransaction.Count; k++)
                {
                    info.Append("\nCommands \n " + ((CommandInfo)tran._commandsInTransaction[k])._commandInfo);
                }
            }
            return info.ToString();
        }


        /// <summary>
        /// Console counterpart of GetInfoForConnection, writing the same sections with one
        /// WriteLine per entry.
        /// </summary>
        private void DumpInfoOnConnectionCloseEvent(ConnectionInfo cnInfo)
        {
            Console.WriteLine("----->Closing connection " + cnInfo);

            for (int i = 0; i < cnInfo._commandsNotInATransaction.Count; i++)
            {
                Console.WriteLine("Commands \n " + cnInfo._commandsNotInATransaction[i].ToString());
            }

            for (int j = 0; j < cnInfo._transactions.Count; j++)
            {
                TransactionInfo tran = (TransactionInfo)cnInfo._transactions.GetByIndex(j);
                for (int k = 0; k < tran._commandsInTransaction.Count; k++)
                {
                    Console.WriteLine("Commands \n " + ((CommandInfo)tran._commandsInTransaction[k])._commandInfo);
                }
            }
        }

        /// <summary>
        /// Registers a newly opened connection under its hash code; Hashtable.Add throws
        /// ArgumentException if two open connections share that code.
        /// </summary>
        internal void LogConnectionOpenEvent(IDbConnection cn)
        {
            if (logActive)
            {
                int cnCode = cn.GetHashCode();
                Debug.Assert(!_log.ContainsKey(cnCode), "Found a connection in log with the same hash code");
                ConnectionInfo cnInfo = new ConnectionInfo(cnCode, DateTime.Now);
                _logSyncronized.Add(cnCode, cnInfo);
            }
        }

        /// <summary>
        /// Under the table's SyncRoot, which the synchronized wrapper also locks, this stamps the
        /// close time and removes the record; the record then remains only through a weak
        /// reference.
        /// </summary>
        internal void LogConnectionCloseEvent(IDbConnection cn)
        {
            if (logActive)
            {
                int cnCode = cn.GetHashCode();
                //find open cn
                ConnectionInfo cnInfo = null;
                lock (_log.SyncRoot)
                {
                    Debug.Assert(_log.ContainsKey(cnCode), "Connection not found while trying to close it");
                    cnInfo = (ConnectionInfo)(_log[cnCode]);
                    cnInfo._closedAt = DateTime.Now;
                    _log.Remove(cnCode);
                }
                _weakLogSyncronized.Add(new WeakReference(cnInfo));
            }
        }

        /// <summary>
        /// The connection must already be logged as open; SortedList.Add throws if the same
        /// transaction hash code is added twice on one connection.
        /// </summary>
        internal void LogTransactionStartEvent(IDbConnection cn, IDbTransaction tran)
        {
            if (logActive)
            {
                int cnCode = cn.GetHashCode();
                int tranCode = tran.GetHashCode();
                //find open cn

                TransactionInfo transInfo = new TransactionInfo(tranCode, DateTime.Now);
                lock (_log.SyncRoot)
                {
                    Debug.Assert(_log.ContainsKey(cnCode), "Connection not found for current transaction");
                    ConnectionInfo cnInfo = (ConnectionInfo)_log[cnCode];
                    cnInfo._transactions.Add(tranCode, transInfo);
                    cnInfo._isInTransaction = true;
                }
            }
        }

        internal void LogTransactionCommitEvent(IDbConnection cn, IDbTransaction tran)
        {
            LogTransactionCommitAndRollbackEvent(cn, tran, true);
        }

        internal void LogTransactionRollbackEvent(IDbConnection cn, IDbTransaction tran)
        {
            LogTransactionCommitAndRollbackEvent(cn, tran, false);
        }

        /// <summary>
        /// The transaction record stays in the connection's list after it ends, so dumps still show
        /// its commands; only _isInTransaction is cleared.
        /// </summary>
        private void LogTransactionCommitAndRollbackEvent(IDbConnection cn, IDbTransaction tran, bool isCommit)
        {
            if (logActive)
            {
                int cnCode = cn.GetHashCode();
                int tranCode = tran.GetHashCode();
                //find open cn
                lock (_log.SyncRoot)
                {
                    Debug.Assert(_log.ContainsKey(cnCode), "Connection not found for current transaction");
                    ConnectionInfo cnInfo = (ConnectionInfo)_log[cnCode];
                    Debug.Assert(cnInfo._transactions.ContainsKey(tranCode), "Transaction not found in current conenction");
                    TransactionInfo transInfo = (TransactionInfo)cnInfo._transactions[tranCode];
                    if (isCommit)
                    {
                        transInfo._commited = true;
                    }
                    else
                    {
                        transInfo._rollbacked = true;
                    }
                    transInfo._commitedOrRollbackedAt = DateTime.Now;
                    cnInfo._isInTransaction = false;
                }
            }
        }

        /// <summary>
        /// Appends a new CommandInfo to the transaction's list when tran is given, else to the
        /// connection's list of commands outside transactions. The after-execute call must pass the
        /// same connection and transaction so it searches the same list.
        /// </summary>
        internal void LogCommandBeforeExecuteEvent(IDbConnection cn, IDbTransaction tran, IDbCommand cmd)
        {
            if (logActive)
            {
                int cnCode = cn.GetHashCode();
                ArrayList commandsHolder;

                if (tran != null)
                {
                    int tranCode = tran.GetHashCode();
                    //find open cn
                    Debug.Assert(_log.ContainsKey(cnCode), "Connection not found for current transaction");
                    ConnectionInfo cnInfo = (ConnectionInfo)_log[cnCode];
                    TransactionInfo transInfo = (TransactionInfo)cnInfo._transactions[tranCode];
                    commandsHolder = transInfo._commandsInTransaction;
                }
                else
                {
                    Debug.Assert(_log.ContainsKey(cnCode), "Connection not found for current transaction");
                    ConnectionInfo cnInfo = (ConnectionInfo)_log[cnCode];
                    commandsHolder = cnInfo._commandsNotInATransaction;
                }
                int cmdCode = cmd.GetHashCode();
                CommandInfo cmdInfo = new CommandInfo(cmdCode, DateTime.Now, cmd.ToString());
                commandsHolder.Add(cmdInfo);
            }

        }

        /// <summary>
        /// Finds the unfinished entry for this command in the list the before event used and stamps
        /// its end time.
        /// </summary>
        internal void LogCommandAfterExecuteEvent(IDbConnection cn, IDbTransaction tran, IDbCommand cmd)
        {
            if (logActive)
            {

                int cnCode = cn.GetHashCode();
                ArrayList commandsHolder;

                if (tran != null)
                {
                    int tranCode = tran.GetHashCode();
                    //find open cn
                    Debug.Assert(_log.ContainsKey(cnCode), "Connection not found for current transaction");
                    ConnectionInfo cnInfo = (ConnectionInfo)_log[cnCode];
                    TransactionInfo transInfo = (TransactionInfo)cnInfo._transactions[tranCode];
                    commandsHolder = transInfo._commandsInTransaction;
                }
                else
                {
                    Debug.Assert(_log.ContainsKey(cnCode), "Connection not found for current transaction");
                    ConnectionInfo cnInfo = (ConnectionInfo)_log[cnCode];
                    commandsHolder = cnInfo._commandsNotInATransaction;
                }
                int cmdCode = cmd.GetHashCode();
                // The holder stores CommandInfo objects, not int codes; the entry with this code is
                // looked for below, so here the holder only has to hold some command.
                Debug.Assert(commandsHolder.Count > 0, "Command not found");

                CommandInfo cmdInfoFound = null;
                // The loop does not stop at the first match, so the last unfinalized entry with
                // the command's code wins; entries A(code 7, finalized), B(code 7), C(code 9) with
                // cmdCode 7 select B.
                for (int i = 0; i < commandsHolder.Count; i++)
                {
                    CommandInfo cmdInfoFromContainer = (CommandInfo)commandsHolder[i];
                    if (cmdInfoFromContainer._finalized == false && cmdInfoFromContainer._hashCodeCommand == cmdCode)
                    {
                        cmdInfoFound = cmdInfoFromContainer;
                    }
                }

                Debug.Assert(cmdInfoFound != null, "Command not found at the end of the run");
                cmdInfoFound._endAt = DateTime.Now;
                cmdInfoFound._finalized = true;
            }
        }
    }
}
