/*
 * Moves files over plain TCP sockets in both directions. On the client side, a download connects
 * to the configured server, sends a receive-file command built from ObjFile and a date, and copies
 * every received byte into a stream until the server closes. On the server side, ExecuteUpload
 * streams a local file to an accepted socket in 1024-byte chunks, or sends the file-not-found text
 * when the file is missing. A download whose data is exactly that text is reported as failed.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace Draverix.SystemFrameworks.Network
{
	public class TcpFileClient
	{
		private static string SERVER_PORT_KEY="ServerPort";
		private static string SERVER_NAME_KEY="ServerName";
		private static int SERVER_PORT=11000;
		private static string SERVER_NAME="oops";
		
		private static int SIZE_BUFFER=1024;


		private string serverName;
		private int serverPort;

		private ManualResetEvent allDone = new ManualResetEvent(false);

		private object objFile;

		private static Random random = new Random();

		public object ObjFile
		{
			get 
			{
				return objFile;
			}
			set
			{
				objFile = value;
			}
		}

		#region Constructors

		/// <summary>
		/// Reads ServerPort and ServerName from appSettings once. A missing or empty value throws,
		/// which surfaces as a TypeInitializationException on first use of the class, and a
		/// non-numeric port makes int.Parse throw.
		/// </summary>
		static TcpFileClient()
		{
			
			string appSetting;
			
			appSetting = ConfigurationSettings.AppSettings[SERVER_PORT_KEY];

			if(appSetting == null || appSetting == String.Empty)
			{
				throw new ArgumentException("Configuration parameter not found " + SERVER_PORT_KEY);
			}

			SERVER_PORT = int.Parse(appSetting);

			appSetting = ConfigurationSettings.AppSettings[SERVER_NAME_KEY];

			if(appSetting == null || appSetting == String.Empty)
			{
				throw new ArgumentException("Configuration parameter not found " + SERVER_NAME_KEY);
			}

			SERVER_NAME = appSetting;

		}

		/// <summary>
		/// Uses the server name and port read by the static constructor.
		/// </summary>
		public TcpFileClient():this(SERVER_NAME,SERVER_PORT)
		{
		}

		public TcpFileClient(string serverName,int serverPort)
		{
			this.serverName = serverName;
			this.serverPort = serverPort;
		}

		#endregion

		#region Server Functions

		public bool DownloadFile(Stream streamWhereToDownload,DateTime date)
		{
			return ExecuteDownload(streamWhereToDownload,date);
		}

		public bool DownloadFile(string pathWhereToDownload,DateTime date)
		{
			try
			{
				bool overwriteLocalFile;
				// Creates or truncates the target file and closes it before the result is checked,
				// so that File.Delete below can remove it.
				using(Stream streamWhereToDownload = File.Create(pathWhereToDownload))
				{
                    
					overwriteLocalFile = ExecuteDownload(streamWhereToDownload, date);
				}

                //verificam daca nu exista fisierul pe server - cu numele respectiv
				if (!overwriteLocalFile)  
				{
					File.Delete(pathWhereToDownload);
				}
					
				return overwriteLocalFile;
			}
			catch(IOException)
			{
				// cazul in care nu se poate sterge fisierul 
				// exista un fisier in dir. rep. respectiv - cu acelasi nume si nu se poate sterge deaorece este in use

				if ( File.Exists(pathWhereToDownload) )
				{
					MessageBox.Show("Fisierul nu a putut fi preluat de pe server, deoarece exista deja un \nfisier local cu acelasi nume, si este folosit de o aplicatie.", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					// Returns true although nothing was downloaded, leaving the existing local
					// file in place.
					return true;
				}
				else
					throw;
			}

		}

		/// <summary>
		/// Shared by ExecuteUpload and ReadFileCallback for one upload. bytesReaded carries the
		/// count of the last read, where 0 ends the loop, and error carries a callback failure back
		/// to the uploading thread.
		/// </summary>
		private class ReadFileStateObject
		{
			public long bytesReaded;
			public long fileLength;
			public byte[] buffer = new byte[SIZE_BUFFER];
			public Stream fileStream;
			public Socket clientSocket;
			public Exception error;
		}
		/// <summary>
		/// Completes one asynchronous read and sends the bytes read to the socket. It sets allDone
		/// in every case, so the loop in ExecuteUpload wakes even after a failure.
		/// </summary>
		private void ReadFileCallback(IAsyncResult ar)
		{
			ReadFileStateObject state=(ReadFileStateObject) ar.AsyncState;
			Stream fileStream=state.fileStream;
			try
			{
				state.bytesReaded=fileStream.EndRead(ar);
				if(state.bytesReaded!=0)
				{
					state.clientSocket.Send(state.buffer,(int)state.bytesReaded,SocketFlags.None);
				}
			}
			catch(Exception e)
			{
				// e.g. the receiver left: the uploading thread raises it
				state.error=e;
			}
			allDone.Set();
		}
		public void ExecuteUpload(Socket handler,string filename)
		{
			if(File.Exists(filename))
			{
				using(FileStream inputStream=File.OpenRead(filename))
				{
					ReadFileStateObject state=new ReadFileStateObject();
					state.fileLength=inputStream.Length;
					state.fileStream=inputStream;
					state.bytesReaded=0;
					state.clientSocket=handler;

					// Each pass resets allDone before starting a read and then waits on it, so
					// only one read is in flight and the shared buffer is sent before it is
					// refilled. For example, a 2500-byte file is sent as 1024, 1024 and 452 bytes,
					// and the next read returns 0, which ends the loop.
					do
					{
						allDone.Reset();
						inputStream.BeginRead(state.buffer,0,SIZE_BUFFER,new AsyncCallback(ReadFileCallback),state);
						allDone.WaitOne();
						if(state.error!=null)
							throw state.error;
					}
					while(state.bytesReaded!=0);
						
					Console.WriteLine("Command received " + filename);
					Console.WriteLine("File sent !");
					handler.Shutdown(SocketShutdown.Both);
					handler.Close();
				}
			}
			else
			{
				// The missing-file answer is the ASCII bytes of Constants.FILE_NOT_FOUND_ERROR,
				// which ExecuteDownload compares against.
				byte[] msg=Encoding.ASCII.GetBytes(Constants.FILE_NOT_FOUND_ERROR);
				handler.Send(msg);		
				handler.Shutdown(SocketShutdown.Both);
				handler.Close();
			}

			Console.WriteLine("Server Client socket handler closed");
		}

		private bool ExecuteDownload(Stream streamWhereToDownload,DateTime date)
		{
			byte[] bytes = new byte[SIZE_BUFFER];
			
			try 
			{
				// If no IPv4 address is found, the first resolved address is kept.
				IPHostEntry ipHostInfo = Dns.GetHostEntry(serverName);
				IPAddress ipAddress = ipHostInfo.AddressList[0];
				// the socket below, as the listener, is IPv4: take the first IPv4 address
				foreach(IPAddress address in ipHostInfo.AddressList)
				{
					if(address.AddressFamily == AddressFamily.InterNetwork)
					{
						ipAddress = address;
						break;
					}
				}
				IPEndPoint remoteEP = new IPEndPoint(ipAddress, serverPort);
				
				Socket sender=new Socket(AddressFamily.InterNetwork, 
													SocketType.Stream, 
													ProtocolType.Tcp );
				try 
				{
					sender.Connect(remoteEP);

					Trace.WriteLine("Socket connected to {0}",sender.RemoteEndPoint.ToString());
					
					byte[] command=Util.CreateReceiveFileCommmand(ObjFile.ToString(),date);

					int bytesSent=sender.Send(command);
					int bytesReceived = 0;
					
					// Receive returns 0 once the server has shut down its side, so the loop copies
					// everything the server sent.
					while( (bytesReceived = sender.Receive(bytes,0,SIZE_BUFFER, SocketFlags.None) ) != 0)
					{ 
						streamWhereToDownload.Write(bytes,0,bytesReceived);
					}

					sender.Shutdown(SocketShutdown.Both);
					sender.Close();
					Trace.WriteLine("File received ");
					
					
				} 
				catch (ArgumentNullException ane) 
				{
					Trace.WriteLine("ArgumentNullException : {0}",ane.ToString());
					throw;
				}
					
				catch (SocketException se) 
				{
					Trace.WriteLine("SocketException : {0}",se.ToString());
					throw;
				}
	
				catch (Exception e) 
				{
					Trace.WriteLine("Unexpected exception : {0}", e.ToString());
					throw;
				}
				
				// Only a download exactly as long as the error text can be that text, so data of
				// any other length counts as success without being read back.
				byte[] FILE_NOT_FOUND_ERROR = Encoding.ASCII.GetBytes(Constants.FILE_NOT_FOUND_ERROR);
				if( streamWhereToDownload.Length == FILE_NOT_FOUND_ERROR.Length )
				{
					// a file as long as the error text is told apart by its bytes, where the stream reads them back
					if(!streamWhereToDownload.CanRead)
						return false;
					// Rewinds the stream so the bytes compared are the first ones written.
					streamWhereToDownload.Position = 0;
					streamWhereToDownload.Read(bytes, 0, FILE_NOT_FOUND_ERROR.Length);
					if(Encoding.ASCII.GetString(bytes, 0, FILE_NOT_FOUND_ERROR.Length) == Constants.FILE_NOT_FOUND_ERROR)
						return false;  
				}
				return true;

			}
			catch (Exception e) 
			{
				// Every failure, including DNS lookup and connection errors, is traced and
				// rethrown unchanged.
				Trace.WriteLine(e.ToString());
				throw;
			}

		}

		#endregion
	}
}
