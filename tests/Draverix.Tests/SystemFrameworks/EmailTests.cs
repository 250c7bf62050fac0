using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// A real SMTP server where the configured SMTPServer reaches it, 127.0.0.1 on port 25 (Debian's
	/// python3-aiosmtpd), keeping each message it receives as a file of a maildir. Tests that send
	/// mail share it through the collection "Smtp".
	/// </summary>
	public sealed class SmtpServer : IDisposable
	{
		private Process process;
		private string mailDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		/// <summary>
		/// Waits up to a minute for port 25 to be free (another test run's server), then starts.
		/// </summary>
		public SmtpServer()
		{
			for (int i = 0; Listening(); i++)
			{
				if (i == 600)
				{
					throw new InvalidOperationException("Another server keeps 127.0.0.1:25.");
				}
				Thread.Sleep(100);
			}
			ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + mailDirectory);
			start.UseShellExecute = false;
			process = Process.Start(start);
			for (int i = 0; !Listening() || process.HasExited; i++)
			{
				if (i == 100 || process.HasExited)
				{
					throw new InvalidOperationException("The SMTP server did not start on 127.0.0.1:25.");
				}
				Thread.Sleep(100);
			}
		}

		private static bool Listening()
		{
			try
			{
				new TcpClient("127.0.0.1", 25).Close();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>
		/// The message received with the subject, headers and body, or null.
		/// </summary>
		public string Message(string subject)
		{
			foreach (string file in Directory.GetFiles(Path.Combine(mailDirectory, "new")))
			{
				string message = File.ReadAllText(file);
				if (message.Contains("Subject: " + subject + "\n"))
				{
					return message;
				}
			}
			return null;
		}

		public void Dispose()
		{
			if (!process.HasExited)
			{
				process.Kill();
			}
			process.WaitForExit();
			if (Directory.Exists(mailDirectory))
			{
				Directory.Delete(mailDirectory, true);
			}
		}
	}

	[CollectionDefinition("Smtp")]
	public class SmtpCollection : ICollectionFixture<SmtpServer>
	{
	}

	/// <summary>
	/// J31: Email sends each form of message over SMTP, from the sender of the EmailManagement section.
	/// </summary>
	[Collection("Smtp")]
	public class EmailTests
	{
		private SmtpServer server;

		public EmailTests(SmtpServer server)
		{
			this.server = server;
		}

		[Fact]
		public void EveryFormIsDeliveredFromTheConfiguredSender()
		{
			string marker = Guid.NewGuid().ToString();
			Draverix.SystemFrameworks.Email.Email.SendTextEmail("ana@draverix.test", "Text " + marker, "Comanda a fost livrata.");
			Draverix.SystemFrameworks.Email.Email.SendHTMLEmail("ion@draverix.test", "Html " + marker, "<b>Factura</b>");
			Draverix.SystemFrameworks.Email.Email.SendHTMLEmail("ion@draverix.test", "sef@draverix.test", "Bcc " + marker, "<i>Raport</i>");
			System.Web.Mail.MailMessage webMessage = new System.Web.Mail.MailMessage();
			webMessage.To = "maria@draverix.test";
			webMessage.Subject = "Web " + marker;
			webMessage.Body = "Alerta";
			Draverix.SystemFrameworks.Email.Email.SendEmail(webMessage);
			System.Net.Mail.MailMessage netMessage = new System.Net.Mail.MailMessage();
			netMessage.To.Add("maria@draverix.test");
			netMessage.Subject = "Net " + marker;
			netMessage.Body = "Alerta";
			Draverix.SystemFrameworks.Email.Email.SendEmail(netMessage);

			string[] subjects = new string[] { "Text ", "Html ", "Bcc ", "Web ", "Net " };
			for (int i = 0; i < subjects.Length; i++)
			{
				string message = server.Message(subjects[i] + marker);
				Assert.NotNull(message);
				Assert.Contains("X-MailFrom: server@draverix.test", message);
				Assert.Contains("From: \"Draverix\" <server@draverix.test>", message);
			}
			Assert.Contains("Comanda a fost livrata.", server.Message("Text " + marker));
			Assert.Contains("text/html", server.Message("Html " + marker));
			Assert.Contains("X-RcptTo: ion@draverix.test, sef@draverix.test", server.Message("Bcc " + marker));
			Assert.Contains("X-RcptTo: maria@draverix.test", server.Message("Net " + marker));
		}
	}
}
