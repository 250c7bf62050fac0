/*
 * Wraps an ADO.NET IDbCommand, passing most members straight to the inner command and adding an
 * optional batching mode plus logging around each execution. In batching mode, each CommandText
 * assignment is appended to a BEGIN ... END; block. Each Execute call only records which kind of
 * execution EndBatch must later perform. So callers run BeginBatch, then set text and call
 * Execute, then call EndBatch. Outside batching, the Execute methods log before and after through
 * the connection wrapper, which must be assigned via ConnectionWrapper first. They also report
 * timeout and deadlock exceptions to DbLogger and rethrow them. Subclasses supply the
 * provider-specific execution and parameter formatting.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Text;

using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.DataAccess.Transactions.Logging;
namespace Draverix.DataAccess.Transactions.Wrappers
{
	/// <summary> 
	/// Summary description for AbstractCommandWrapper
	/// </summary>
	public abstract class AbstractCommandWrapper : IDbCommand
	{
		/// <summary>
		/// The provider command every member forwards to; set once in the constructor and disposed
		/// by Dispose.
		/// </summary>
		private IDbCommand _command;
        /// <summary>
        /// Null until the ConnectionWrapper setter runs; the non-batched Execute methods
        /// dereference it for logging, so it must be set before any real execution.
        /// </summary>
        private AbstractConnectionWrapper _connectionWrapper;		

		// The command can be started in batching mode (nothing in the actual command's command text,
		//    provided that it supports batching).
		protected const int BatchNotStarted = -5;
		// The value means that the command was just placed in batching mode and no class-specific call has been issued.		
		protected const int BatchStarted = -4;
		// The command text was updated, ready to issue ExecuteNonQuery call.
		protected const int ExecNonQuery = -3;
		// The command text was updated, can be executed as scalar
		protected const int ExecScalar = -2;
		// <VALUES > -1 == the batch is started and the command was issued for execute reader, 
		//    based on the command behavior.
		
		// The command text.
		protected StringBuilder commandText;
		
		// The state of the wrapper from the command text generating standpoint.
		private int	state = BatchNotStarted;

		#region Constructors

		protected AbstractCommandWrapper(IDbCommand command)
		{
			if (null == command)
				throw new ArgumentNullException("command", "Invalid Argument - Command");

			_command = command;
		}

		#endregion
						
		#region Methods

		/// <summary>
		/// Disposes only the inner command; the connection wrapper is not touched.
		/// </summary>
		public void Dispose()
		{
			if (null != this.Command)
				this.Command.Dispose();
		}


		#region Batching Management

		/// <summary>
		/// Allowed only from the idle state, so batches cannot nest; the builder starts with the
		/// opening BEGIN and a tab for the first statement.
		/// </summary>
		public virtual void BeginBatch()
		{
			if (state != BatchNotStarted)
				throw new System.InvalidOperationException("Invalid state on BeginBatch.");
			
			state = BatchStarted;
			commandText = new StringBuilder("\nBEGIN\n\t");
		}
		
		public virtual object EndBatch()
		{
			int oldState = state;
			// The state is reset before executing so that IsBatch is false and the Execute call
			// below really runs instead of only recording again.
			state = BatchNotStarted;
												
			// Drops the trailing tab left by the last CommandText append. For example, after
			// BeginBatch and setting "A", the text "\nBEGIN\n\tA;\n\t" becomes
			// "\nBEGIN\n\tA;\nEND;\n".
			commandText.Length -= 1;
			commandText.Append("END;\n");

			Command.CommandText = commandText.ToString();

			// The highest execution kind recorded during the batch picks the call. BatchStarted
			// means no Execute call was made, so nothing runs; values of zero or more are the
			// CommandBehavior from the last ExecuteReader.
			switch(oldState)
			{
				case BatchNotStarted:
					throw new InvalidOperationException("Batch not started.");
				case BatchStarted:
					return null;
				case ExecNonQuery:
					return this.ExecuteNonQuery();
				case ExecScalar:
					return this.ExecuteScalar();
				default:
					return this.ExecuteReader((CommandBehavior)oldState);
			}
		}
    
		/// <summary>
		/// True for every state except BatchNotStarted, including the non-negative CommandBehavior
		/// values stored by ExecuteReader.
		/// </summary>
		public bool IsBatch
		{
			get { return state >= BatchStarted; }
		}
		
    /// <summary>
    /// Appends while batching; otherwise it replaces the command text, exactly like the setter.
    /// </summary>
    public void AppendCommandText(string command)
    {
      CommandText = command; 
    }
    
		public string CommandText
		{
			get { return (IsBatch)?commandText.ToString():Command.CommandText; }
			set
			{
				if (IsBatch)
				{
					// Each statement ends with a semicolon, newline and tab so the next one lines
					// up inside the block.
					commandText.Append(value);
					commandText.Append(";\n\t");
				}
				else 
				{
					Command.CommandText = value;
				}
			}
		}
  
		#endregion


		public int CommandTimeout
		{
			get { return Command.CommandTimeout; }
			set { Command.CommandTimeout = value; }
		}

		public CommandType CommandType
		{
			get { return Command.CommandType; }
			set { Command.CommandType = value; }
		}

		public IDbConnection Connection
		{
			get { return Command.Connection; }
			set { Command.Connection = value; }
		}

		public IDataParameterCollection Parameters
		{
			get { return Command.Parameters; }
		}

		public IDbTransaction Transaction
		{
			get { return Command.Transaction; }
			set { Command.Transaction = value; }
		}

		public UpdateRowSource UpdatedRowSource
		{
			get { return Command.UpdatedRowSource; }
			set { Command.UpdatedRowSource = value; }
		}

		public void Cancel()
		{
			Command.Cancel();
		}

		public IDbDataParameter CreateParameter()
		{
			return Command.CreateParameter();
		}

		public int ExecuteNonQuery()
		{
			if (IsBatch)
      {        
				// Only raises the state from BatchStarted; once scalar or reader execution is
				// recorded, a later ExecuteNonQuery keeps it. Returns -1 because nothing ran.
				if (state < ExecNonQuery) 
          state = ExecNonQuery;
        return -1;
      }

      // The after-execute log sits in finally, so it happens whether the execution succeeds or
      // throws.
      _connectionWrapper.LogCommandBeforeExecute(this);

      int result = 0;
	    try
	    {
	      result = InternalExecuteNonQuery();
	    }
      catch (DALTimeoutPerioadElapsed ex)
      {
        // Timeouts and deadlocks are saved with the connection's status and rethrown unchanged;
        // other exceptions pass through with only the finally logging.
        DbLogger.TheInstance.SaveStatusOnTimeoutException(ex, _connectionWrapper.Connection);
        throw;
      }
      catch (DALDeadlock ex)
      {
        DbLogger.TheInstance.SaveStatusOnDeadlockException(ex, _connectionWrapper.Connection);
        throw;
      }
      finally
      {
        _connectionWrapper.LogCommandAfterExecute(this);
      }

      return result;      
		}
		
    public IDataReader ExecuteReader()
    {
      return this.ExecuteReader(CommandBehavior.Default);
    }

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{			
			if (IsBatch)
			{
				// Overwrites any recorded kind, so reader execution always wins at EndBatch, using
				// the behavior of the last call; the caller gets null instead of a reader.
				state = (int)behavior;
				return null;
			}


      _connectionWrapper.LogCommandBeforeExecute(this);

      IDataReader result = null;
      
      try
      {
        result = InternalExecuteReader(behavior);
      }
      catch (DALTimeoutPerioadElapsed ex)
      {
        DbLogger.TheInstance.SaveStatusOnTimeoutException(ex, _connectionWrapper.Connection);
        throw;
      }
      catch (DALDeadlock ex)
      {
        DbLogger.TheInstance.SaveStatusOnDeadlockException(ex, _connectionWrapper.Connection);
        throw;
      }
      finally
      {
        _connectionWrapper.LogCommandAfterExecute(this);
      }
      
		  return result;
		}

		public object ExecuteScalar()
		{
			if (IsBatch)
			{
				// Raises a BatchStarted or ExecNonQuery state to scalar but never lowers a
				// recorded reader; the boxed -1 is a placeholder result.
				if (state < ExecScalar) 
            state = ExecScalar;
                    
				return -1;
			}

            
      _connectionWrapper.LogCommandBeforeExecute(this);
      object result    = null;           
      try
      {
        result = InternalExecuteScalar();
      }
      catch (DALTimeoutPerioadElapsed ex)
      {
        DbLogger.TheInstance.SaveStatusOnTimeoutException(ex, _connectionWrapper.Connection);
        throw;
      }
      catch (DALDeadlock ex)
      {
        DbLogger.TheInstance.SaveStatusOnDeadlockException(ex, _connectionWrapper.Connection);
        throw;
      }
      finally
      {
        _connectionWrapper.LogCommandAfterExecute(this);
      }      
      return result;
      
		}
		
		/// <summary>
		/// Exposed to subclasses and the assembly so they can reach the provider command directly.
		/// </summary>
		protected internal IDbCommand Command
		{
			get { return _command; }
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("");
			sb.Append("Dumping dbcommand info - " + Command.ToString());
			
			sb.Append("\n- CommandText = " + CommandText);
			sb.Append("\n- CommandTimeout = " + CommandTimeout);
			sb.Append("\n- CommandType = " + CommandType);
			// Requires Connection to be set, or this line throws.
			sb.Append("\n- ConnectionString = " + Connection.ConnectionString);
			sb.Append("\n- ConnectionTimeout = " + Connection.ConnectionTimeout);
			
			
			sb.Append("\n- Parameters : ");
			// Parameters are numbered from 1, and each is formatted by the subclass.
			for (int i = 0; i < Command.Parameters.Count; ++i)
				sb.AppendFormat("\n  {0}. {1}", i+1, GetParameterInfo(Command.Parameters[i]));


			return sb.ToString();
		}

		#endregion
		
		#region Private methods


		protected internal AbstractConnectionWrapper ConnectionWrapper
		{
			// The asserts run only in debug builds; in release a null value passes through.
			get  {Debug.Assert(_connectionWrapper != null, "Oops - connection wrapper is null");
					return _connectionWrapper; }
			set { Debug.Assert(value != null, "Oops - connection wrapper is null");
					_connectionWrapper = value; }
		}
		#endregion
		
		#region Private abstract methods
		
		/// <summary>
		/// Subclasses call the provider here; the public Execute methods add batching and logging
		/// around these calls.
		/// </summary>
		public abstract int InternalExecuteNonQuery();
		public abstract IDataReader InternalExecuteReader(CommandBehavior behavior);
		public abstract object InternalExecuteScalar();
		public abstract void Prepare();
		
		#endregion
		
		#region Protected abstract methods
		/// <summary>
		/// Receives each entry of the inner command's Parameters collection for ToString.
		/// </summary>
		protected abstract string GetParameterInfo(object parameter);
		
		#endregion
		
		#region Casts
		
		/// <summary>
		/// Unwraps to the provider command. The assert fires only in debug builds; in release a
		/// mismatched command makes the cast throw InvalidCastException.
		/// </summary>
		public static explicit operator SqlCommand(AbstractCommandWrapper wrapper)
		{
			Debug.Assert(wrapper.Command is SqlCommand, 
				"Logic error - Current command is not a SqlCommand");
			return (SqlCommand)(wrapper.Command);
		}

		public static explicit operator OracleCommand(AbstractCommandWrapper wrapper)
		{
			Debug.Assert(wrapper.Command is OracleCommand, 
				"Logic error - Current command is not a OracleCommand");
			return (OracleCommand)(wrapper.Command);
		}
		#endregion		
  }
}
