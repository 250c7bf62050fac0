using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

using Draverix.SystemFrameworks.Network;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J32: the file listener serves FileDirectory (appSettings) to TcpFileClient, on loopback.
	/// </summary>
	public class NetworkTests
	{
		private static int listenerPort;
		private static byte[] raport;

		/// <summary>
		/// Starts the listener once for the test run, on a free port: the configured ServerPort is
		/// replaced before StartListening binds it, so that parallel runs do not collide.
		/// </summary>
		private static int StartListener()
		{
			lock (typeof(NetworkTests))
			{
				if (listenerPort == 0)
				{
					string directory = Path.GetFullPath(ConfigurationManager.AppSettings["FileDirectory"]);
					Directory.CreateDirectory(Path.Combine(directory, MonthFolder()));
					raport = new byte[3000];
					new Random(7).NextBytes(raport);
					File.WriteAllBytes(Path.Combine(directory, "raport.txt"), raport);
					File.WriteAllText(Path.Combine(directory, "scurt.txt"), "treisprezece.");
					File.WriteAllText(Path.Combine(Path.Combine(directory, MonthFolder()), "luna.txt"), "luna");
					File.WriteAllText(Path.Combine(directory, "../secret.txt"), "secret");

					int port = FreePort();
					typeof(AsynchronousTcpFileListener).GetField("SERVER_PORT", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, port);
					Thread thread = new Thread(new ThreadStart(AsynchronousTcpFileListener.StartListening));
					thread.IsBackground = true;
					thread.Start();
					listenerPort = port;
				}
				return listenerPort;
			}
		}

		private static string MonthFolder()
		{
			return DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString();
		}

		private static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private static TcpFileClient Client(int port, string fileName)
		{
			TcpFileClient client = new TcpFileClient(ConfigurationManager.AppSettings["ServerName"], port);
			client.ObjFile = fileName;
			return client;
		}

		private static bool Download(TcpFileClient client, Stream stream)
		{
			// the listener may still be binding on the first call
			for (int i = 0; ; i++)
			{
				try
				{
					return client.DownloadFile(stream, DateTime.Now);
				}
				catch (SocketException)
				{
					if (i == 50)
					{
						throw;
					}
					Thread.Sleep(100);
				}
			}
		}

		[Fact]
		public void DownloadFileFetchesAServedFileOrReportsItMissing()
		{
			int port = StartListener();
			MemoryStream stream = new MemoryStream();
			Assert.True(Download(Client(port, "raport.txt"), stream));
			Assert.Equal(raport, stream.ToArray());

			string localPath = Path.GetTempFileName();
			Assert.True(Client(port, "raport.txt").DownloadFile(localPath, DateTime.Now));
			Assert.Equal(raport, File.ReadAllBytes(localPath));

			Assert.False(Client(port, "lipsa.txt").DownloadFile(localPath, DateTime.Now));
			Assert.False(File.Exists(localPath));

			// as long as the not-found answer, but a file
			Assert.True(Client(port, "scurt.txt").DownloadFile(localPath, DateTime.Now));
			Assert.Equal("treisprezece.", File.ReadAllText(localPath));
		}

		// Faults mended in Network/: a file of the month folder, a name outside FileDirectory
		// and the sender on the listener's wire format.

		[Fact]
		public void ListenerFindsTheMonthFolderAndRefusesANameOutsideFileDirectory()
		{
			int port = StartListener();
			MemoryStream stream = new MemoryStream();
			Assert.True(Download(Client(port, "luna.txt"), stream));
			Assert.Equal("luna", Encoding.ASCII.GetString(stream.ToArray()));

			Assert.False(Download(Client(port, "../secret.txt"), new MemoryStream()));
		}

		/// <summary>
		/// Fault: the listener left open the connection of a Send command, and that of a file that
		/// could not be opened, whose error was not caught.
		/// </summary>
		[Fact]
		public void ListenerClosesTheConnectionOfASendCommandOrOfAFileItCannotOpen()
		{
			int port = StartListener();
			Assert.Equal(0, Answer(port, "raport.txt?0;2026_1.Send."));
			string path = Path.Combine(Path.GetFullPath(ConfigurationManager.AppSettings["FileDirectory"]), "raport.txt");
			using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				Assert.Equal(0, Answer(port, "raport.txt?0;2026_1.Receive."));
			}
		}

		/// <summary>
		/// Sends a command to the listener; returns the length of the first answer, 0 once the
		/// listener closes the connection.
		/// </summary>
		private static int Answer(int port, string command)
		{
			TcpClient client = null;
			// the listener may still be binding on the first call
			for (int i = 0; client == null; i++)
			{
				try
				{
					client = new TcpClient("127.0.0.1", port);
				}
				catch (SocketException)
				{
					if (i == 50)
					{
						throw;
					}
					Thread.Sleep(100);
				}
			}
			using (client)
			{
				client.Client.ReceiveTimeout = 5000;
				client.Client.Send(Encoding.ASCII.GetBytes(command));
				return client.Client.Receive(new byte[1024]);
			}
		}

		/// <summary>
		/// Fault: the event was reset once before the read loop, so the reads overlapped on one buffer
		/// and a large file arrived corrupted.
		/// </summary>
		[Fact]
		public void ExecuteUploadSendsALargeFileWhole()
		{
			string path = Path.GetTempFileName();
			byte[] content = new byte[4 * 1024 * 1024];
			new Random(7).NextBytes(content);
			File.WriteAllBytes(path, content);
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				TcpClient receiver = new TcpClient();
				receiver.Connect(IPAddress.Loopback, ((IPEndPoint) listener.LocalEndpoint).Port);
				Socket handler = listener.AcceptSocket();
				MemoryStream received = new MemoryStream();
				Thread thread = new Thread(new ThreadStart(delegate { receiver.GetStream().CopyTo(received); }));
				thread.Start();
				Client(0, null).ExecuteUpload(handler, path);
				thread.Join();
				Assert.Equal(content, received.ToArray());
			}
			finally
			{
				listener.Stop();
				File.Delete(path);
			}
		}

		[Fact]
		public void AsynchronousFileSenderAnswersTheClientsCommand()
		{
			StartListener();
			Assert.Equal("luna", SendWithSender("luna.txt"));
		}

		/// <summary>
		/// Fault: a name was first looked up as given, outside FileDirectory, so that a file of the
		/// working directory hid the served one: the listener refused it and the sender sent it.
		/// </summary>
		[Fact]
		public void AFileOfTheWorkingDirectoryDoesNotHideTheServedOne()
		{
			int port = StartListener();
			File.WriteAllText(Path.Combine(Path.GetFullPath(ConfigurationManager.AppSettings["FileDirectory"]), "umbra.txt"), "servit");
			File.WriteAllText("umbra.txt", "local");
			try
			{
				MemoryStream stream = new MemoryStream();
				Assert.True(Download(Client(port, "umbra.txt"), stream));
				Assert.Equal("servit", Encoding.ASCII.GetString(stream.ToArray()));
				Assert.Equal("servit", SendWithSender("umbra.txt"));
			}
			finally
			{
				File.Delete("umbra.txt");
			}
		}

		/// <summary>
		/// Fault: a chunk that could not be sent, the client gone, left the sender waiting for ever.
		/// </summary>
		[Fact]
		public void AsynchronousFileSenderStopsWhenTheClientLeaves()
		{
			StartListener();
			string path = Path.Combine(Path.GetFullPath(ConfigurationManager.AppSettings["FileDirectory"]), "mare.bin");
			File.WriteAllBytes(path, new byte[32 * 1024 * 1024]);
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				client.Connect((IPEndPoint) listener.LocalEndpoint);
				Socket handler = listener.AcceptSocket();
				Exception error = null;
				Thread thread = new Thread(new ThreadStart(delegate
				{
					try
					{
						new AsynchronousFileSender().SendFileToClient(handler, "mare.bin?0;2026_1.Receive.");
					}
					catch (Exception e)
					{
						error = e;
					}
				}));
				thread.Start();
				client.Receive(new byte[1024]);
				client.LingerState = new LingerOption(true, 0);
				client.Close();
				Assert.True(thread.Join(10000));
				Assert.NotNull(error);
			}
			finally
			{
				listener.Stop();
				File.Delete(path);
			}
		}

		/// <summary>
		/// Serves the command of a TcpFileClient through AsynchronousFileSender; returns what it received.
		/// </summary>
		private static string SendWithSender(string fileName)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				IAsyncResult accepted = listener.BeginAcceptSocket(null, null);
				TcpFileClient client = Client(((IPEndPoint) listener.LocalEndpoint).Port, fileName);
				Exception error = null;
				Thread thread = new Thread(new ThreadStart(delegate
				{
					try
					{
						Socket socket = listener.EndAcceptSocket(accepted);
						byte[] buffer = new byte[1024];
						int read = socket.Receive(buffer);
						new AsynchronousFileSender().SendFileToClient(socket, Encoding.ASCII.GetString(buffer, 0, read));
					}
					catch (Exception e)
					{
						error = e;
					}
				}));
				thread.Start();
				MemoryStream stream = new MemoryStream();
				Assert.True(client.DownloadFile(stream, DateTime.Now));
				thread.Join();
				Assert.Null(error);
				return Encoding.ASCII.GetString(stream.ToArray());
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
