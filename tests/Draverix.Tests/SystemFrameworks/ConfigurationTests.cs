using System;
using System.Configuration;
using System.Xml;

using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.DatabaseManagement;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.EmailManagement;
using Draverix.SystemFrameworks.ErrorManagement;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J28: AppSettings over the three section handlers and appSettings.
	/// </summary>
	public class ConfigurationTests
	{
		[Fact]
		public void AppSettingsReadsTheSectionsOfTheConfigFile()
		{
			Assert.Equal(ProviderType.SQLServer, AppSettings.DbSettings.ProviderType);
			Assert.Equal(ConcurrencyType.Optimistic, AppSettings.DbSettings.ConcurrencyType);
			Assert.Equal(10, AppSettings.DbSettings.SequenceSizeCached);
			Assert.Equal(4 * 1024, AppSettings.ErrorSettings.LastErrorLength);
			Assert.Equal(ErrorManagementMode.On, AppSettings.ErrorSettings.Mode);
			Assert.Equal("127.0.0.1", AppSettings.EmailSettings.SMTPServer);
			Assert.Equal(AuthenticationType.Anonymous, AppSettings.EmailSettings.Authentication);
			Assert.True(AppSettings.SaveStackTrace);
			Assert.True(AppSettings.HasSection("CommonAsm"));
			Assert.False(AppSettings.HasSection("FacadeAssemblies"));
			Assert.Null(AppSettings.GetValue("NoSuchKey"));
		}

		[Fact]
		public void DatabaseSectionRefusesAMissingOrBadSetting()
		{
			DatabaseSectionHandler handler = new DatabaseSectionHandler();
			Assert.Throws<ConfigurationException>(delegate { handler.Create(null, null, Section("<DatabaseManagement ProviderType='SQLServer' ConcurrencyType='Optimistic' />")); });
			Assert.Throws<ConfigurationException>(delegate { handler.Create(null, null, Section("<DatabaseManagement ConnectionString='x' ProviderType='Access' ConcurrencyType='Optimistic' />")); });
			DatabaseManagementSettings settings = (DatabaseManagementSettings) handler.Create(null, null, Section("<DatabaseManagement ConnectionString='x' ProviderType='Oracle' ConcurrencyType='Pesimistic' />"));
			Assert.Equal(ProviderType.OleDb, settings.ProviderType);
			Assert.Equal(1, settings.SequenceSizeCached);
		}

		private static XmlNode Section(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.DocumentElement;
		}
	}
}
