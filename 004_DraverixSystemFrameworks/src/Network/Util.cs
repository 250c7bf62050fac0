using System;
using System.Text;
using System.IO;
namespace Draverix.SystemFrameworks.Network
{

	class Util
	{
		internal enum FileCommandType
		{
			Receive,
			Send,
			OperationCompleted
		}
		/// <summary>
		/// Separates the file name from the start offset. Parsers use the last occurrence of it.
		/// </summary>
		static readonly string sep = "?";
		/// \brief Take a GET command from receiver, extract the byte count.
		/// 
		/// If <code>fileCommand</code> contains the string "fileName;n",
		/// then method returns <code> startPos</code>.
		/// 
		internal static long GetStartByteRequestedFromCommandString(string fileCommand)
		{
			// locate multiple occurences and get last    
			int start = fileCommand.LastIndexOf(sep) + 1;
			// A well-formed command always ends with '.', as CreateFileCommand writes it. Anything
			// else is rejected before any substring is taken.
			if (fileCommand[fileCommand.Length - 1] != '.') throw new ArgumentException("Invalid file command");
			string startDigit ;
			// For "a.txt?0;2006_2.Send." the offset is the text between the last '?' and ';',
			// which is "0".
			int headerEnd = fileCommand.LastIndexOf(";");
			if (headerEnd > 0) 
				startDigit = fileCommand.Substring(start, headerEnd - start).Trim();
			else
				startDigit = fileCommand.Substring(start, fileCommand.Length -start -2).Trim();
			// Throws FormatException when the offset is not numeric.
			long startPos = Int64.Parse(startDigit);
			return startPos;
		}
		
		/// \brief Take a GET command from receiver, extract the filename.
		/// 
		/// If <code>fileCommand</code> contains the string "fileName;n",
		/// then method returns <code> fileName</code>.
		/// 
		internal static string GetFileNameFromCommandString(string fileCommand)
		{
			int fileNameEnd = fileCommand.LastIndexOf(sep);
			if (fileCommand[fileCommand.Length - 1] != '.') throw new ArgumentException("Invalid file command");
			// With no '?', fileNameEnd is -1 and Substring throws ArgumentOutOfRangeException.
			string fileName = fileCommand.Substring(0, fileNameEnd).Trim();
			return fileName;
		}
		internal static Util.FileCommandType GetFileCommandTypeFromCommandString(string fileCommand)
		{
			// the type stands between the last two '.', the file name may hold '.' too
			int headerEnd = fileCommand.LastIndexOf(".", fileCommand.Length - 2);
			// For "a.txt?0;2006_2.Send." the search from Length-2 skips the final '.' and yields
			// "Send". The match against enum names is case-sensitive.
			string commandTypeName = fileCommand.Substring(headerEnd + 1, fileCommand.Length - headerEnd -2);
			if (commandTypeName == Util.FileCommandType.Receive.ToString()) return Util.FileCommandType.Receive;
			else if (commandTypeName == Util.FileCommandType.Send.ToString()) return Util.FileCommandType.Send;
			else if (commandTypeName == Util.FileCommandType.OperationCompleted.ToString()) return Util.FileCommandType.OperationCompleted;
			else throw new ApplicationException("Unknown file command type");
		}
		internal static byte [] CreateSendFileCommmand(string fileName, DateTime date)
		{
			return CreateFileCommand(fileName,date,FileCommandType.Send);
		}
	
		internal static byte [] CreateReceiveFileCommmand(string fileName, DateTime date)
		{
			return CreateFileCommand(fileName,date,FileCommandType.Receive);
		}
		internal static byte [] CreateOperationCompletedFileCommmand(string fileName, DateTime date)
		{
			return CreateFileCommand(fileName,date,FileCommandType.OperationCompleted);
		}
		private static byte [] CreateFileCommand(string fileName, DateTime date,Util.FileCommandType fileCommandType)
		{
			System.Text.Encoding ae = System.Text.Encoding.ASCII;
			// The offset is always 0, so the receiver starts at the first byte. The directory part
			// is year_month without padding, for example 2006_2.
			string aeString = "{0}{3}0;{1}.{2}."; // 3 getting the file from  start 
			return ae.GetBytes(String.Format(aeString,fileName, date.Year.ToString()+"_"+date.Month.ToString(), fileCommandType.ToString(),sep ));
		}

		/// \brief If true, file was found and fullPath contains
		///        the full disk path. Otherwise returns file name.
		///   Connecting Peer searches for the file both 
		///           in server shared repository and its own
		///      Search order :
		///          1. the file name as given
		///          2. AsynchronousTcpFileListener directory
		///          3. AsynchronousTcpFileListener directory, in the subdirectory named in the file command
		///      A file outside the AsynchronousTcpFileListener directory is not found.
		/// 
		///          
		internal static bool FindFile(string fileName, string fileCommand, out string fullPath)
		{
			fullPath = fileName;
			string ftpfile      = fileName;
			if (File.Exists(ftpfile) && AsynchronousTcpFileListener.IsInsideFileDirectory(ftpfile)) return true;
			// file cannot be outside the share folder

			fullPath = ftpfile = AsynchronousTcpFileListener.FILE_DIRECTORY + fileName;
			// FILE_DIRECTORY is concatenated directly, so it must end with a directory separator.
			if (File.Exists(ftpfile) && AsynchronousTcpFileListener.IsInsideFileDirectory(ftpfile)) return true;

			// Hm... attempt to resolve the file location at the peer will use the server structure model 
			// files_directory/peaer_number/requested_file.ext

			/* the part between ';' and the next '.' is name of the directory**/
			int year_begin  = fileCommand.LastIndexOf(";") + 1;
			// For "a.txt?0;2006_2.Send." the directory is "2006_2". If no '.' follows, IndexOf
			// returns -1, Substring throws, and the catch below reports the file as not found.
			int year_end    = fileCommand.IndexOf(".", year_begin);

			string peer_directory ;
			try
			{
				peer_directory = fileCommand.Substring(year_begin, year_end - year_begin);
			}
			catch(ArgumentOutOfRangeException)
			{
				// weird -- do nothing 
				return false;
			}
			// fullPath keeps this last candidate even when false is returned.
			fullPath = AsynchronousTcpFileListener.FILE_DIRECTORY + peer_directory + Path.DirectorySeparatorChar + fileName;
			if (File.Exists(fullPath) && AsynchronousTcpFileListener.IsInsideFileDirectory(fullPath)) return true;
			
			return false;
		}
	}
}
