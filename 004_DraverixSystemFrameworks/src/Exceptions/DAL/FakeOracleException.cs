/*
 * Copies an OracleException's message, source and numeric code into a serializable SystemException
 * with no inner exception, built through the internal CreateInstanceFrom factory.
 */
using System;
using System.Runtime.Serialization;
using System.Data.OracleClient;

namespace Draverix.SystemFrameworks.Exceptions.DAL
{
	[Serializable]
	public class FakeOracleException : System.SystemException
	{
		private int code = 0;
		private FakeOracleException()
		{
		}
		public int Code
		{
			get{ return(code);}
		}
		private FakeOracleException( OracleException oe ) :
			base( oe.Message, null )
		{
			Source = oe.Source;
			code=oe.Code;
		}

		internal static FakeOracleException CreateInstanceFrom(OracleException oe )
		{
			return( new FakeOracleException( oe ));
		}

		protected FakeOracleException(SerializationInfo info, StreamingContext context) : base (info, context) {}
	}
}
