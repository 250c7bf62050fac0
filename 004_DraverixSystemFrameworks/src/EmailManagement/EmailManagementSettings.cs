/*
 * Holds the SMTP server, default sender address and name, and authentication mode that mail code
 * reads through read-only properties. The values are filled only through the internal setters.
 * SetAuthentication turns a text setting into an AuthenticationType: empty text means Anonymous,
 * and any other text is parsed by enum name.
 */
using System;

namespace Draverix.SystemFrameworks.EmailManagement
{
	public class EmailManagementSettings
	{
		public string SMTPServer
		{
			get{ return smtpServer; }
		}

		public string DefaultSenderAddress
		{
			get{ return defaultSenderAddress; }
		}

		public string DefaultSenderName
		{
			get{ return defaultSenderName; }
		}

		public AuthenticationType Authentication
		{
			get{ return authentication; }
		}



		public EmailManagementSettings()
		{
		}

		internal void SetSMTPServer(string smtpServer)
		{
			this.smtpServer = smtpServer;
		}

		internal void SetDefaultSenderAddress(string senderAddress)
		{
			this.defaultSenderAddress = senderAddress;
		}

		internal void SetDefaultSenderName(string senderName)
		{
			this.defaultSenderName = senderName;
		}

		internal void SetAuthentication(string authentication)
		{
			// An empty setting means Anonymous. Other text is matched against AuthenticationType
			// member names without regard to case, so "anonymous" yields Anonymous; a name that
			// matches no member makes Enum.Parse throw ArgumentException.
			if (authentication.Length == 0)
			{
				this.authentication = AuthenticationType.Anonymous;
			}
			else
				this.authentication = (AuthenticationType)Enum.Parse(typeof(AuthenticationType), authentication, true);
		}

		private string smtpServer;
		private string defaultSenderAddress;
		private string defaultSenderName;
		private AuthenticationType authentication;

	}
}
