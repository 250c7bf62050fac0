/*
 * Base exception type for application errors; every constructor only forwards to
 * ApplicationException, and the serialization constructor lets the runtime formatter rebuild
 * instances.
 */
using System;
using System.Runtime.Serialization;

namespace Draverix.SystemFrameworks.Exceptions
{
	//Exceptie de baza aplicatie
	[Serializable]
	public class BaseApplicationException : ApplicationException
	{
		protected BaseApplicationException() : base() {}

		public BaseApplicationException(string message) : base(message) {}

		public BaseApplicationException(SerializationInfo info, StreamingContext context) : base (info, context) {}

		public BaseApplicationException(string message, Exception innerException) : base(message, innerException) {}
	}
}
