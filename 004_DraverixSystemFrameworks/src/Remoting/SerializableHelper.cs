/*
 * Turns objects into binary bytes or SOAP XML text and back, using the formatters built by the two
 * Get methods. Both formatters use TypeFilterLevel.Full and FormatterAssemblyStyle.Simple, so
 * assembly names are written without version, culture or key.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;

namespace Draverix.SystemFrameworks.Remoting
{
	public class SerializableHelper
	{
		#region BinaryFormatter

		public static byte[] BinarySerialize(object obj)
		{
			using(MemoryStream ms=new MemoryStream())
			{
				BinaryFormatter bf=GetBinaryFormatter();

				bf.Serialize(ms,obj);
				
				return ms.ToArray();
				
			}
		}
		
		public static object BinaryDeserialize(byte[] data)
		{
			using(MemoryStream ms=new MemoryStream(data))
			{
				
				BinaryFormatter bf=GetBinaryFormatter();
				return bf.Deserialize(ms);
				
			}
		}

		public static BinaryFormatter GetBinaryFormatter()
		{
			BinaryFormatter bf=new BinaryFormatter();
			
			bf.FilterLevel=TypeFilterLevel.Full;

			bf.AssemblyFormat=FormatterAssemblyStyle.Simple;
			
			return bf;
		}

		#endregion
		
		#region Soap Formatter


		public static string SoapSerialize(object obj)
		{
			using(MemoryStream ms=new MemoryStream())
			{

				SoapFormatter sf=GetSoapFormatter();

				sf.Serialize(ms,obj);
				// GetBuffer returns the stream's whole internal array, which can be longer than
				// the data, so only ms.Length bytes are decoded as UTF-8.
				return Encoding.UTF8.GetString(ms.GetBuffer(),0,(int )ms.Length);

			}
		}
		public static object SoapDeserialize(string xml)
		{
			// Encodes the text back to UTF-8 bytes, matching SoapSerialize.
			using(MemoryStream ms=new MemoryStream(Encoding.UTF8.GetBytes(xml)))
			{
				SoapFormatter sf=GetSoapFormatter();

				return sf.Deserialize(ms);

			}
		}

		public static SoapFormatter GetSoapFormatter()
		{
			SoapFormatter sf=new SoapFormatter();
			
			sf.FilterLevel=TypeFilterLevel.Full;
			
			sf.AssemblyFormat=FormatterAssemblyStyle.Simple;

			return sf;
		}
		#endregion

	}
}
