using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.ErrorManagement;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// Tests that change what the whole process shares (the error settings, the identity): they run
	/// alone, after the others.
	/// </summary>
	[CollectionDefinition("Process", DisableParallelization = true)]
	public class ProcessCollection
	{
	}

	/// <summary>
	/// J30: ErrorManager writes the configured log (ErrorManagement section), the event log when the
	/// mode is off, and reports the log's tail to the bug tracker at ReportUrl (stubs/BugTracker).
	/// </summary>
	[Collection("Process")]
	public class ErrorManagementTests
	{
		[Fact]
		public void PublishWritesTheLogsAndReportSendsTheTail()
		{
			string marker = Guid.NewGuid().ToString();
			ErrorManager.Publish(new ApplicationException(marker), "comanda 12");
			string log = File.ReadAllText(AppSettings.ErrorSettings.OutputFile);
			Assert.Contains("Exception message:" + marker, log);
			Assert.Contains("Additional message: comanda 12", log);

			BugTracker.BugTracker tracker = BugTracker.BugTracker.Start(new Uri(AppSettings.ErrorSettings.ReportUrl).Port);
			NameValueCollection values = new NameValueCollection();
			values.Add("Utilizator", "ana");
			try
			{
				Assert.True(ErrorManager.Report(Thrown("raport " + marker), values));
			}
			finally
			{
				tracker.Stop();
			}
			string tail = (string) tracker.Errors[0];
			Assert.Contains("Exception message:raport " + marker, tail);
			Assert.True(tail.Length <= AppSettings.ErrorSettings.LastErrorLength);
			Assert.Equal("ana", ((NameValueCollection) tracker.AdditionalValues[0])["Utilizator"]);

			string eventLog = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);
			AppSettings.ErrorSettings.Mode = ErrorManagementMode.Off;
			try
			{
				ErrorManager.Publish(new ApplicationException("oprit " + marker));
			}
			finally
			{
				AppSettings.ErrorSettings.Mode = ErrorManagementMode.On;
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
			}
			Assert.DoesNotContain("oprit " + marker, File.ReadAllText(AppSettings.ErrorSettings.OutputFile));
			string[] entries = Directory.GetFiles(Path.Combine(eventLog, "Application"), "*.log");
			Assert.Contains("oprit " + marker, File.ReadAllText(entries[0]));
			Directory.Delete(eventLog, true);
		}

		/// <summary>
		/// Fault: the rotated log was named with a backslash after the directory, which on Linux puts
		/// it outside the log's directory.
		/// </summary>
		[Fact]
		public void AnOversizedLogIsRotatedBesideIt()
		{
			string directory = OversizedLog();
			try
			{
				ErrorManager.Publish(new ApplicationException("dupa rotire"));
				Assert.Equal(new string('x', 2048), File.ReadAllText(Path.Combine(directory, "errors_old.log")));
				Assert.Contains("dupa rotire", File.ReadAllText(Path.Combine(directory, "errors.log")));
			}
			finally
			{
				RestoreLog(directory);
			}
		}

		/// <summary>
		/// Fault: the two ref flags of the rotation were passed swapped, so a failed move was reported
		/// as a failed delete, with the delete's empty message.
		/// </summary>
		[Fact]
		public void AFailedRotationTellsWhy()
		{
			string directory = OversizedLog();
			try
			{
				Directory.CreateDirectory(Path.Combine(Path.Combine(directory, "errors_old.log"), "ocupat"));
				ErrorManager.Publish(new ApplicationException("fara rotire"));
				string log = File.ReadAllText(Path.Combine(directory, "errors.log"));
				Assert.Matches(new Regex("file could not be created: \\S"), log);
				Assert.Contains("fara rotire", log);
			}
			finally
			{
				RestoreLog(directory);
			}
		}

		/// <summary>
		/// Fault: without the ErrorManagement section Report threw a NullReferenceException instead of
		/// giving false.
		/// </summary>
		[Fact]
		public void ReportWithoutErrorSettingsGivesFalse()
		{
			string config = Path.GetTempFileName();
			File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration />");
			AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
			setup.ConfigurationFile = config;
			AppDomain domain = AppDomain.CreateDomain("J30 fara setari", null, setup);
			try
			{
				domain.DoCallBack(new CrossAppDomainDelegate(ReportWithoutSettings));
				Assert.Equal(false, domain.GetData("raportat"));
			}
			finally
			{
				AppDomain.Unload(domain);
				File.Delete(config);
			}
		}

		private static void ReportWithoutSettings()
		{
			AppDomain.CurrentDomain.SetData("raportat", ErrorManager.Report(new ApplicationException("fara setari")));
		}

		/// <summary>
		/// An exception as the program reports it: thrown, with its own short stack trace.
		/// </summary>
		private static Exception Thrown(string message)
		{
			try
			{
				throw new InvalidOperationException(message);
			}
			catch (InvalidOperationException exception)
			{
				return exception;
			}
		}

		private static string outputFile;
		private static int maximumLogSize;

		/// <summary>
		/// Points the log at a new directory, holding a log over a MaximumLogSize of 1 KB.
		/// </summary>
		private static string OversizedLog()
		{
			string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(directory);
			File.WriteAllText(Path.Combine(directory, "errors.log"), new string('x', 2048));
			outputFile = AppSettings.ErrorSettings.OutputFile;
			maximumLogSize = AppSettings.ErrorSettings.MaximumLogSize;
			AppSettings.ErrorSettings.OutputFile = Path.Combine(directory, "errors.log");
			AppSettings.ErrorSettings.MaximumLogSize = 1;
			return directory;
		}

		private static void RestoreLog(string directory)
		{
			AppSettings.ErrorSettings.OutputFile = outputFile;
			AppSettings.ErrorSettings.MaximumLogSize = maximumLogSize;
			Directory.Delete(directory, true);
		}
	}
}
