using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Hosting;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

using Draverix.SystemFrameworks.Web.Services;
using Draverix.SystemFrameworks.Web.Util;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J36, the parts of 004: a SOAP client on BaseProxy calls an ASMX that reads the session,
	/// the application and the request through UserSession, ApplicationResourceManager and
	/// RequestUtil; the string and date helpers.
	/// </summary>
	public class WebTests
	{
		private const string ProbeAsmx = @"<%@ WebService Language=""C#"" Class=""Probe"" %>
using System.Resources;
using System.Web.Services;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Web.Session;
using Draverix.SystemFrameworks.Web.Util;

public class Traduceri : ResourceManager
{
	public override string GetString(string name)
	{
		return ""ro:"" + name;
	}
}

[WebService(Namespace = ""http://draverix.test/"")]
public class Probe : WebService
{
	[WebMethod(EnableSession = true)]
	public string Citeste(string cheie)
	{
		Session[Constants.USER_SESSION_KEY] = new UserSession(1, 2, ""ion"", ""admin"", ""ro"", 7);
		Application[""RM_SUB""] = new Traduceri();
		return UserSession.GetLanguageIdForCurrentUser() + "" "" + ApplicationResourceManager.GetString(cheie)
			+ "" "" + RequestUtil.GetRelativePathForCurrentRequest(""css/a.css"");
	}
}
";

		/// <summary>
		/// A SOAP client as wsdl.exe writes it, on BaseProxy.
		/// </summary>
		[WebServiceBinding(Name = "ProbeSoap", Namespace = "http://draverix.test/")]
		public class ProbeProxy : BaseProxy
		{
			[SoapDocumentMethod("http://draverix.test/Citeste", RequestNamespace = "http://draverix.test/", ResponseNamespace = "http://draverix.test/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
			public string Citeste(string cheie)
			{
				object[] results = Invoke("Citeste", new object[] { cheie });
				return (string) results[0];
			}
		}

		[Fact]
		public void BaseProxyCallsAWebServiceThatReadsSessionApplicationAndRequest()
		{
			Assert.Equal("7 ro:Salut ../css/a.css", CallProbe("/App"));
		}

		/// <summary>
		/// Fault: at the site's root the application path "/" ends in the slash that the code cut after
		/// it, so the first letter of the folder was cut too (no resource manager found) and the folder
		/// was counted once more in the relative path.
		/// </summary>
		[Fact]
		public void AnApplicationAtTheSiteRootFindsItsResourcesAndPaths()
		{
			Assert.Equal("7 ro:Salut ../css/a.css", CallProbe("/"));
		}

		/// <summary>
		/// Serves the probe in the folder Sub of a new site, as the given application, and gives what
		/// its Citeste("Salut") answers.
		/// </summary>
		private static string CallProbe(string application)
		{
			string site = Path.Combine(Path.GetTempPath(), "draverix-web-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(site, "Sub"));
			File.WriteAllText(Path.Combine(site, "web.config"), "<?xml version=\"1.0\"?><configuration><system.web><compilation debug=\"true\" /></system.web></configuration>");
			File.WriteAllText(Path.Combine(Path.Combine(site, "Sub"), "Probe.asmx"), ProbeAsmx);
			AspNetTestHost host = AspNetTestHost.Start(application, site);
			// Mono's web service client, once created in a domain other than the process's first,
			// leaves that domain's config reads empty: it gets a domain of its own.
			AppDomain client = AppDomain.CreateDomain("WebTestsClient", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				ProbeProxy proxy = (ProbeProxy) client.CreateInstanceAndUnwrap(typeof(ProbeProxy).Assembly.FullName, typeof(ProbeProxy).FullName);
				proxy.Url = host.Url + "Sub/Probe.asmx";
				return proxy.Citeste("Salut");
			}
			finally
			{
				AppDomain.Unload(client);
				host.Stop();
				Directory.Delete(site, true);
			}
		}

		[Fact]
		public void WebUtilitiesSplitPostedValuesAndConvertDates()
		{
			CHTMLDataInterface posted = new CHTMLDataInterface("1,Ion;Pop,2,Ana", new string[] { "Id", "Nume" }, ";");
			Assert.Equal(2, posted.Length);
			Assert.Equal("Ion,Pop", posted.getProperty(0, "nume"));
			Assert.Equal(1, posted.getIndexFromPropertyValue("Nume", "ana"));

			Assert.Equal(new DateTime(2006, 2, 26, 18, 24, 27), DateTimeUtils.ParseJSDateTime("Sun Feb 26 18:24:27 UTC+0200 2006"));
			DateTime date = new DateTime(2007, 3, 1, 9, 5, 7, DateTimeKind.Local);
			Assert.Equal(date, DateTimeUtils.ParseJSDateTime(DateTimeUtils.DateTimeToJSDateTime(date)));
			Assert.Equal("1/3/2007  9:5", DateTimeUtils.DateTimeToShowFormat(date));

			StringArrayList list = new StringArrayList();
			Assert.Null(list.ToArray());
			list.Add("a");
			StringArrayList other = new StringArrayList();
			other.Add("b");
			list.Add(other);
			Assert.Equal(new string[] { "a", "b" }, list.ToArray());
		}
	}

	/// <summary>
	/// An ASP.NET host for the web tests, in process on 127.0.0.1 and a free port: ASP.NET runs
	/// the application in its own domain and HttpListener carries the requests to it. (Debian's
	/// xsp4 4.2 does not start under Mono 6.8: it needs TLS types that Mono.Security no longer has.)
	/// </summary>
	public class AspNetTestHost : MarshalByRefObject
	{
		private HttpListener listener;
		private string url;

		public string Url
		{
			get { return url; }
		}

		/// <summary>
		/// Serves physicalDirectory as the application virtualDirectory ("/" for the root); the
		/// Draverix assemblies of the tests' folder (this one too) are copied into its bin, with
		/// the stand-in MSXMLLib.
		/// </summary>
		public static AspNetTestHost Start(string virtualDirectory, string physicalDirectory)
		{
			string bin = Path.Combine(physicalDirectory, "bin");
			Directory.CreateDirectory(bin);
			string[] assemblies = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Draverix.*.dll");
			foreach (string assembly in assemblies)
			{
				File.Copy(assembly, Path.Combine(bin, Path.GetFileName(assembly)), true);
			}
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Interop.MSXMLLib.dll"), Path.Combine(bin, "Interop.MSXMLLib.dll"), true);
			AspNetTestHost host = (AspNetTestHost) ApplicationHost.CreateApplicationHost(typeof(AspNetTestHost), virtualDirectory, physicalDirectory);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			host.Listen("http://127.0.0.1:" + port + virtualDirectory.TrimEnd('/') + "/");
			return host;
		}

		public void Listen(string prefix)
		{
			url = prefix;
			listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			listener.BeginGetContext(new AsyncCallback(OnRequest), null);
		}

		public void Stop()
		{
			listener.Close();
		}

		private void OnRequest(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (HttpListenerException)
			{
				return;
			}
			listener.BeginGetContext(new AsyncCallback(OnRequest), null);
			string page = context.Request.Url.AbsolutePath.Substring(HttpRuntime.AppDomainAppVirtualPath.Length).TrimStart('/');
			HttpRuntime.ProcessRequest(new ListenerWorkerRequest(page, context));
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Hands one HttpListener request to ASP.NET and its answer back.
		/// </summary>
		private class ListenerWorkerRequest : SimpleWorkerRequest
		{
			private HttpListenerContext context;
			private string page;

			public ListenerWorkerRequest(string page, HttpListenerContext context)
				: base(page, context.Request.Url.Query.TrimStart('?'), null)
			{
				this.context = context;
				this.page = page;
			}

			public override string GetUriPath()
			{
				return context.Request.Url.AbsolutePath;
			}

			public override string GetFilePath()
			{
				return context.Request.Url.AbsolutePath;
			}

			public override string GetPathInfo()
			{
				return string.Empty;
			}

			public override string GetFilePathTranslated()
			{
				return Path.Combine(HttpRuntime.AppDomainAppPath, page);
			}

			public override string GetHttpVerbName()
			{
				return context.Request.HttpMethod;
			}

			public override string GetKnownRequestHeader(int index)
			{
				return context.Request.Headers[GetKnownRequestHeaderName(index)];
			}

			public override string GetUnknownRequestHeader(string name)
			{
				return context.Request.Headers[name];
			}

			public override string[][] GetUnknownRequestHeaders()
			{
				string[][] headers = new string[context.Request.Headers.Count][];
				for (int i = 0; i < headers.Length; i++)
				{
					headers[i] = new string[] { context.Request.Headers.GetKey(i), context.Request.Headers[i] };
				}
				return headers;
			}

			public override int ReadEntityBody(byte[] buffer, int size)
			{
				return context.Request.InputStream.Read(buffer, 0, size);
			}

			public override void SendStatus(int statusCode, string statusDescription)
			{
				context.Response.StatusCode = statusCode;
			}

			public override void SendKnownResponseHeader(int index, string value)
			{
				if (index == HeaderContentType)
				{
					context.Response.ContentType = value;
				}
				else if (index != HeaderContentLength && index != HeaderTransferEncoding && index != HeaderConnection)
				{
					context.Response.Headers[GetKnownResponseHeaderName(index)] = value;
				}
			}

			public override void SendUnknownResponseHeader(string name, string value)
			{
				context.Response.Headers[name] = value;
			}

			public override void SendResponseFromMemory(byte[] data, int length)
			{
				context.Response.OutputStream.Write(data, 0, length);
			}

			public override void FlushResponse(bool finalFlush)
			{
			}

			public override void EndOfRequest()
			{
				context.Response.Close();
			}
		}
	}
}
