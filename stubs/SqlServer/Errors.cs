// A stand-in for SQL Server written for this project: the errors it reports, with SQL Server's
// numbers and English message texts.
namespace SqlServerStandIn
{
	using System;

	/// <summary>
	/// An error sent to the client as an ERROR token.
	/// </summary>
	public sealed class SqlError : Exception
	{
		public int Number;
		public byte Class;
		public byte State = 1;
		public int Line = 1;
		/// <summary>
		/// True when the rest of the batch is not run, as for compile errors and deadlocks.
		/// </summary>
		public bool AbortsBatch;
		/// <summary>
		/// True for a deadlock victim, whose transaction is rolled back.
		/// </summary>
		public bool RollsBack;

		public SqlError(int number, byte errorClass, string message, bool abortsBatch)
			: base(message)
		{
			this.Number = number;
			this.Class = errorClass;
			this.AbortsBatch = abortsBatch;
		}

		/// <summary>
		/// Error 102, a syntax error near the given text.
		/// </summary>
		public static SqlError Syntax(int line, string near)
		{
			SqlError error = new SqlError(102, 15, "Incorrect syntax near '" + near + "'.", true);
			error.Line = line;
			return error;
		}

		/// <summary>
		/// Error 1205, the deadlock victim.
		/// </summary>
		public static SqlError Deadlock(int spid)
		{
			SqlError error = new SqlError(1205, 13, "Transaction (Process ID " + spid.ToString() + ") was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", true);
			error.State = 51;
			error.RollsBack = true;
			return error;
		}
	}

	/// <summary>
	/// A failed SQLite call, before it is told in SQL Server's words.
	/// </summary>
	public sealed class SqliteFailure : Exception
	{
		public int Code;
		public int ExtendedCode;

		public SqliteFailure(int code, int extendedCode, string message)
			: base(message)
		{
			this.Code = code;
			this.ExtendedCode = extendedCode;
		}
	}

	/// <summary>
	/// Ends the running batch after an error that aborts it.
	/// </summary>
	public sealed class BatchAbort : Exception
	{
	}
}
