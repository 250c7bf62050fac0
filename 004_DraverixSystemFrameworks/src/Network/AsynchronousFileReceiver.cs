/*
 * Downloads a file over an already connected socket. The method sends one ASCII request built from
 * a command string and a date, then copies every received chunk into the caller's stream until the
 * peer closes the connection. Finally it tells a not-found reply from real content by comparing
 * the stream length with the length of a fixed error text.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;


namespace Draverix.SystemFrameworks.Network
{
	public class AsynchronousFileReceiver
	{
		#region CONSTANTS
		private static int SIZE_BUFFER=1024;
		#endregion

		#region EXECUTE_DOWNLOAD
		private bool ExecuteDownload(Stream streamWhereToDownload, DateTime date, Socket sender, String fileCommand)
		{
			long lFileOffset = Util.GetStartByteRequestedFromCommandString(fileCommand);
			String strFileName = Util.GetFileNameFromCommandString(fileCommand);
			
			byte[] bytesReceived	= new byte[SIZE_BUFFER];
			int numBytes			= 0;
			try
			{
				try
				{				
					Trace.WriteLine("Socket connected to {0}",sender.RemoteEndPoint.ToString());
					
					//Send the file name 
					byte[] fileName		= System.Text.Encoding.ASCII.GetBytes(strFileName + " " + lFileOffset+";"+date.Year+"_"+date.Month+ ".");
					// The request reads name, space, start offset, semicolon, year, underscore,
					// month and a closing dot, with no padding on year or month.
					int byteSend		= sender.Send(fileName);

					// Receive returns 0 only once the remote side stops sending, which ends the
					// loop; each chunk holds at most SIZE_BUFFER bytes.
					while ((numBytes=sender.Receive(bytesReceived,0,SIZE_BUFFER,SocketFlags.None))!= 0)
						streamWhereToDownload.Write(bytesReceived,0,numBytes);
					
					sender.Shutdown(SocketShutdown.Both);
					sender.Close();
					Trace.WriteLine("File received ");			
				}
				catch (ArgumentNullException ae)
				{
					Trace.WriteLine("ArgumentNullException : {0}",ae.ToString());
					throw;
				}
				catch (SocketException se)
				{
					Trace.WriteLine("SocketException : {0}",se.ToString());
					throw;
				}

				catch (Exception e)
				{
					Trace.WriteLine("Unexpected exception : {0}", e.ToString() );
					throw;
				}
				// The stream must support Length; any download exactly as long as this error text
				// returns false.
				byte[] byteNoFile = System.Text.Encoding.ASCII.GetBytes(Constants.FILE_NOT_FOUND_ERROR);
				if(streamWhereToDownload.Length==byteNoFile.Length)
				{
					return false;
				}	
				else
					return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.ToString());
				throw;
			}
		}
		#endregion


	}

}
