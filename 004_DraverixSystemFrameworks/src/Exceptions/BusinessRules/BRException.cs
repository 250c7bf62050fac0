/*
 * Defines a serializable hierarchy of business-rule exceptions rooted at BRException, which
 * derives from ApplicationException. Each subclass passes a message and an optional inner
 * exception to the base. Some subclasses build that message themselves, as fixed or formatted
 * text. Every class declares a protected serialization constructor that chains to the base, so a
 * thrown instance can be rebuilt after it is serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Draverix.SystemFrameworks.Exceptions.BusinessRules
{
	[Serializable()]
	public class BRException : ApplicationException 
	{
		/// <summary>
		/// Private, so neither callers nor subclasses can build a BRException without a message;
		/// every public path supplies at least a message.
		/// </summary>
		private BRException() : base() {}
        public BRException(String message)
            : base(message, null)
        {
        }
        public BRException(String message, System.Exception innerException)
            : base(message, innerException)
        {
        }
        
		/// <summary>
		/// Used by the runtime formatter when a serialized exception is rebuilt. It is protected so
		/// that each subclass can chain its own serialization constructor to it.
		/// </summary>
		protected BRException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

    [Serializable()]
    public class BRLoginCredentialsDoNotMatch : BRException
    {
        public BRLoginCredentialsDoNotMatch(String message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        protected BRLoginCredentialsDoNotMatch(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }

    [Serializable()]
    public class BRLoginAccountLocked : BRException
    {
        public BRLoginAccountLocked(String message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        protected BRLoginAccountLocked(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }

    [Serializable()]
    public class BRLoginUnknownException : BRException
    {
        public BRLoginUnknownException(String message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        protected BRLoginUnknownException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }

    [Serializable()]
    public class SessionExpiredException : BRException
    {
        /// <summary>
        /// Fixed message and no inner exception; callers cannot supply their own text.
        /// </summary>
        public SessionExpiredException()
            : base("Sesiunea de lucru a expirat.", null)
        {
        }

        protected SessionExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidSessionException : BRException
    {
        public InvalidSessionException()
            : base("Invalid session. Guid is empty", null)
        {
        }

        protected InvalidSessionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnknownSessionException : BRException
    {
        /// <summary>
        /// The session id is formatted into the message in its default Guid string form, between
        /// single quotes.
        /// </summary>
        public UnknownSessionException(Guid sessionId)
            : base(string.Format("Unknown session: '{0}'.", sessionId), null)
        {
        }

        protected UnknownSessionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    
    [Serializable()]
    public class ServerIsDownException : BRException
    {
        public ServerIsDownException()
            : base("Serverul nu poate fi contactat !", null)
        {
        }

        /// <summary>
        /// Same fixed message as the parameterless constructor, but keeps the underlying failure as
        /// the inner exception.
        /// </summary>
        public ServerIsDownException(Exception innerException)
            : base("Serverul nu poate fi contactat !", innerException)
        {
        }

        protected ServerIsDownException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class BRNormMarkedAsReadOnly : BRException
    {
        public BRNormMarkedAsReadOnly(String message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        protected BRNormMarkedAsReadOnly(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class BRClientMonitorInstancesException : BRException
    {
        /// <summary>
        /// Builds a two-line message: Environment.NewLine splits the text and maxInstances fills
        /// the second placeholder, so a value of 3 makes the message end with "este 3.".
        /// </summary>
        public BRClientMonitorInstancesException(int maxInstances)
            : base(string.Format("Numarul maxim de aplicatii de monitorizare{0} deschise simultan este {1}.", System.Environment.NewLine, maxInstances), null)
        {
        }

        protected BRClientMonitorInstancesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
