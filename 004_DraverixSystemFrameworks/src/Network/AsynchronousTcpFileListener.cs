using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Draverix.SystemFrameworks.Network
{
    /// <summary>
    /// State of a socket receiving a file command
    /// </summary>
    public class ReceiveSocketStateObject
    {
        /// <summary>
        /// The size of the command buffer we will use
        /// </summary>
        public const int BufferSize = 1024;

        public Socket fileCommandSocket = null;

        public byte[] buffer = new byte[ReceiveSocketStateObject.BufferSize];

        public StringBuilder commandString = new StringBuilder();
    }

    /// <summary>
    /// State of a file being read and sent to a client
    /// </summary>
    public class ReadFileStateObject
    {
        /// <summary>
        /// The size of the file buffer we will use
        /// </summary>
        public const int BufferSize = 1024;

        public long fileLength;

        public System.IO.Stream fileStream = null;

        public long bytesReaded = 0;

        public byte[] buffer = new byte[ReadFileStateObject.BufferSize];

        public Socket clientSocket = null;

        /// <summary>
        /// The error of the last read or send, raised again on the thread that waits for it
        /// </summary>
        public Exception error = null;
    }

    /// <summary>
    /// Listens for file commands over TCP and serves the requested files.
    /// </summary>
    public class AsynchronousTcpFileListener
    {
        private static string SERVER_PORT_KEY = "ServerPort";
        private static string SERVER_FILE_DIRECTORY_KEY = "FileDirectory";
        private static int SERVER_PORT = 11000;
        private static int BUFFER_SIZE = 1024;
        internal static string FILE_DIRECTORY;
        private static string ipAddress;

        public static System.Threading.ManualResetEvent allDone = new ManualResetEvent(false);

        public static string IpAddress
        {
            get
            {
                return ipAddress;
            }
        }

        public static int Port
        {
            get
            {
                return SERVER_PORT;
            }
        }

        /// <summary>
        /// Runs once, on first use of the type. A missing FileDirectory throws here, and every
        /// later access to the type then fails with TypeInitializationException.
        /// </summary>
        static AsynchronousTcpFileListener()
        {
            string portString = ConfigurationSettings.AppSettings[SERVER_PORT_KEY];
            if (portString != null && portString != string.Empty)
            {
                // A non-numeric ServerPort throws FormatException. An absent or empty value keeps
                // the default 11000.
                SERVER_PORT = Int32.Parse(portString);
            }

            string fileDirectory = ConfigurationSettings.AppSettings[SERVER_FILE_DIRECTORY_KEY];
            if (fileDirectory == null || fileDirectory == string.Empty)
            {
                throw new ArgumentException("Configuration parameter not found " + SERVER_FILE_DIRECTORY_KEY);
            }
            FILE_DIRECTORY = fileDirectory;
        }

        public static void StartListening() 
        {
            // Data buffer for incoming data.
            byte[] bytes = new Byte[BUFFER_SIZE];

            // Establish the local endpoint for the socket.
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, SERVER_PORT);
            // Used only for the IpAddress property. The listener itself binds to all interfaces.
            IPHostEntry localHost = Dns.Resolve("localhost");
            // If no address was resolved, this falls back to the host entry's ToString.
            ipAddress = localHost.AddressList.Length > 0 ? localHost.AddressList[0].ToString() : localHost.ToString();
			
            // Create a TCP/IP socket.
            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
            
            // Bind the socket to the local endpoint and listen for incoming connections.
            try 
            {
                listener.Bind(localEP);
                // Up to 100 pending connections may wait in the backlog.
                listener.Listen(100);

                // The loop never exits normally. Only an exception ends it, and that exception is
                // traced and rethrown.
                while (true) 
                {
                    // Set the event to nonsignaled state.
                    allDone.Reset();
					
                    // Start an asynchronous socket to listen for connections.
                    Trace.WriteLine("Waiting for a connection...");
                    listener.BeginAccept(  new AsyncCallback(AcceptCallback),  listener );

                    // Wait until a connection is made before continuing.
                    Trace.WriteLine("After BeginAccept...WaitOne");
                    // Blocks until AcceptCallback signals, which keeps exactly one BeginAccept
                    // outstanding. The Reset must stay before BeginAccept, so that a fast
                    // callback's Set is not cleared.
                    allDone.WaitOne();
                    Trace.WriteLine("After WaitOne");
                }
            }
            catch (Exception eFile) 
            {
                Trace.WriteLine(eFile.ToString());
                throw;
            }
        }
        
        /// <summary>
        /// Paths are compared in full form and case-insensitively, with a trailing separator on the
        /// base. That separator stops "C:\files" from also admitting "C:\files2\x".
        /// </summary>
        internal static bool IsInsideFileDirectory(string fileFullName)
        {
            string baseDirectory = System.IO.Path.GetFullPath(FILE_DIRECTORY);
            if (!baseDirectory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(fileFullName);
            return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
        }

        public static void AcceptCallback(IAsyncResult ar) 
        {
            // Get the socket that handles the client request.
            Socket listener = (Socket) ar.AsyncState;
            // The accept completes before allDone is set. The main loop then starts the next
            // accept while this client is being read.
            Socket filehandler = listener.EndAccept(ar);
            
            // Signal the main thread to continue.
            allDone.Set();
            
            // Create the state object.
            ReceiveSocketStateObject fileDataReceived = new ReceiveSocketStateObject();
            fileDataReceived.fileCommandSocket = filehandler;

            // Each connection gets its own state object, which ReadCallback recovers through
            // AsyncState.
            filehandler.BeginReceive (fileDataReceived.buffer,0, ReceiveSocketStateObject.BufferSize, System.Net.Sockets.SocketFlags.None, new System.AsyncCallback(ReadCallback), fileDataReceived);
        }
        
        public static void ReadCallback(IAsyncResult ar) 
        {
            String content = String.Empty;
           
            // Retrieve the state object and the handler socket from the asynchronous state object.
            ReceiveSocketStateObject fileDataReceived = (ReceiveSocketStateObject) ar.AsyncState;
            Socket filehandler = fileDataReceived.fileCommandSocket;

            try
            {
                // Read data from the client file command.
                int bytesRead = filehandler.EndReceive(ar);
                // Zero bytes means the peer closed the connection; it is closed here too.
                if ( bytesRead > 0 ) 
                {
                    // Decoded as ASCII, so bytes above 127 become '?'. Fragments accumulate across
                    // receives.
                    fileDataReceived.commandString.Append(Encoding.ASCII.GetString(fileDataReceived.buffer,0, bytesRead));
                    // A '.' anywhere in the accumulated text ends the command. Until one arrives,
                    // another receive is started on the same buffer.
                    content = fileDataReceived.commandString.ToString();
                    // Check for end-of-command tag. If it is not there, read 
                    // more data.

					if (content.IndexOf(".") > -1)
					{
						Util.FileCommandType commandType = Util.GetFileCommandTypeFromCommandString(content);
						string p_FileName = Util.GetFileNameFromCommandString(content);
						switch (commandType)
						{
							// Send and OperationCompleted commands are accepted and only close the connection.
							case Util.FileCommandType.Send:
								filehandler.Close();
								break;

							case Util.FileCommandType.Receive:
								string p_FileFullName;
								// The file is served only if FindFile locates it and its full path
								// lies under FILE_DIRECTORY.
								if (Util.FindFile(p_FileName, content, out p_FileFullName) && IsInsideFileDirectory(p_FileFullName))
								{
									FileOperator fileReader;
									// FileOperator takes the open stream and the client socket. The
									// upload starts on this callback thread.
									fileReader = new FileOperator(System.IO.File.OpenRead(p_FileFullName), filehandler, string.Empty, DateTime.Now);
									fileReader.ExecuteUpload();
								}
								else
								{
									// not found or outside FILE_DIRECTORY: the client reads the error text
									filehandler.Send(Encoding.ASCII.GetBytes(Constants.FILE_NOT_FOUND_ERROR));
									filehandler.Shutdown(SocketShutdown.Both);
									filehandler.Close();
								}
								
								break;

							case Util.FileCommandType.OperationCompleted:
								filehandler.Close();
								break;
						}
                    } 
					else 
					{
                        // Not all data received. Get more.
                        filehandler.BeginReceive(fileDataReceived.buffer,0, ReceiveSocketStateObject.BufferSize, System.Net.Sockets.SocketFlags.None, new System.AsyncCallback(ReadCallback), fileDataReceived);
                    }
                }
                else
                {
                    filehandler.Close();
                }
            }
            catch (Exception eFile)
            {
                // a reset connection or a file that cannot be opened or sent ends this client only
                Trace.WriteLine(eFile.ToString());
                filehandler.Close();
            }
        }
    }
}
