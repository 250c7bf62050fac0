// A stand-in for SQL Server written for this project: a small TDS 7.4 endpoint on 127.0.0.1 that
// hands the SQL it receives to SQLite, so that the project's System.Data.SqlClient code runs as it
// would against SQL Server. Every answer is computed by SQLite from what the client sent.
//
// Run:
//   dotnet run --project stubs/SqlServer -- --port 14330 --db /tmp/x.db --schema a.sql [b.sql ...]
// or the built dll: dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port ... (same arguments).
// It starts fresh on the SQLite file (an existing one is deleted), runs the schema files (T-SQL,
// batches separated by GO lines; it exits with code 1 if one fails), then prints the line
// "listening 127.0.0.1:<port>" and serves. It stops on SIGTERM or SIGINT, when its standard input
// is a pipe that closes, or when its parent process ends. With SQLSERVER_STANDIN_TRACE set in the
// environment, each statement given to SQLite is written to standard error.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;

	public static class Program
	{
		private static int parentId;

		public static int Main(string[] args)
		{
			int port = 14330;
			string path = null;
			List<string> schemaFiles = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
					port = int.Parse(args[++i]);
				else if (args[i] == "--db" && i + 1 < args.Length)
					path = args[++i];
				else if (args[i] == "--schema")
				{
					while (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
						schemaFiles.Add(args[++i]);
				}
			}
			if (path == null)
			{
				Console.Error.WriteLine("usage: SqlServer --port N --db file.db [--schema a.sql ...]");
				return 2;
			}
			path = Path.GetFullPath(path);
			foreach (string suffix in new string[] { string.Empty, "-wal", "-shm", "-journal" })
				File.Delete(path + suffix);
			using (Session setup = new Session(path, 50))
			{
				setup.Execute("PRAGMA journal_mode = WAL");
				foreach (string file in schemaFiles)
				{
					foreach (string batch in SplitBatches(File.ReadAllText(file)))
					{
						setup.RunBatch(batch);
						setup.Out.Take();
						if (setup.Errors.Count > 0)
						{
							Console.Error.WriteLine(file + ": " + setup.Errors[0]);
							Console.Error.WriteLine(batch);
							return 1;
						}
					}
				}
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			WatchForEnd();
			Console.WriteLine("listening 127.0.0.1:" + port.ToString());
			Console.Out.Flush();
			int spid = 51;
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				ClientConnection connection = new ClientConnection(client, path, spid++);
				Thread thread = new Thread(new ThreadStart(connection.Run));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// The batches of a script, separated by lines that hold only GO.
		/// </summary>
		private static List<string> SplitBatches(string script)
		{
			List<string> batches = new List<string>();
			StringBuilder batch = new StringBuilder();
			foreach (string line in script.Replace("\r\n", "\n").Split('\n'))
			{
				if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
				{
					batches.Add(batch.ToString());
					batch.Length = 0;
				}
				else
				{
					batch.Append(line).Append('\n');
				}
			}
			if (batch.ToString().Trim().Length > 0)
				batches.Add(batch.ToString());
			return batches;
		}

		/// <summary>
		/// Ends the process on SIGTERM or SIGINT, when a piped standard input closes, or when the
		/// parent process is gone.
		/// </summary>
		private static void WatchForEnd()
		{
			PosixSignalRegistration.Create(PosixSignal.SIGTERM, new Action<PosixSignalContext>(OnSignal));
			PosixSignalRegistration.Create(PosixSignal.SIGINT, new Action<PosixSignalContext>(OnSignal));
			parentId = ParentId();
			Thread parent = new Thread(new ThreadStart(WatchParent));
			parent.IsBackground = true;
			parent.Start();
			string input = string.Empty;
			try
			{
				FileSystemInfo link = new FileInfo("/proc/self/fd/0").ResolveLinkTarget(false);
				input = link == null ? string.Empty : link.Name;
			}
			catch (IOException)
			{
			}
			if (input.StartsWith("pipe:") || input.StartsWith("socket:"))
			{
				Thread reader = new Thread(new ThreadStart(WatchInput));
				reader.IsBackground = true;
				reader.Start();
			}
		}

		private static void OnSignal(PosixSignalContext context)
		{
			Environment.Exit(0);
		}

		private static void WatchInput()
		{
			while (Console.In.Read() >= 0)
			{
			}
			Environment.Exit(0);
		}

		private static void WatchParent()
		{
			while (true)
			{
				Thread.Sleep(1000);
				if (ParentId() != parentId)
					Environment.Exit(0);
			}
		}

		/// <summary>
		/// The parent process id, from /proc/self/stat.
		/// </summary>
		private static int ParentId()
		{
			string stat = File.ReadAllText("/proc/self/stat");
			string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
			return int.Parse(fields[1]);
		}
	}
}
