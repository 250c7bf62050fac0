/*
 * Defines the exceptions that the data-access layer throws, each deriving from DALException, which
 * derives from BaseApplicationException. DALException copies the SQL Server error number from the
 * inner exception when that exception is a SqlException, so a catch site can read the server's
 * code from Number. The subclasses add no state of their own; the type alone tells a handler which
 * failure occurred. Some subclasses take a caller's message and cause, and others build a fixed or
 * formatted message and pass a null cause. Every class has a protected serialization constructor
 * that chains to its base so instances can cross a serialization boundary.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using Draverix.SystemFrameworks.ApplicationConfiguration;

namespace Draverix.SystemFrameworks.Exceptions.DAL
{
	/// <summary>
	/// Database Exception classes
	/// </summary>
	#region DALException
	[System.Serializable]
	public class DALException : BaseApplicationException
	{
		/// <summary>
		/// Holds the server error number; it stays 0 when there is no inner SqlException.
		/// </summary>
		private int number = 0;

		public int Number
		{
			get
			{
				return this.number;
			}
			set
			{
				this.number = value;
			}
		}
	
		/// <summary>
		/// Being private, this constructor blocks creation without a message; subclasses must chain
		/// to the (message, innerException) constructor or to the serialization constructor.
		/// </summary>
		private DALException()
		{

		}

		public DALException(string message, Exception innerException) : base(message, innerException)
		{
			// The "as" cast yields null for a null cause or any other exception type, so Number
			// keeps its default of 0. For example, an inner SqlException whose Number is 42 gives
			// this exception Number 42.
			SqlException ConcreteInnerException = innerException as SqlException;

			if (ConcreteInnerException != null)
			{
				this.Number = ConcreteInnerException.Number;
			}
		}

		/// <summary>
		/// This constructor reads nothing beyond what the base reads, and this class does not
		/// override GetObjectData, so number is not added to the serialized state here.
		/// </summary>
		protected DALException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALMissingPrimaryKeyException
	/// <summary>
	/// Like the other subclasses that take (message, innerException), this passes both straight to
	/// DALException, so Number is still taken from a SqlException cause.
	/// </summary>
	[System.Serializable]
	public class DALMissingPrimaryKeyException : DALException
	{
		public DALMissingPrimaryKeyException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALMissingPrimaryKeyException(SerializationInfo info, StreamingContext context)	: base(info, context)
		{

		}
	}
	#endregion

	#region DALVersionNotFoundException
	/// <summary>
	/// Same pattern: only the type differs, letting callers catch this case on its own.
	/// </summary>
	[System.Serializable]
	public class DALVersionNotFoundException : DALException
	{
		public DALVersionNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALVersionNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALNotNullAllowedException
	[System.Serializable]
	public class DALNotNullAllowedException : DALException
	{
		public DALNotNullAllowedException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALNotNullAllowedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALUniqueConstraintException
	[System.Serializable]
	public class DALUniqueConstraintException : DALException
	{
		public DALUniqueConstraintException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALUniqueConstraintException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALIntegrityConstraintException
	[System.Serializable]
	public class DALIntegrityConstraintException : DALException
	{
		public DALIntegrityConstraintException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALIntegrityConstraintException(SerializationInfo info, StreamingContext context)	: base(info, context)
		{

		}
	}
	#endregion

	#region DALCheckConstraintException
	[System.Serializable]
	public class DALCheckConstraintException : DALException
	{
		public DALCheckConstraintException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALCheckConstraintException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALSyntaxErrorException

	[System.Serializable]
	public class DALSyntaxErrorException : DALException
	{
		public DALSyntaxErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALSyntaxErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALInvalidTableOrViewNameException
	[System.Serializable]
	public class DALInvalidTableOrViewNameException : DALException
	{
		public DALInvalidTableOrViewNameException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALInvalidTableOrViewNameException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALDBConcurrencyException
	/// <summary>
	/// Same pattern; a handler can catch this type apart from the other DALException subclasses.
	/// </summary>
	[System.Serializable]
	public class DALDBConcurrencyException : DALException
	{
		public DALDBConcurrencyException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALDBConcurrencyException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALTooLargeColumnValueException
	[System.Serializable]
	public class DALTooLargeColumnValueException : DALException
	{
		public DALTooLargeColumnValueException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DALTooLargeColumnValueException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion
	
	#region DALProviderNotImplementedException
	[System.Serializable]
	public class DALProviderNotImplementedException : DALException
	{
		/// <summary>
		/// The message reads AppSettings.DbSettings.ProviderType when the exception is built, not
		/// when it is thrown or logged; the cause is null, so Number is 0.
		/// </summary>
		public DALProviderNotImplementedException() : base(string.Format("Provider '{0}' not implemented.", AppSettings.DbSettings.ProviderType), null)
		{
		}

		protected DALProviderNotImplementedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALProviderRecordNotFound
	[System.Serializable]
	public class DALProviderRecordNotFound : DALException
	{
		/// <summary>
		/// With a null cause, Number is always 0 for this type.
		/// </summary>
		public DALProviderRecordNotFound(string message) : base(message, null)
		{
		}

		protected DALProviderRecordNotFound(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALRecordNotFound
	[System.Serializable]
	public class DALRecordNotFound : DALException
	{
		/// <summary>
		/// As above, the cause is null, so Number stays 0 and only the caller's message describes
		/// the failure.
		/// </summary>
		public DALRecordNotFound(string message) : base(message, null)
		{
		}

		protected DALRecordNotFound(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALQueryStatementParameterNotFound
	[System.Serializable]
	public class DALQueryStatementParameterNotFound : DALException
	{
		/// <summary>
		/// The parameter name is formatted into the message; String.Format writes a null name as
		/// empty, giving "Parameter name '' not found.".
		/// </summary>
		public DALQueryStatementParameterNotFound(string parameterName) : base(string.Format("Parameter name '{0}' not found.", parameterName), null)
		{
		}

		protected DALQueryStatementParameterNotFound(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALNonQueryStatementParameterNotFound
	[System.Serializable]
	public class DALNonQueryStatementParameterNotFound : DALException
	{
		/// <summary>
		/// Builds the same message text as the query variant, so only the exception type tells the
		/// two cases apart.
		/// </summary>
		public DALNonQueryStatementParameterNotFound(string parameterName) : base(string.Format("Parameter name '{0}' not found.", parameterName), null)
		{
		}

		protected DALNonQueryStatementParameterNotFound(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALNotInContext
	[System.Serializable]
	public class DALNotInContext : DALException
	{
		/// <summary>
		/// Takes no arguments; the message is fixed and the cause is null.
		/// </summary>
		public DALNotInContext() : base("Any statement must be executed through a context.", null)
		{
		}

		protected DALNotInContext(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALTimeoutPerioadElapsed
	[System.Serializable]
	public class DALTimeoutPerioadElapsed : DALException
	{
		public DALTimeoutPerioadElapsed(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Uses a fixed message but keeps the cause, so a SqlException cause still sets Number.
		/// </summary>
		public DALTimeoutPerioadElapsed(Exception innerException) : base("Operatia nu a putut fi efectuata. Resursele necesare sunt folosite de catre alt utilizator. Incercati din nou.", innerException)
		{
		}

		protected DALTimeoutPerioadElapsed(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion

	#region DALDeadlock
	[System.Serializable]
	public class DALDeadlock : DALException
	{
		/// <summary>
		/// Only the cause is supplied; the message is fixed and Number comes from the cause when it
		/// is a SqlException.
		/// </summary>
		public DALDeadlock(Exception innerException) : base("Deadlock error - Read the log file for details", innerException)
		{
		}

		protected DALDeadlock(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}
	#endregion
}
