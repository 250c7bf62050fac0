using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Security;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Security.Principal;

using Draverix.SystemFrameworks.ApplicationConfiguration;

namespace Draverix.SystemFrameworks.ErrorManagement
{
	/// <summary>
	/// Publisher medata data management.
	///  - Writes data to the file system.
	///  - Notify the administrator that an exception occurred (using the IBugTracker interface)
	/// </summary>
	/// <remarks>
	/// This is an extension of the exception management application block from Microsoft but with support for
	/// file logging.
	/// </remarks>
	public sealed class ErrorManager
	{
		#region Fields & Construtors
		/// <summary>
		/// Separator used in the log file entries.
		/// </summary>
		private const string TEXT_SEPARATOR = @"*********************************************";
		/// <summary>
		/// The system resource manager.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager( typeof( ErrorManager ).Namespace + ".SystemFrameworksText", Assembly.GetAssembly( typeof( ErrorManager ) ) );
		/// <summary>
		/// Decodes the log tail read back by GetLastError. StreamWriter defaults to UTF-8 without a
		/// byte order mark, so this matches the bytes WriteToFile produces.
		/// </summary>
		private static System.Text.Encoding encoding = new System.Text.UTF8Encoding(false);
		/// <summary>
		/// Event log source name used by WriteToEventLog and named in its security error message.
		/// </summary>
		private static string applicationName = "Draverix";
		/// <summary>
		/// Private constructor for ErrorManager.
		/// Enforces that the ErrorManager should never be created (set as static).
		/// </summary>
		private ErrorManager()
		{
			resourceManager = new ResourceManager(GetType().Namespace + ".SystemFrameworksText", GetType().Assembly);
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Essentially an exception is logged for debugging purpose and send to an YASBT (Yet Another System
		/// Bug Tracking) tool via remoting.
		/// </summary>
		public static bool Report(Exception ex, NameValueCollection additionalValues )
		{
			// GetCallingAssembly is called in the public overload itself, so the logged assembly
			// is the caller's and not this library.
			return Report(ex, additionalValues, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Essentially an exception is logged for debugging purpose and send to an YABT (Yet Another Bug Tracking)
		/// tool via remoting.
		/// </summary>
		/// <param name="ex">Exception object with details on why the failure occurred.</param>
		/// <returns>true if publishing exception twice does not fail. false otherwise.</returns>
		public static bool Report(Exception ex )
		{
			return Report( ex, null, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Always logs locally first, then forwards to the tracker. Returns false when no report
		/// URL is set or the remote call fails, and true only when the remote Report call returns.
		/// </summary>
		private static bool Report(Exception ex, NameValueCollection additionalValues, Assembly callingAssembly)
		{

			// Logging comes before the URL check so the exception is kept even without a tracker.
			// In file mode the new entry is already in the log tail that GetLastError sends.
			PublishInternal(ex, callingAssembly);

			// Check if the report URL was provided, if not there is no need to proceed even further
			if(AppSettings.ErrorSettings == null || AppSettings.ErrorSettings.ReportUrl.Length == 0)
			{
				Trace.WriteLine("ReportURL is missing.");
				return false;
			}

			try
			{
				// Activator.GetObject only builds a proxy. Connection failures surface on the
				// Report call below and are caught there.
				IBugTracker bugTracker = (IBugTracker)Activator.GetObject(typeof(IBugTracker),
					AppSettings.ErrorSettings.ReportUrl);

				// Sends the tail of the log file, not the exception object. additionalValues may
				// be null.
				bugTracker.Report(GetLastError(), additionalValues);
			}
			catch(Exception reportException)
			{
				// Log the failure to publish the exception in a more suitable place
				PublishInternal(reportException, Assembly.GetExecutingAssembly());

				// PublishInternal never calls Report, so logging this failure cannot loop back
				// here.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns up to LastErrorLength bytes from the end of the log. For example, with a
		/// 10,000-byte file and a limit of 4,096, it reads from offset 5,904; a 1,000-byte file is
		/// read whole. It returns empty for an empty file, a zero limit or any failure.
		/// </summary>
		private static string GetLastError()
		{
			try
			{
				// OpenOrCreate leaves an empty file when none exists, so the zero-length case
				// below returns empty. The ReadWrite share lets other handles keep writing while
				// this read runs.
				using(FileStream fsErrors = File.Open(AppSettings.ErrorSettings.OutputFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
				{
					// You don't have to read the whole file
					long startPosition = Math.Min(fsErrors.Length, AppSettings.ErrorSettings.LastErrorLength);

					if(startPosition == 0)
					{
						return string.Empty;
					}

					fsErrors.Seek(-startPosition, SeekOrigin.End);

					byte[] buffer = new Byte[startPosition];
					// Read may return fewer bytes than requested, so only the bytes actually read
					// are decoded.
					int length = fsErrors.Read(buffer, 0, buffer.Length);

					return encoding.GetString(buffer, 0, length);
				}

			}
			catch(Exception ex)
			{
				// Log the failure to publish the exception in a more suitable place
				PublishInternal(ex, Assembly.GetExecutingAssembly());

				return string.Empty;
			}
		}

		/// <summary>
		/// Creates an exception management entry.
		/// </summary>
		/// <param name="e">The Exception to log in the error log file.</param>
		public static void Publish(Exception e)
		{
			// Must be captured here, in the public method, to record the caller's assembly.
			Assembly callingAssembly = Assembly.GetCallingAssembly();

			PublishInternal(e, callingAssembly );
		}

		/// <summary>
		/// Creates an exception management entry with an additional message.
		/// </summary>
		/// <param name="e">The Exception to log in the error log file.</param>
		/// <param name="additionalMessage">An additional message to be included in the log entry.</param>
		public static void Publish(Exception e, string additionalMessage)
		{
			Assembly callingAssembly = Assembly.GetCallingAssembly();

			PublishInternal(e, callingAssembly, additionalMessage);
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Handles logging to the log file, or to the event log when error management is not on.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="callingAssembly"></param>
		private static void PublishInternal(Exception e, Assembly callingAssembly)
		{
			// An empty message makes FormatAdditionalMessage add nothing.
			PublishInternal(e, callingAssembly, string.Empty);
		}

		/// <summary>
		/// Handles logging to the log file, or to the event log when error management is not on.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="callingAssembly"></param>
		/// <param name="additionalMessage">An additional message to be included in the log entry.</param>
		private static void PublishInternal(Exception e, Assembly callingAssembly, string additionalMessage)
		{
			// Missing settings count as "not on", so the exception still reaches the event log.
			if (AppSettings.ErrorSettings == null
				|| AppSettings.ErrorSettings.Mode != ErrorManagementMode.On )
			{
				// publish to event log, so as not to lose
				// this exception in case error management is not on
				PublishToEventLog(e );

				// Check if the exception is a usefull one
				CheckException(e);

				return;
			}

			try
			{
				// Format information to be included in the file log entry
				StringBuilder logEntry = new StringBuilder();

				// Each entry starts on a new line after a separator, keeping entries apart when
				// appended.
				logEntry.AppendFormat("{0}{1}", Environment.NewLine, TEXT_SEPARATOR);
				logEntry.Append(FormatGeneralInformation(callingAssembly));
				logEntry.Append(FormatAdditionalMessage(additionalMessage));
				logEntry.Append(FormatException(e));

				// May rotate the log before the entry is appended.
				WriteToFile(logEntry.ToString());
			}
			catch(Exception ex)
			{
				// file publish may fail, for example because of a permission error
				PublishToEventLog(e );
				// The original exception is written first, then the reason the file write failed.
				PublishToEventLog( ex );
			}

			// Check if the exception is a usefull one
			CheckException(e);
		}

		/// <summary>
		/// Publish the exception object to the event log. If there are errors while trying to
		/// publish an exception, both exceptions are written to the trace output.
		/// </summary>
		/// <param name="e">Exception for the publish</param>
		private static void PublishToEventLog(Exception e )
		{
			StringBuilder sb = new StringBuilder();

			try
			{
				sb.Append(FormatException(e));

				WriteToEventLog(sb.ToString(), EventLogEntryType.Error );
			}
			catch (Exception eFatal)
			{
				// event log publish may fail, for example because of a permisssions error
				// write both exceptions to the trace output
				System.Diagnostics.Trace.WriteLine(e.ToString());
				System.Diagnostics.Trace.WriteLine(eFatal.ToString());
				return;
			}
		}

		/// <summary>
		/// Checks the exception type and indicates to the developer if it is an exception which should be caught.
		/// </summary>
		/// <param name="ex">The exception trapped.</param>
		[Conditional("DEBUG")]
		public static void CheckException( Exception ex )
		{
			// Check if normal or web
			if( HttpContext.Current != null )
			{
				// Only inside an ASP.NET request, where ASP.NET raises ThreadAbortException
				// internally. Calls are compiled in only when the caller defines DEBUG.
				if( ex is ThreadAbortException ) 
				{
					Trace.WriteLine("You MUST NOT catch ThreadAbortException. It is used internally by ASP.NET. DO NOT catch Exception, catch more specific types, usually derived from ApplicationException.");
					throw ex;
				}
			}
		}

		/// <summary>
		/// Writes an entry to the debug event log.
		/// </summary>
		/// <param name="title">Title of the log entry.</param>
		/// <param name="text">Text of the log entry.</param>
		public static void WriteToEventLogDebug(string title, string text)
		{
			// The title is part of the event source name, so each distinct title is its own
			// source, registered on first use.
			EventLog.WriteEntry("Workflow - " + title, text, EventLogEntryType.Information);
		}
		
		/// <summary>
		/// Writes an log entry to Event Log. It wrappes the standard EventLog.Write
		/// method and throws more meaningful exceptions when security problems occur.
		/// </summary>
		private static void WriteToEventLog(string entry, EventLogEntryType type)
		{
			try
			{
				// WriteEntry registers the source if it does not exist yet. Without the rights to
				// do so, it raises SecurityException.
				EventLog.WriteEntry(applicationName, entry, type);
			}
			catch(SecurityException se)
			{
				// The original SecurityException is kept as the inner exception.
				throw new SecurityException(
					String.Format(resourceManager.GetString("RES_DEFAULTPUBLISHER_EVENTLOG_DENIED"), applicationName ),
					se );
			}
		}

		/// <summary>
		/// Writes an log entry to a file system using the error settings of the application.
		/// </summary>
		private static void WriteToFile(string entry)
		{
			bool errorCreatingNewFile = false;
			bool errorDeletingOldFile = false;
			string oldFileCreationError = string.Empty;
			string oldFileDeleteErrorMessage = string.Empty;
			string fileName_Old = string.Empty;

			// Rotation happens before the file is opened, so a successful rotation makes Append
			// start a fresh file.
			fileName_Old = HandleLogOversize (ref errorCreatingNewFile, ref errorDeletingOldFile, fileName_Old, ref oldFileCreationError, ref oldFileDeleteErrorMessage);
			
			// Open the file for appending or create it if it does not exist
			using(FileStream fs = File.Open(AppSettings.ErrorSettings.OutputFile, FileMode.Append, FileAccess.Write ) )
			{
				// Disposing the writer also closes the underlying file stream.
				using(StreamWriter sw = new StreamWriter( fs ) )
				{
					// Rotation warnings go ahead of the entry they accompany.
					if( errorCreatingNewFile )
					{
						WriteCannotRotateLogWarning (sw, fileName_Old, oldFileCreationError);
					}

					if( errorDeletingOldFile )
					{
						WriteCannotRotateLogWarning (sw, fileName_Old, oldFileDeleteErrorMessage);
					}
					
					sw.Write( entry );
				}
			}
		}

		/// <summary>
		/// When the log is oversized, this renames it to name_old.ext, replacing any earlier one;
		/// for example, errors.log becomes errors_old.log. It returns that path, or empty when no
		/// rotation was due. A failed delete or move leaves the current file in place, so appending
		/// continues on it.
		/// </summary>
		private static string HandleLogOversize (ref bool errorCreatingNewFile, ref bool errorDeletingOldFile,
			string fileName_Old, ref string oldFileCreationError, ref string oldFileDeleteErrorMessage )
		{
			if (CheckOversized())
			{
				fileName_Old = Path.Combine (Path.GetDirectoryName (AppSettings.ErrorSettings.OutputFile),
					Path.GetFileNameWithoutExtension (AppSettings.ErrorSettings.OutputFile) +
					"_old" + Path.GetExtension (AppSettings.ErrorSettings.OutputFile));

				if (File.Exists (fileName_Old))
				{
					try 
					{
						File.Delete (fileName_Old);
					}
					catch(Exception exception)
					{
						errorDeletingOldFile = true;
						oldFileDeleteErrorMessage	= exception.Message;
					}
				}

				// File.Move throws when the target exists, so the move is tried only after the
				// delete succeeded.
				if (!errorDeletingOldFile)
				{
					try 
					{
						File.Move (AppSettings.ErrorSettings.OutputFile, fileName_Old);
					}
					catch (Exception exception)
					{
						errorCreatingNewFile = true;
						oldFileCreationError = exception.Message;
					}
				}
			}
			return fileName_Old;
		}
		
		/// <summary>
		/// MaximumLogSize is in KB; zero or less turns rotation off. Integer division truncates:
		/// with a limit of 10, a 10,240-byte file gives 10, which does not rotate, while 11,264
		/// bytes gives 11, which does.
		/// </summary>
		private static bool CheckOversized ()
		{
			bool fileIsOversized = false;

			if (AppSettings.ErrorSettings.MaximumLogSize > 0)
			{
				if (File.Exists (AppSettings.ErrorSettings.OutputFile))
				{
					FileInfo fInfo = new FileInfo (AppSettings.ErrorSettings.OutputFile);

					fileIsOversized = ((fInfo.Length / 1024) > AppSettings.ErrorSettings.MaximumLogSize);
				}
			}
			
			return fileIsOversized;
		}

		/// <summary>
		/// The timestamp is local time, formatted by the current culture.
		/// </summary>
		private static void WriteCannotRotateLogWarning(StreamWriter sw, string fileName_Old, string oldFileCreationError)
		{
			sw.Write ("Warning the log file could not be rotated. The " + fileName_Old +
				" file could not be created: " + oldFileCreationError + Environment.NewLine);

			sw.Write ("Therefore this file has been deleted and replaced with a new one. ");
			
			sw.Write ("Please check the rotation file:" +
				fileName_Old + " and delete it so that the next rotation can take place." + Environment.NewLine);

			sw.Write ("The rotation takes place when the log file has reached " +
				AppSettings.ErrorSettings.MaximumLogSize + "Kb" +
				" and moves the " + AppSettings.ErrorSettings.OutputFile + " to the "
				+ fileName_Old +"  file. " + Environment.NewLine + "<" + DateTime.Now.ToLongDateString() + " " +
				DateTime.Now.ToLongTimeString() + ">!!" + Environment.NewLine + Environment.NewLine);		
		}
		
		/// <summary>
		/// A null exception still yields a line, so the log entry is never empty. Only one level of
		/// inner exception is written.
		/// </summary>
		private static string FormatException(Exception e)
		{
			StringBuilder fStackTrace = new StringBuilder();

			if( e == null)
			{
				fStackTrace.AppendFormat("{0}{0}No Exception object has been provided.{0}", Environment.NewLine);
			}
			else
			{
				fStackTrace.AppendFormat("{0}{0}Exception Type: {1}", Environment.NewLine, e.GetType() );
				fStackTrace.AppendFormat("{0}{0}Exception message:{1}", Environment.NewLine, e.Message );
				// An exception that was never thrown has no stack trace, so the current call
				// stack, inside the logging code, is written instead.
				fStackTrace.AppendFormat("{0}StackTrace Information: {1}", Environment.NewLine, (e.StackTrace == null || e.StackTrace.Length == 0) ? Environment.StackTrace : e.StackTrace );

				if (e.InnerException != null )
				{
					fStackTrace.AppendFormat("{0}{0}InnerException Type: {1}", Environment.NewLine, e.InnerException.GetType() );
					fStackTrace.AppendFormat("{0}{0}InnerException message:{1}", Environment.NewLine, e.InnerException.Message );
					fStackTrace.AppendFormat("{0}InnerException StackTrace: {1}", Environment.NewLine, e.InnerException.StackTrace );
				}
			}

			return fStackTrace.ToString();
		}

		private static string FormatGeneralInformation(Assembly callingAssembly)
		{
			StringBuilder preAmble = new StringBuilder();

			preAmble.AppendFormat("{0}MachineName: {1}.", Environment.NewLine, Environment.MachineName);
			preAmble.AppendFormat("{0}Assembly: {1}.", Environment.NewLine, callingAssembly.FullName );
			// Local time formatted by the current culture, so the text varies with server
			// settings.
			preAmble.AppendFormat("{0}TimeStamp: {1}.", Environment.NewLine, DateTime.Now.ToString());
			// The name is empty for an unauthenticated principal.
			preAmble.AppendFormat("{0}ThreadIdentity: {1}.", Environment.NewLine, Thread.CurrentPrincipal.Identity.Name);
			preAmble.AppendFormat("{0}WindowsIdentity: {1}.", Environment.NewLine, WindowsIdentity.GetCurrent().Name);

			return preAmble.ToString();
		}

		/// <summary>
		/// Format the additional message by adding a new line followed by the additional message.
		/// </summary>
		/// <param name="additionalMessage">Message to be added</param>
		/// <returns>Empty string if the <paramref name="additionalMessage"></paramref> is empty/null or the
		/// formatted message following the pattern: %NewLine%Additional message: %additionalMessage%</returns>
		private static string FormatAdditionalMessage(string additionalMessage)
		{
			// Null and empty messages are treated alike.
			if(additionalMessage == null || additionalMessage.Length == 0)
				return string.Empty;

			return string.Format("{0}Additional message: {1}", Environment.NewLine, additionalMessage);
		}
        #endregion
    }
} 
