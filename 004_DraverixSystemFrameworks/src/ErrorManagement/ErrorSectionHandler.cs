using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Draverix.SystemFrameworks.ErrorManagement
{
	/// <summary>
	/// Configuration section handler that creates ErrorManagementSettings.
	/// </summary>
	public class ErrorSectionHandler : IConfigurationSectionHandler
	{
		private const string ERRORMANAGEMENT_MODE = "Mode";
		private const string ERRORMANAGEMENT_OUTPUTFILE = "OutputFile";
		private const string ERRORMANAGEMENT_LASTERRORLENGTH = "LastErrorLength";
		private const string ERRORMANAGEMENT_REPORTURL = "ReportUrl";
		private const string ERRORMANAGEMENT_MAXLOGSIZE = "MaximumLogSize";

		/// <summary>
		/// Mode is read as a boolean: true maps to ErrorManagementMode value 1, false to 0.
		/// </summary>
		private const bool ERRORMANAGEMENT_MODE_DEFAULT = true;
		private const string ERRORMANAGEMENT_OUTPUTFILE_DEFAULT = ".";
		/// <summary>
		/// Given in kilobytes. Create multiplies it by 1024, so the default 10 becomes 10240 bytes.
		/// </summary>
		private const int ERRORMANAGEMENT_LASTERRORLENGTH_DEFAULT = 10;
		private const string ERRORMANAGEMENT_REPORTURL_DEFAULT = "";
		/// <summary>
		/// Stored exactly as read. Unlike LastErrorLength, it gets no kilobyte conversion.
		/// </summary>
		private const int ERRORMANAGEMENT_MAXLOGSIZE_DEFAULT = 10 * 1024;
		public const string UserApplicationDataFolder = "UserApplicationDataFolder";

		private ResourceManager resourceManager;
	
		/// <summary> 
		/// Init Section Class
		/// </summary>
		public ErrorSectionHandler()
		{
			// Resources are looked up as "<namespace>.SystemFrameworkText" in this assembly, so
			// the resource file must keep that name.
			resourceManager = new ResourceManager(this.GetType().Namespace + ".SystemFrameworkText", this.GetType().Assembly);
		}
    
        /// <summary>
		/// Create new ErrorManagementSettings
        /// </summary>
        /// <param name="section">the config section</param>
        /// <returns>ErrorManagementSettings</returns>
        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
			// Any failure while reading is rethrown as ConfigurationErrorsException with the
			// section attached. This includes bad numbers, bad booleans and directory creation
			// errors.
			try
			{
				ErrorManagementSettings errMgtSettings = new ErrorManagementSettings();

				// if the section is null (not available in the config file), 
				// return the settings with default values
				if (section == null)
				{
					// A missing section yields whatever defaults ErrorManagementSettings has on
					// its own. The default constants here apply only when a present section lacks
					// a key.
					return errMgtSettings;
				}
                                
				// read the Mode setting
				errMgtSettings.Mode = Util.ReadSetting(section, ERRORMANAGEMENT_MODE, ERRORMANAGEMENT_MODE_DEFAULT) ? ErrorManagementMode.On : ErrorManagementMode.Off;

				// read the ErrorOutputFileSettings
				ReadErrorOutputFileSettings(errMgtSettings, section);
				
				// read the LastErrorLength setting and convert it from 
				// KiloByte to Byte before storing it in the settings
				errMgtSettings.LastErrorLength = 1024 * Util.ReadSetting(section, ERRORMANAGEMENT_LASTERRORLENGTH, ERRORMANAGEMENT_LASTERRORLENGTH_DEFAULT);
                                
				// read the ReportUrl setting
				errMgtSettings.ReportUrl = Util.ReadSetting(section, ERRORMANAGEMENT_REPORTURL, ERRORMANAGEMENT_REPORTURL_DEFAULT);
				
                // read the MaxLogSize setting
				errMgtSettings.MaximumLogSize = Util.ReadSetting(section, ERRORMANAGEMENT_MAXLOGSIZE, ERRORMANAGEMENT_MAXLOGSIZE_DEFAULT);
                
				return errMgtSettings;
			}
			catch (Exception ex)
			{
				throw new ConfigurationErrorsException(resourceManager.GetString("RES_ERROR_LOADING_ERRORMANAGEMENT_CONFIGURATION"), ex, section);
			}
		}

		/// <summary>
		/// Read all settings related to the Error Output File from the config section:
		///		OutputFile		:  the location where the file is being written
		///		UserApplicationDataFolder	:  defines whether OutputFile is placed under the local application data folder
		/// </summary>
		/// <param name="settings">the ErrorManagementSettings object where the reed settings will be stored</param>
		/// <param name="section">the config section</param>
		private static void ReadErrorOutputFileSettings(ErrorManagementSettings settings, System.Xml.XmlNode section) 
		{
			 // OutputFile must be read first, because the UserApplicationDataFolder branch
			 // prefixes it.
			 settings.OutputFile = Util.ReadSetting(section,ERRORMANAGEMENT_OUTPUTFILE, ERRORMANAGEMENT_OUTPUTFILE_DEFAULT);
				
			// bool.Parse accepts only "true" or "false", in any case. Anything else throws
			// FormatException, which Create wraps.
			settings.UserApplicationDataFolder = bool.Parse(Util.ReadSetting(section, UserApplicationDataFolder, bool.FalseString));
			if(settings.UserApplicationDataFolder)
			{
				string separator = string.Empty;
				// Adds a separator only when OutputFile lacks a leading one. Example:
				// "App\err.log" becomes "<LocalAppData>\App\err.log".
				if(!settings.OutputFile.StartsWith(Path.DirectorySeparatorChar.ToString()))
					separator = Path.DirectorySeparatorChar.ToString();

				settings.OutputFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + separator + settings.OutputFile;
				// Creates the file's parent directory so a later write into it does not fail.
				// CreateDirectory does nothing when the directory already exists.
				DirectoryInfo di = Directory.GetParent(settings.OutputFile);
				Directory.CreateDirectory(di.FullName);
			}
		}
	}
}
