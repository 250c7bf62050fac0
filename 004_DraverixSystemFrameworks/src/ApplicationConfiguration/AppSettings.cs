using System;
using System.Collections.Specialized;
using System.Configuration;

using Draverix.SystemFrameworks.DatabaseManagement;
using Draverix.SystemFrameworks.EmailManagement;
using Draverix.SystemFrameworks.ErrorManagement;

namespace Draverix.SystemFrameworks.ApplicationConfiguration
{
	/// <summary>
	/// The application's settings: the sections read by the DatabaseManagement, ErrorManagement and
	/// EmailManagement section handlers, the name/value sections and the appSettings keys.
	/// </summary>
	public sealed class AppSettings
	{
		/// <summary>Section read by DatabaseSectionHandler.</summary>
		public const string DatabaseSectionName = "DatabaseManagement";
		/// <summary>Section read by ErrorSectionHandler.</summary>
		public const string ErrorSectionName = "ErrorManagement";
		/// <summary>Section read by EmailSectionHandler.</summary>
		public const string EmailSectionName = "EmailManagement";

		/// <summary>
		/// Each section is read once, as .NET keeps a section handler's result; Mono runs the handler
		/// again on every read.
		/// </summary>
		private static DatabaseManagementSettings dbSettings;
		private static ErrorManagementSettings errorSettings;
		private static EmailManagementSettings emailSettings;

		private AppSettings()
		{
		}

		/// <summary>
		/// The database settings (section DatabaseManagement).
		/// </summary>
		public static DatabaseManagementSettings DbSettings
		{
			get
			{
				if (dbSettings == null)
				{
					dbSettings = (DatabaseManagementSettings) ConfigurationSettings.GetConfig(DatabaseSectionName);
				}
				return dbSettings;
			}
		}

		/// <summary>
		/// The error publishing settings (section ErrorManagement); null when the section is not declared.
		/// </summary>
		public static ErrorManagementSettings ErrorSettings
		{
			get
			{
				if (errorSettings == null)
				{
					errorSettings = (ErrorManagementSettings) ConfigurationSettings.GetConfig(ErrorSectionName);
				}
				return errorSettings;
			}
		}

		/// <summary>
		/// The e-mail settings (section EmailManagement).
		/// </summary>
		public static EmailManagementSettings EmailSettings
		{
			get
			{
				if (emailSettings == null)
				{
					emailSettings = (EmailManagementSettings) ConfigurationSettings.GetConfig(EmailSectionName);
				}
				return emailSettings;
			}
		}

		/// <summary>
		/// appSettings key SaveStackTrace: true keeps the stack trace in Util.GetStackTrace.
		/// </summary>
		public static bool SaveStackTrace
		{
			get
			{
				string value = GetValue("SaveStackTrace");
				return value != null && Boolean.Parse(value);
			}
		}

		/// <summary>
		/// The value of an appSettings key, null when it is absent.
		/// </summary>
		public static string GetValue(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			return ConfigurationSettings.AppSettings[key];
		}

		/// <summary>
		/// A name/value section (NameValueSectionHandler), null when it is absent.
		/// </summary>
		public static NameValueCollection GetSection(string sectionName)
		{
			return (NameValueCollection) ConfigurationSettings.GetConfig(sectionName);
		}

		/// <summary>
		/// True when the configuration holds the section.
		/// </summary>
		public static bool HasSection(string sectionName)
		{
			return ConfigurationSettings.GetConfig(sectionName) != null;
		}
	}
}
