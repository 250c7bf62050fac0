/*
 * Sends a file over an already connected socket. SendFileToClient takes the start offset and file
 * name from a command string through Util, resolves the path with FindFile, and then loops: it
 * starts a BeginRead and blocks on allDone until ReadFileCallback has sent that chunk to the
 * socket and signalled. The loop and the callback share one ReadFileStateObject and the allDone
 * event. An exception caught in the callback is stored in the state and rethrown on the sending
 * thread. The socket is shut down and closed after the whole file is sent, or after a not-found
 * message.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Text;
using Draverix.SystemFrameworks.Collections;

namespace Draverix.SystemFrameworks.Network
{
	public class AsynchronousFileSender
	{
        /// <summary>
        /// Number of bytes requested per read. BeginRead requires state.buffer to hold at least
        /// this many bytes.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

		// Thread signal.
		private ManualResetEvent allDone = new ManualResetEvent(false);
	
		public void SendFileToClient(Socket handler, string fileCommand)
		{
			long startByte = Util.GetStartByteRequestedFromCommandString(fileCommand);
			string fileName = Util.GetFileNameFromCommandString(fileCommand);
			string fullPath;

			if(FindFile(fileName, fileCommand, out fullPath))
			{
				using(FileStream fs = File.OpenRead(fullPath))
				{
					ReadFileStateObject state = new ReadFileStateObject();

					state.fileLength = fs.Length;
					state.fileStream = fs;
					state.bytesReaded = 0;
					state.clientSocket = handler;

					// Zero means "from the start" and is always accepted, even for an empty file.
					// Any other offset must lie in 1..Length-1; for a 100-byte file, 99 sends only
					// the last byte and 100 throws.
					if(startByte != 0 && (startByte < 0 || startByte >= fs.Length))
					{
						throw new ArgumentOutOfRangeException(String.Format("The range must be between {0} and {1}", 0, fs.Length - 1));
					}
					
					if(startByte != 0)
						fs.Seek(startByte, SeekOrigin.Begin);

					do
					{
						// The event is reset before each read so that WaitOne blocks until this
						// chunk's callback has finished, not an earlier one.
						allDone.Reset();

						// Begin the read operation.
						fs.BeginRead(state.buffer, 0, BUFFER_SIZE, new AsyncCallback(ReadFileCallback), state);
						
						// Wait until the chunk is sent
						allDone.WaitOne();
						// A failure in the callback, such as a send to a client that has left,
						// surfaces here and stops the loop.
						if(state.error != null)
							throw state.error;
                        
					} while(state.bytesReaded != 0);


					Console.WriteLine("Command received " + fileCommand);
					Console.WriteLine("File sent !");
					handler.Shutdown(SocketShutdown.Both);
					handler.Close();
	
				}

			}
			else
			{
				//file not found error message
				byte[] msg = Encoding.ASCII.GetBytes(Constants.FILE_NOT_FOUND_ERROR);
 
				handler.Send(msg);
				handler.Shutdown(SocketShutdown.Both);
				handler.Close();
			}
					
			Console.WriteLine("Server Client socket handler closed");		
		}


		/// <summary>
		/// Tries three candidate paths in order: the name as given, FILE_DIRECTORY plus the name,
		/// and FILE_DIRECTORY plus a middle folder plus the name. Each candidate must exist and
		/// must pass IsInsideFileDirectory. The middle folder is the command text after the last
		/// ';' up to the next '.', so a command ending in ";abc.dat" gives the folder "abc".
		/// </summary>
		private static bool FindFile(string fileName, string fileCommand, out string fullPath)
		{
			fullPath = fileName; //relative path or full path given
			
			if(File.Exists(fullPath) && AsynchronousTcpFileListener.IsInsideFileDirectory(fullPath))
				return true;
			
			fullPath = AsynchronousTcpFileListener.FILE_DIRECTORY + fileName; //the file should be found in the root directory
			
			if(File.Exists(fullPath) && AsynchronousTcpFileListener.IsInsideFileDirectory(fullPath))
				return true;
			
			//else search in the folder given in the range specified in the file name
			int startSubstring = fileCommand.LastIndexOf(";") + 1;
			int endSubstring = fileCommand.IndexOf(".", startSubstring);
			string middleFolder;
			
			try
			{		
				// When no '.' follows the last ';', endSubstring is -1, the computed length is
				// negative, and Substring throws; that case is reported as "not found".
				middleFolder = fileCommand.Substring(startSubstring, endSubstring - startSubstring);
			}
			catch(ArgumentOutOfRangeException)
			{
				return false;
			}
			
			fullPath = AsynchronousTcpFileListener.FILE_DIRECTORY + middleFolder + Path.DirectorySeparatorChar + fileName;
			
			if(File.Exists(fullPath) && AsynchronousTcpFileListener.IsInsideFileDirectory(fullPath))
				return true;

			return false;
		}

		private void ReadFileCallback(IAsyncResult ar)
		{                    
            ReadFileStateObject state = (ReadFileStateObject)ar.AsyncState;
			Stream fs = state.fileStream;
			                       
			try
			{
				// Read data from the file. 
				state.bytesReaded = fs.EndRead(ar);
            
				if(state.bytesReaded != 0)
				{
					state.clientSocket.Send(state.buffer, (int)state.bytesReaded, SocketFlags.None) ; 
				}
			}
			catch(Exception e)
			{
				// e.g. the client left: the sending thread raises it
				state.error = e;
			}

			// The event is set on success and on failure alike, so the waiting loop in
			// SendFileToClient is always released.
			allDone.Set();
			
		}
	}

}
