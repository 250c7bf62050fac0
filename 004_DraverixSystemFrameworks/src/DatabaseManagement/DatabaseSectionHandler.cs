/*
 * Builds a DatabaseManagementSettings object from an XML configuration section. The connection
 * string is required. When the Criptat setting is true, it is decrypted with
 * SecurityUtil.DecryptString before it is stored. ProviderType and ConcurrencyType are parsed by
 * enum name, and SequenceSizeCached falls back to 1. Any failure inside Create, including the
 * handler's own ApplicationExceptions, reaches the caller as a ConfigurationException that carries
 * the section and the original error as its inner exception.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Resources;
using System.Reflection;

using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Security;
using Draverix.SystemFrameworks.Definitions;

namespace Draverix.SystemFrameworks.DatabaseManagement
{
	/// <summary>
	/// Summary description for DataBaseSectionHandler.	
	/// </summary>
	public class DatabaseSectionHandler : IConfigurationSectionHandler
	{
		private const string CONNECTIONSTRING = "ConnectionString"; 
		private const string CONCURRENCY_TYPE = "ConcurrencyType";
		private const string PROVIDER_TYPE    = "ProviderType";
		private const string SEQUENCESIZECACHED = "SequenceSizeCached";
		private const string CRIPTAT  = "Criptat";

		private const int SEQUENCESIZECACHED_DEFAULT = 1;

		ResourceManager resourceManager;

		/// <summary>
		/// The resource base name is this type's namespace plus ".SystemFrameworksText", looked up
		/// in the handler's own assembly; only the two outer error messages come from it.
		/// </summary>
		public DatabaseSectionHandler()
		{
			//pentru notare resouce-urilor ca resource global
			resourceManager = new ResourceManager(
				GetType().Namespace+".SystemFrameworksText", 
				GetType().Assembly);
		}	

		public object Create(object parent, object  configContext,
			System.Xml.XmlNode section)
		{
			try
			{
		
				if(section == null) 
				{
					throw new ApplicationException(
						resourceManager.GetString("RES_ERROR_LOADING_DBPROVIDERMANAGEMENT_CONFIGURATION"));
				}

				DatabaseManagementSettings settings = new DatabaseManagementSettings();

				string connectionString = Util.ReadSetting(section,CONNECTIONSTRING,string.Empty);
				bool criptat = Util.ReadSetting(section,CRIPTAT, false);

				// An absent setting and an empty one both yield the empty default, so both are
				// rejected here, before any decryption is tried.
				if(connectionString == string.Empty)
				{
					throw new ApplicationException("Setting ConnectionString is missing.");
				}

				try
				{
					if(criptat)
					{
						connectionString = Draverix.SystemFrameworks.Security.SecurityUtil.DecryptString(connectionString);
					}
				}
				catch(Exception)
				{
					throw new ApplicationException("Decriptarea parolei nu a fost efectuata cu succes!");
				}			


				settings.SetConnectionString(connectionString);

				try
				{
					// A missing setting reaches Enum.Parse as null. The resulting
					// ArgumentNullException derives from ArgumentException, so it is reported as
					// invalid just like an unknown name.
					ProviderType providerType = (ProviderType) Enum.Parse(typeof(ProviderType), Util.ReadSetting(section,PROVIDER_TYPE,(string)null)); 	
					settings.SetProviderType(providerType);
				}
				catch (ArgumentException)
				{
					throw new ApplicationException("Setting ProviderType is invalid.");
				}

				try
				{
					
					ConcurrencyType concurrencyType = (ConcurrencyType) Enum.Parse(typeof(ConcurrencyType),Util.ReadSetting(section,CONCURRENCY_TYPE,(string)null)); 
					settings.SetConcurrencyType(concurrencyType);
				}
				catch(ArgumentException)
				{
					throw new ApplicationException("Setting ConcurencyType is invalid.");
				}

				settings.SetSequenceSizeCached(Util.ReadSetting(section,SEQUENCESIZECACHED,SEQUENCESIZECACHED_DEFAULT));

				return settings;

			}
			catch (Exception e)
			{
				throw new ConfigurationException(
					resourceManager.GetString("RES_ERROR_LOADING_DATABASEMANAGEMENT_CONFIGURATION"),e,section);
			}
		}
	}
}
