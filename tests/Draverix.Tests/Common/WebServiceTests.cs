using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Draverix.Exemplu.Common.Data;
using Draverix.Tests.BusinessRules;
using Xunit;

namespace Draverix.Tests.Common
{
	/// <summary>
	/// J36, the part of 002: the example's web site, served by scripts/web.sh (Mono's FastCGI server
	/// behind nginx), gives ProdusBR's web method at Exemplu.Produs.asmx through
	/// BRWebServiceHandlerFactory, and the trace through SessionTraceHandler, both with session state.
	/// </summary>
	public class WebServiceTests
	{
		[Fact]
		public void ProdusBRIsServedAsAWebServiceWithSessionState()
		{
			Produs produs = EntityTests.Salveaza("J36-" + Guid.NewGuid().ToString("N").Substring(0, 8), 4m, DateTime.Today);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string port = ((IPEndPoint) probe.LocalEndpoint).Port.ToString();
			probe.Stop();
			Assert.Equal(0, RunWebScript("start " + port));
			try
			{
				HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://127.0.0.1:" + port + "/Exemplu.Produs.asmx/CitesteNume");
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				byte[] form = Encoding.ASCII.GetBytes("id=" + produs.EntityId);
				using (Stream body = request.GetRequestStream())
				{
					body.Write(form, 0, form.Length);
				}
				string answer = Read(request);
				Assert.Contains(">" + produs.Nume.ToString() + "</string>", answer);

				Assert.Contains("Application Trace", Read((HttpWebRequest) WebRequest.Create("http://127.0.0.1:" + port + "/trace.axd")));
			}
			finally
			{
				RunWebScript("stop " + port);
			}
		}

		/// <summary>
		/// The answer's text, after checking that the session state module gave it a session.
		/// </summary>
		private static string Read(HttpWebRequest request)
		{
			using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
			{
				Assert.Contains("ASP.NET_SessionId=", response.Headers["Set-Cookie"]);
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					return reader.ReadToEnd();
				}
			}
		}

		private static int RunWebScript(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("bash", "scripts/web.sh " + arguments);
			start.WorkingDirectory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
			start.UseShellExecute = false;
			Process process = Process.Start(start);
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
