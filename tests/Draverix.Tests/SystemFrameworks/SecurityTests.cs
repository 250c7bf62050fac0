using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml;

using Draverix.SystemFrameworks.DatabaseManagement;
using Draverix.SystemFrameworks.Security;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J37: SecurityUtil and an encrypted connection string, XmlSigner, and Impersonation and
	/// RevertIdentity through LogonUser (stubs/kernel32 under Mono, checking a local account made for
	/// the test). Impersonation changes the identity of the whole process, so these run alone.
	/// </summary>
	[Collection("Process")]
	public class SecurityTests
	{
		private const string Utilizator = "draverixtest";
		private const string Parola = "Parola-J37";

		[Fact]
		public void TextIsEncryptedXmlSignedAndTheIdentitySwitched()
		{
			string connection = "Data Source=127.0.0.1,14330;User ID=sa;Password=draverix";
			string encrypted = SecurityUtil.EncryptString(connection);
			Assert.DoesNotContain("draverix", encrypted);
			Assert.Equal(connection, SecurityUtil.DecryptString(encrypted));
			XmlDocument section = new XmlDocument();
			section.LoadXml("<DatabaseManagement ConnectionString='" + encrypted + "' Criptat='ON' ProviderType='SQLServer' ConcurrencyType='Optimistic' />");
			Assert.Equal(connection, ((DatabaseManagementSettings) new DatabaseSectionHandler().Create(null, null, section.DocumentElement)).ConnectionString);

			XmlDocument document = new XmlDocument();
			document.LoadXml("<Raport><Linie Cod='1'>Vanzari</Linie></Raport>");
			RSA key = RSA.Create();
			XmlElement signature = XmlSigner.GetSignedXml(document.DocumentElement, key);
			Assert.True(XmlSigner.CheckSignature(signature, key));
			Assert.Equal("Vanzari", XmlSigner.GetContent(signature).InnerText);
			XmlElement tampered = (XmlElement) signature.CloneNode(true);
			tampered.GetElementsByTagName("Linie")[0].InnerText = "Pierderi";
			Assert.False(XmlSigner.CheckSignature(tampered, key));
			Assert.Throws<ArgumentException>(delegate { XmlSigner.GetContent(document.DocumentElement); });
			Assert.Throws<ArgumentException>(delegate { XmlSigner.GetLicenseContent(signature); });

			string processIdentity = WindowsIdentity.GetCurrent().Name;
			int created = Run("useradd", "-M -s /usr/sbin/nologin " + Utilizator, null);
			Assert.True(created == 0 || created == 9, "useradd exit code " + created);
			try
			{
				Assert.Equal(0, Run("chpasswd", "", Utilizator + ":" + Parola));
				Assert.Throws<Exception>(delegate { new Impersonation(Utilizator, Environment.MachineName, "gresita"); });
				using (Impersonation impersonation = new Impersonation(Utilizator, Environment.MachineName, Parola))
				{
					Assert.Equal(Utilizator, WindowsIdentity.GetCurrent().Name);
					using (RevertIdentity revert = new RevertIdentity())
					{
						Assert.Equal(processIdentity, WindowsIdentity.GetCurrent().Name);
					}
				}
				Assert.Equal(processIdentity, WindowsIdentity.GetCurrent().Name);
			}
			finally
			{
				Assert.Equal(0, Run("userdel", Utilizator, null));
			}
		}

		/// <summary>
		/// Fault: the base64 of the text itself was returned instead of its MD5 hash.
		/// </summary>
		[Fact]
		public void EncryptStringMD5GivesTheHash()
		{
			Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", SecurityUtil.EncryptStringMD5("abc"));
		}

		/// <summary>
		/// Fault: the text was taken as ASCII, so its accented letters came back as question marks. ASCII
		/// text still encrypts as before, so what was already encrypted still decrypts.
		/// </summary>
		[Fact]
		public void EncryptedTextKeepsItsAccentedLetters()
		{
			Assert.Equal("Parolă: ședință", SecurityUtil.DecryptString(SecurityUtil.EncryptString("Parolă: ședință")));
			Assert.Equal("hERZkSJPV5M9DMjuufnlYHUoxJ2fG2T3IvA0iHg7cWbUpU4vmsHzqhWPIqnYXmFnmkmr8iOj0Rnx/wJ9NBPtAw==", SecurityUtil.EncryptString("Data Source=127.0.0.1,14330;User ID=sa;Password=draverix"));
		}

		/// <summary>
		/// Runs an account tool and gives its exit code (useradd: 9 when the account exists).
		/// </summary>
		private static int Run(string program, string arguments, string input)
		{
			ProcessStartInfo start = new ProcessStartInfo(program, arguments);
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			Process process = Process.Start(start);
			if (input != null)
			{
				process.StandardInput.WriteLine(input);
			}
			process.StandardInput.Close();
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
