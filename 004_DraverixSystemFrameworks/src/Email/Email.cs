/*
 * Static helpers that send mail through two APIs. One is System.Web.Mail SmtpMail, whose server is
 * set once in the static constructor from EmailSettings; the other is a System.Net.Mail SmtpClient
 * built on each call. The text and HTML helpers fill a System.Web.Mail message and pass it to
 * SendEmail, which checks the recipient, fills in a default sender when none is set, and sends.
 */
using System;
using System.Web;
using System.Web.Mail;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using static Draverix.SystemFrameworks.ApplicationConfiguration.AppSettings;
using Draverix.SystemFrameworks.ErrorManagement;
using SysMail = System.Net.Mail;

namespace Draverix.SystemFrameworks.Email
{
	public class Email
	{
		#region Constructors

		/// <summary>
		/// Runs before the first use of Email, so every SmtpMail.Send in this class goes to the
		/// configured server.
		/// </summary>
		static Email()
		{
			SmtpMail.SmtpServer = EmailSettings.SMTPServer;
		}

		#endregion

		#region Email methods
		public static void SendTextEmail(string toAddress, string subject, string body)
		{
			MailMessage email = new MailMessage();
			email.To = toAddress;
			email.Subject = subject;
			email.BodyFormat=MailFormat.Text;
			email.Body = body;
			SendEmail(email);
		}

		public static void SendHTMLEmail(string toAddress, string subject, string HTMLBody)
		{
			// Passes null as the Bcc address.
			SendHTMLEmail( toAddress , null ,subject , HTMLBody);
		}

		public static void SendHTMLEmail(string toAddress, string toBCCAdress, string subject, string HTMLBody)
		{
			MailMessage email = new MailMessage();
			email.To = toAddress;
			email.Bcc=toBCCAdress;
			email.Subject = subject;
			email.BodyFormat = MailFormat.Html;
			email.Body = HTMLBody;
			SendEmail(email);
		}

		/// <summary>
		/// Send a message by e-mail

		/// </summary>
		/// <param name="email"></param>
		public static void SendEmail(MailMessage email)
		{
			if(email.To==null || email.To.Trim().Length==0)
			{
				throw new ArgumentException("You must specify a destination address.");
			}
			//check if the from is not already set to solve some mail server problems, as yahoo.com
			if(email.From==null || email.From.Length==0)
			{
				// With a sender name, the From header takes the form "Name" <address>; without one
				// it is the bare address.
				if (EmailSettings.DefaultSenderName.Length >0 )
				{
					email.From = "\"" + EmailSettings.DefaultSenderName + "\" <" + EmailSettings.DefaultSenderAddress + ">";
				}
				else
				{
					email.From = EmailSettings.DefaultSenderAddress;
				}
			}
			try
			{
				// Sets the CDO smtpauthenticate field from the configured authentication value. A
				// failure here or in Send is published to ErrorManager and then rethrown
				// unchanged.
				email.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate",
					(int)EmailSettings.Authentication);
				
				SmtpMail.Send(email);
			}
			catch(Exception error)
			{
				ErrorManager.Publish(error);
				throw;
			}
		}

		/// <summary>
		/// Send a message by e-mail using classes from System.Net.Mail 
		/// </summary>
		/// <param name="message"></param>
		public static void SendEmail(SysMail.MailMessage message)
		{
			SysMail.SmtpClient client = new SysMail.SmtpClient( EmailSettings.SMTPServer);

			// Sends with the credentials of the current security context. This overload does no To
			// check and does not publish errors.
			client.Credentials= System.Net.CredentialCache.DefaultNetworkCredentials;

			if (message.From == null)
			{
				if (EmailSettings.DefaultSenderName.Length >0 )
				{
					message.From =new SysMail.MailAddress(EmailSettings.DefaultSenderAddress,EmailSettings.DefaultSenderName );
				}
				else
				{
					message.From =new SysMail.MailAddress( EmailSettings.DefaultSenderAddress );
				}
			}
			client.Send(message);
		}

		#endregion
	}
}
