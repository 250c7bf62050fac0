/*
 * Builds an EmailManagementSettings object from the XML inside the email configuration section.
 * Each setting is read with Util.ReadSetting, defaulting to an empty string, and passed to its
 * matching setter. An ArgumentException from reading or setting becomes an ApplicationException
 * naming that setting. Every failure, including a null section, is then wrapped in a
 * ConfigurationException that carries the section.
 */
using System;
namespace Draverix.SystemFrameworks.EmailManagement
{
	/// <summary>
	/// Configuration section handler that creates EmailManagementSettings.
	/// </summary>
	public class EmailSectionHandler: System.Configuration.IConfigurationSectionHandler
	{
		/// <summary>
		/// Element names looked up in the section by Util.ReadSetting.
		/// </summary>
		private const string SMTP_SERVER_ADDRESS = "SMTPServer";
		private const string DefaultSenderAddress = "DefaultSenderAddress";
		private const string DefaultSenderName = "DefaultSenderName";
		private const string Authentication = "Authentication";
		
		public EmailSectionHandler()
		{
		}

		/// <summary>
		/// Creates EmailManagementSettings based on the configuration values
		/// </summary>
		/// <param name="section">this represents the XML inside the email section</param>
		/// <returns>EmailManagementSettings</returns>
		public object Create(object parent, object configContext, System.Xml.XmlNode section)
		{
			try
			{
				if(section == null)
				{
					throw new ApplicationException("Error loading the EmailManagement section configuration !");
				}
                
  				EmailManagementSettings emailSettings = new EmailManagementSettings();
				
				string smtpServer = Util.ReadSetting(section, SMTP_SERVER_ADDRESS, string.Empty);
				// The empty default is also the "missing" marker, so an SMTPServer that is present
				// but empty fails the same way.
				if(smtpServer == string.Empty)
					throw new ApplicationException("Setting SMTPServer is missing.");

				emailSettings.SetSMTPServer(smtpServer);

				#region SenderAddress
				try
				{
					string senderAddress = Util.ReadSetting(section, DefaultSenderAddress, string.Empty);
					emailSettings.SetDefaultSenderAddress(senderAddress);
				}
				catch(ArgumentException)
				{
					throw new ApplicationException("Setting DefaultSenderAddress is invalid.");
				}
				#endregion

				#region SenderName
				
				try
				{
					string senderName = Util.ReadSetting(section, DefaultSenderName, string.Empty);
					emailSettings.SetDefaultSenderName(senderName);
				}
				catch(ArgumentException)
				{
					throw new ApplicationException("Setting DefaultSenderName is invalid.");
				}
				
				#endregion

				#region Authentication
				try
				{
					string auth = Util.ReadSetting(section, Authentication, string.Empty);
					emailSettings.SetAuthentication(auth);
				}
				catch(ArgumentException)
				{
					throw new ApplicationException("The Authentication Setting is invalid.");
				}
				#endregion

				return emailSettings;
			}
			catch(Exception ex)
			{
				// The ApplicationExceptions above also land here, so callers see only
				// ConfigurationException, with the specific message as its inner exception.
				throw new System.Configuration.ConfigurationException("Error loading the EmailConfiguration section !", ex, section);
			}
		}
	}
}
