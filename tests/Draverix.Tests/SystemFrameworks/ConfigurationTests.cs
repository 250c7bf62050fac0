/*
 * Checks AppSettings against the test config file, drives the database, error and email section
 * handlers directly with XML nodes, and tests the work-day date helpers in Constants. Section
 * parses a snippet and hands its root element to Create in place of the node the config system
 * would pass. The first two Create arguments are null throughout.
 */
using System;
using System.Configuration;
using System.Xml;

using Draverix.Common;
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
			// The expected values come from the test project's config file; changing the file
			// changes these.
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
			// Without ConnectionString the section is refused, and so is an unknown provider name.
			Assert.Throws<ConfigurationException>(delegate { handler.Create(null, null, Section("<DatabaseManagement ProviderType='SQLServer' ConcurrencyType='Optimistic' />")); });
			Assert.Throws<ConfigurationException>(delegate { handler.Create(null, null, Section("<DatabaseManagement ConnectionString='x' ProviderType='Access' ConcurrencyType='Optimistic' />")); });
			// This provider value is accepted but read back as OleDb, and an absent
			// SequenceSizeCached gives 1.
			DatabaseManagementSettings settings = (DatabaseManagementSettings) handler.Create(null, null, Section("<DatabaseManagement ConnectionString='x' ProviderType='Oracle' ConcurrencyType='Pesimistic' />"));
			Assert.Equal(ProviderType.OleDb, settings.ProviderType);
			Assert.Equal(1, settings.SequenceSizeCached);
		}

		[Fact]
		public void ErrorAndEmailSectionsHandleAMissingSectionAndABadValue()
		{
			// A missing error section yields defaults, while a bad boolean throws
			// ConfigurationErrorsException, not the ConfigurationException that the other two
			// handlers use.
			ErrorManagementSettings defaults = (ErrorManagementSettings) new ErrorSectionHandler().Create(null, null, null);
			Assert.Equal(ErrorManagementMode.On, defaults.Mode);
			Assert.Throws<ConfigurationErrorsException>(delegate { new ErrorSectionHandler().Create(null, null, Section("<ErrorManagement UserApplicationDataFolder='yes' />")); });
			EmailSectionHandler handler = new EmailSectionHandler();
			// Unlike the error section, the email section is required, and its authentication name
			// is matched without regard to case, as ntlm shows.
			Assert.Throws<ConfigurationException>(delegate { handler.Create(null, null, null); });
			Assert.Throws<ConfigurationException>(delegate { handler.Create(null, null, Section("<EmailManagement SMTPServer='127.0.0.1' Authentication='Kerberos' />")); });
			EmailManagementSettings settings = (EmailManagementSettings) handler.Create(null, null, Section("<EmailManagement SMTPServer='127.0.0.1' Authentication='ntlm' />"));
			Assert.Equal(AuthenticationType.NTLM, settings.Authentication);
		}

		/// <summary>
		/// 002 Constants: its appSettings, and the work-day helpers across the weekend of Friday 8 March 2024.
		/// </summary>
		[Fact]
		public void ConstantsReadAppSettingsAndCountWorkDaysAcrossAWeekend()
		{
			Assert.Equal("Draverix", AppSettings.GetValue("ApplicationName"));
			Assert.NotNull(AppSettings.GetSection("CommonAsm"));
			Assert.Equal("Draverix", Constants.ApplicationTitle);
			Assert.Equal("Administratori", Constants.RoleAdministrator);
			Assert.Equal("Sales", Constants.RoleVanzari);
			DateTime vineri = new DateTime(2024, 3, 8, 10, 0, 0);
			DateTime luni = new DateTime(2024, 3, 11, 9, 0, 0);
			// Friday 10:00 to Monday 9:00, with weekends skipped, counts two whole days of
			// minutes; swapping the dates makes the count negative.
			Assert.Equal(2 * Constants.MinutesPerDay, Constants.GetDateDiference(vineri, luni, false));
			Assert.Equal(-2 * Constants.MinutesPerDay, Constants.GetDateDiference(luni, vineri, false));
			// Adding one work day to Friday lands on Monday at the same time; with true, weekends
			// count and it lands on Saturday.
			Assert.Equal(luni.AddHours(1), Constants.AddDaysToDate(vineri, 1, false));
			Assert.Equal(vineri.AddHours(-1), Constants.AddDaysToDate(luni, -1, false));
			Assert.Equal(vineri.AddDays(1), Constants.AddDaysToDate(vineri, 1, true));
			// Sixty minutes from Friday 23:30 cross midnight into the weekend and come out on
			// Monday at 00:30.
			Assert.Equal(new DateTime(2024, 3, 11, 0, 30, 0), Constants.AddMinutesToDate(new DateTime(2024, 3, 8, 23, 30, 0), 60, false));
		}

		/// <summary>
		/// Fault: GetDateDiference counted the days by 24-hour spans, so the hours of the two dates
		/// added or dropped a day (Friday 9:00 to Monday 10:00 gave three work days).
		/// </summary>
		[Fact]
		public void GetDateDiferenceCountsDaysWhateverTheHours()
		{
			DateTime vineri = new DateTime(2024, 3, 8, 9, 0, 0);
			DateTime luni = new DateTime(2024, 3, 11, 10, 0, 0);
			// With the hours the other way round from the test above, the count stays at two days;
			// with weekends included it is four.
			Assert.Equal(2 * Constants.MinutesPerDay, Constants.GetDateDiference(vineri, luni, false));
			Assert.Equal(4 * Constants.MinutesPerDay, Constants.GetDateDiference(vineri.AddHours(1), luni.AddHours(-1), true));
		}

		/// <summary>
		/// Returns the root element, the node shape that the handlers receive.
		/// </summary>
		private static XmlNode Section(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.DocumentElement;
		}
	}
}
