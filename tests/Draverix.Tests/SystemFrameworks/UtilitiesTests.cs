/*
 * Exercises the small helpers one by one: argument checks, GCD, an int list, a size-limited
 * dictionary, stream comparison, Excel column and range conversions, date strings, config reads,
 * type maps, reflection and object creation, trace output, a timer, the registry wrapper and the
 * Assist message boxes. The tests share no state. The registry test deletes its key tree, and the
 * Assist test points DISPLAY at a private Xvfb server for the whole process.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

using Draverix.Common.Data;
using Draverix.Common.MessageBox;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Collections;
using Draverix.SystemFrameworks.Diagnostics;
using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Exceptions;
using Draverix.SystemFrameworks.Forms;
using Draverix.SystemFrameworks.IO;
using Draverix.SystemFrameworks.Logging;
using Draverix.SystemFrameworks.Reflection;
using Draverix.SystemFrameworks.Win32;
using Draverix.SystemFrameworks.Win32Interop;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J41: the small utilities of 004, 002's DataTypeMap, and 002's Assist message boxes on a display
	/// of Xvfb.
	/// </summary>
	public class UtilitiesTests
	{
		[Fact]
		public void CollectionsChecksAndConversionsGiveWhatTheirNamesSay()
		{
			Validate.IdNotNull(7);
			Validate.NotNull("comanda", new object());
			Validate.NotNullAndNotEmpty("Ana", "Ion");
			// An id of 0 counts as missing and throws ArgumentNullException, while 7 passes.
			Assert.Throws<ArgumentNullException>(delegate { Validate.IdNotNull("IdComanda", 0); });
			// The first value is set, yet the null third argument still makes the check throw.
			Assert.Throws<ArgumentNullException>(delegate { Validate.NotNull("comanda", new object(), null); });
			// An empty string throws ArgumentException rather than ArgumentNullException.
			Assert.Throws<ArgumentException>(delegate { Validate.NotNullAndNotEmpty("Ana", ""); });
			// 12 and 18 give 6 in either order.
			Assert.Equal(6, MathHelper.GreatestCommonDivisor(12, 18));
			Assert.Equal(6, MathHelper.GreatestCommonDivisor(18, 12));

			IntArrayList ids = new IntArrayList(new int[] { 3, 5 });
			ids.Add(8);
			Assert.True(ids.Contains(5));
			Assert.Equal("3, 5, 8", ids.ToString());
			// The list can be cast to ArrayList, and its elements come back as boxed ints.
			Assert.Equal(new object[] { 3, 5, 8 }, ((ArrayList) ids).ToArray());

			// The constructor arguments 2 and true are passed through. The asserts show the limit
			// is 2: adding c drops a, the least recently used key, and Remove is refused.
			MruDictionary recente = (MruDictionary) ObjectFactory.CreateObject("Draverix.SystemFrameworks", "Draverix.SystemFrameworks.Collections.MruDictionary", 2, true);
			IDictionary dictionary = recente;
			dictionary.Add("a", 1);
			dictionary.Add("b", 2);
			dictionary["c"] = 3;
			Assert.Equal(2, recente.Count);
			Assert.False(dictionary.Contains("a"));
			Assert.Throws<InvalidOperationException>(delegate { dictionary.Remove("b"); });

			byte[] content = new byte[3000];
			new Random(5).NextBytes(content);
			byte[] changed = (byte[]) content.Clone();
			// A single byte far into the buffer differs, so the comparison must read past its
			// first 2500 bytes to see the change.
			changed[2500]++;
			Assert.True(FileComparer.CompareBinaryStream(new MemoryStream(content), new MemoryStream((byte[]) content.Clone())));
			Assert.False(FileComparer.CompareBinaryStream(new MemoryStream(content), new MemoryStream(changed)));

			// 30 = 26 + 4 gives the letters A then D. The reverse conversion accepts lowercase.
			Assert.Equal("AD", Util.ExcelGetCapCharsFromNumber(30));
			Assert.Equal(30, Util.ExcelGetNumberFromChars("ad"));
			int rowTop, cellLeft, rowBottom, cellRight;
			// For $B$3:$AD$12 the dollar signs are skipped: top row 3, left column B = 2, bottom
			// row 12, right column AD = 30.
			Assert.True(Util.ExcelConvertRangeToNumbers("$B$3:$AD$12", out rowTop, out cellLeft, out rowBottom, out cellRight));
			Assert.Equal(new int[] { 3, 2, 12, 30 }, new int[] { rowTop, cellLeft, rowBottom, cellRight });
			// The format is day/month/year with no leading zeros, so 5 March 2007 becomes
			// 5/3/2007.
			Assert.Equal("5/3/2007", Util.DateTimeToString(new DateTime(2007, 3, 5)));
			Assert.Equal(new DateTime(2007, 3, 5), Util.StringToDateTime("5/3/2007"));
			Assert.Equal("Draverix", Util.ReadConfigValue("ApplicationName", "implicit"));
			// A key missing from the test configuration gives back the default passed in.
			Assert.Equal("implicit", Util.ReadConfigValue("NoSuchKey", "implicit"));
			Assert.Contains("CollectionsChecksAndConversionsGiveWhatTheirNamesSay", Util.GetStackTrace());

			Assert.Equal(typeof(int), DataTypeMap.GetSystemType(DataType.Int));
			Assert.Equal(DbType.Date, DataTypeMap.GetDbType(DataType.Date));
			Assert.Equal(DbType.String, DataTypeMap.GetDbType(DataType.NVarChar));
			Assert.Equal(typeof(byte[]), DataTypeMap.GetSystemType(DataType.Blob));
			// Blob maps to byte[] but has no DbType, so NoDbType is returned.
			Assert.Equal(DataTypeMap.NoDbType, DataTypeMap.GetDbType(DataType.Blob));
		}

		[Fact]
		public void ReflectionHelpersReadWriteAndCreate()
		{
			Assert.True(FieldsUtil.GetStaticPublicFields(new Constants()).Contains("FILE_NOT_FOUND_ERROR"));
			LogQueueItem item = new LogQueueItem(null, "eveniment");
			Assert.Equal("eveniment", FieldsUtil.GetFieldValue(item, "Event"));
			// LogQueueItem has two public fields, and a null object gives an empty array instead
			// of throwing.
			Assert.Equal(2, FieldsUtil.GetAllPublicFields(item).Length);
			Assert.Empty(FieldsUtil.GetAllPublicFields(null));

			ErrorManagementSettings settings = new ErrorManagementSettings();
			settings.OutputFile = "erori.log";
			settings.MaximumLogSize = 5;
			ErrorManagementSettings copy = (ErrorManagementSettings) ObjectFactory.CreateObject(typeof(ErrorManagementSettings));
			// Values read from settings by GetProperties are written into a default-constructed
			// copy.
			PropertiesUtil.SetProperties(copy, PropertiesUtil.GetProperties(settings));
			Assert.Equal("erori.log", PropertiesUtil.GetProperty(copy, "OutputFile"));
			Assert.Equal(5, copy.MaximumLogSize);
			bool notFound;
			// Event is a field, since GetFieldValue read it above, so GetPropertyOrMember falls
			// back to members; an unknown name sets notFound.
			Assert.Equal("eveniment", PropertiesUtil.GetPropertyOrMember(item, "Event", out notFound));
			Assert.False(notFound);
			PropertiesUtil.GetPropertyOrMember(item, "Nimic", out notFound);
			Assert.True(notFound);

			// The int array goes in as a single constructor argument, so ArrayList's collection
			// constructor copies 1 and 2.
			Assert.Equal(new object[] { 1, 2 }, ((ArrayList) ObjectFactory.CreateObject(typeof(ArrayList), new int[] { 1, 2 })).ToArray());
			Assert.IsType<IntArrayList>(ObjectFactory.CreateObject("Draverix.SystemFrameworks", "Draverix.SystemFrameworks.Collections.IntArrayList"));
			Assert.Equal(3, ((IntArrayList) ObjectFactory.CreateObject("Draverix.SystemFrameworks", "Draverix.SystemFrameworks.Collections.IntArrayList", new int[] { 4, 5, 6 })).Count);
		}

		/// <summary>
		/// Fault: SetProperties also set the read-only properties, and the first of them threw.
		/// </summary>
		[Fact]
		public void SetPropertiesLeavesTheReadOnlyPropertiesAlone()
		{
			Exception source = new Exception("sursa");
			source.HelpLink = "ajutor.html";
			Exception copy = new Exception("copia");
			PropertiesUtil.SetProperties(copy, PropertiesUtil.GetProperties(source));
			// Only the writable HelpLink is copied. Message is read-only and keeps the copy's own
			// text.
			Assert.Equal("ajutor.html", copy.HelpLink);
			Assert.Equal("copia", copy.Message);
		}

		/// <summary>
		/// Fault: the loaded assembly was found by the start of its name. A new domain loads
		/// System.Runtime before System, so that was taken for System, and the type was not in it.
		/// </summary>
		[Fact]
		public void CreateObjectTakesTheLoadedAssemblyOfThatName()
		{
			// The new domain reuses this domain's setup so it can load the test assembly. The
			// result comes back as a string through SetData and GetData.
			AppDomain domain = AppDomain.CreateDomain("J41 ObjectFactory", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.DoCallBack(new CrossAppDomainDelegate(CreateARegexOfSystem));
				Assert.Equal("a+", domain.GetData("creat"));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void CreateARegexOfSystem()
		{
			AppDomain.CurrentDomain.SetData("creat", ObjectFactory.CreateObject("System", "System.Text.RegularExpressions.Regex", "a+", true).ToString());
		}

		[Fact]
		public void DiagnosticsAndPlatformHelpersWork()
		{
			// The listener is added to the global Trace.Listeners and removed in finally, so other
			// tests don't write into it.
			StringWriter traced = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(traced);
			Trace.Listeners.Add(listener);
			try
			{
				TraceC.WriteLine("urma J41");
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			// TraceC prefixes the text with the calling class and method.
			Assert.Contains("===>UtilitiesTests, DiagnosticsAndPlatformHelpersWork", traced.ToString());
			Assert.Contains("urma J41", traced.ToString());
			// Fail throws instead of showing a dialog, and names the calling method.
			BaseApplicationException failure = Assert.Throws<BaseApplicationException>(delegate { new DebugTraceListener().Fail("verificare esuata"); });
			Assert.Contains("verificare esuata", failure.Message);
			Assert.Contains("DiagnosticsAndPlatformHelpersWork", failure.Message);

			// The 50 ms sleep is timed, and the range allows for timer and scheduling slack.
			Assert.InRange(new QueryPerfCounter(delegate { Thread.Sleep(50); }).Milliseconds, 45, 5000);
			Assert.True(BeepSpeaker.Beep(440, 10));
			Assert.False(FormsUtil.FormIsInDesignMode());

			RegistryWrapper.WriteRegistry(Registry.CurrentUser, @"Software\Draverix\Teste", "Server", "127.0.0.1");
			try
			{
				Assert.Equal("127.0.0.1", RegistryWrapper.ReadRegistry(Registry.CurrentUser, @"Software\Draverix\Teste", "Server"));
				Assert.Throws<RegistryKeyNotExistent>(delegate { RegistryWrapper.ReadRegistry(Registry.CurrentUser, @"Software\Draverix\Lipsa", "Server"); });
			}
			finally
			{
				// Deletes the whole Software\Draverix tree, not only the test key.
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Draverix");
			}
			Assert.Throws<ApplicationException>(delegate { FrameworkHelper.IsNetFramework_1_1_ServicePack_1_Installed(); });
		}

		/// <summary>
		/// Assist on a display of its own (Xvfb, which ends by itself when this process closes the
		/// display); a timer of the test's thread answers each box as it opens.
		/// </summary>
		[Fact]
		public void AssistAsksAndInforms()
		{
			// -displayfd 1 makes Xvfb print its display number on stdout, read below, and
			// -terminate ends the server once its last client closes.
			ProcessStartInfo start = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -terminate");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process display = Process.Start(start);
			// Stays false if anything fails before the boxes are done, so the finally kills Xvfb
			// itself.
			bool shown = false;
			try
			{
				Environment.SetEnvironmentVariable("DISPLAY", ":" + display.StandardOutput.ReadLine());
				DialogResult[] answers = new DialogResult[] { DialogResult.Yes, DialogResult.OK, DialogResult.No, DialogResult.OK, DialogResult.Cancel };
				ArrayList titles = new ArrayList();
				Form answered = null;
				// A Windows Forms timer ticks on this thread's message loop, which keeps running
				// while each modal box is shown.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 100;
				timer.Tick += delegate
				{
					// The last open form is the box now showing. answered stops a closing box from
					// being answered twice, and the index that titles.Add returns picks the next
					// answer in order.
					Form box = Application.OpenForms.Count == 0 ? null : Application.OpenForms[Application.OpenForms.Count - 1];
					if (box != null && box != answered)
					{
						answered = box;
						box.DialogResult = answers[titles.Add(box.Text)];
					}
				};
				timer.Start();
				Assert.True(Assist.Ask("Salvati comanda?"));
				Assist.Message("Comanda a fost salvata.");
				Assert.False(Assist.Ask("Stergeti comanda?", false));
				Assist.WarningGoBack("Datele nesalvate se pierd.");
				// The fifth answer, Cancel, is returned unchanged from the three-button box.
				Assert.Equal(DialogResult.Cancel, Assist.Ask("Continuati?", MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button3));
				timer.Dispose();
				shown = true;
				Assert.Equal(new object[] { "Draverix: Intrebare", "Draverix: Information!", "Draverix: Intrebare", "Draverix: Warning!", "Draverix: Intrebare" }, titles.ToArray());
			}
			finally
			{
				if (!shown)
				{
					display.Kill();
				}
			}
		}
	}
}
