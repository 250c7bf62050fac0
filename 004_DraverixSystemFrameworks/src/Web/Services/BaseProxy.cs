/*
 * Routes SOAP proxy calls through the MSXML XMLHTTP component. BaseProxy hands out an
 * XmlHttpWebRequest, which keeps the headers and the request body in memory. Its GetResponse makes
 * one synchronous XMLHTTP call with those headers and that body and wraps the finished request in
 * an XmlHttpWebResponse. The response parses the raw header text and returns the body bytes when
 * GetResponseStream is called.
 */
using System;
using System.Web.Services.Protocols;
using System.Net;
using System.IO;
using MSXMLLib;

namespace Draverix.SystemFrameworks.Web.Services
{
	public class BaseProxy : SoapHttpClientProtocol
	{
		protected override WebRequest GetWebRequest(Uri uri)
		{
			return new XmlHttpWebRequest(uri);
		}
	}	

	public class XmlHttpWebRequest : WebRequest
	{
		public const string ContentTypeKey = "Content-Type";

		string						uri;
		string						method;
		XMLHTTPRequestClass			request = new XMLHTTPRequestClass();
		WebHeaderCollection			headers = new WebHeaderCollection();
		MemoryStream				stream = new MemoryStream();

		public XmlHttpWebRequest(Uri uri)
		{
			this.uri = uri.ToString();
		}
		#region Properties
		public override string ContentType
		{
			get
			{
				return headers[ContentTypeKey];
			}
			set
			{
				headers[ContentTypeKey] = value;
			}
		}

		public override string Method
		{
			get
			{
				return method;
			}
			set
			{
				method = value;
			}
		}
		public override WebHeaderCollection Headers
		{
			get
			{
				return headers;
			}
		}		
		#endregion

		public override Stream GetRequestStream()
		{
			return stream;
		}

		public override WebResponse GetResponse()
		{
			// The false argument makes the call synchronous, so send returns only after the
			// response has arrived. The two nulls leave the user and password unset.
			request.open(method, uri, false, null, null);
			for(int i = 0; i < headers.Count; i++)
			{
				request.setRequestHeader(headers.GetKey(i), headers[i]);		
			}
			request.send(stream.ToArray());
			return new XmlHttpWebResponse(request);
		}
	}

	public class XmlHttpWebResponse : WebResponse
	{

		private XMLHTTPRequestClass request;
		private WebHeaderCollection headers;

		public XmlHttpWebResponse(XMLHTTPRequestClass request)
		{
			this.request = request;
		}

		public override Stream GetResponseStream()
		{
			// headers is filled only here, so Headers and ContentType depend on this method having
			// run.
			headers = new WebHeaderCollection();

			string allHeaders = request.getAllResponseHeaders();
			string[] headerLines = allHeaders.Split(new char[]{'\r', '\n'});
			for(int i = 0; i < headerLines.Length; i++)
			{
				string line = headerLines[i];
				int separator = line.IndexOf(':');
				// A line such as "Content-Type: text/xml" splits at the first colon into the key
				// Content-Type and the value text/xml. Empty lines left by splitting on CR and LF
				// have no colon and are skipped.
				if(separator > 0)
				{
					string key = line.Substring(0, separator);
					string value = line.Substring(separator + 1).TrimStart();
					headers[key] = value;
				}
			}
			return new MemoryStream((byte[])request.responseBody);
		}
	
		#region Properties
		public override string ContentType
		{
			get
			{
				return headers["Content-Type"];
			}
		}

		public override WebHeaderCollection Headers
		{
			get
			{
				return headers;
			}
		}
		#endregion
	}

}
