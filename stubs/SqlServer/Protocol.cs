// A stand-in for SQL Server written for this project: one client connection, speaking TDS 7.4 as
// System.Data.SqlClient expects: PRELOGIN (without encryption), LOGIN7, SQL batches, RPC calls,
// transaction manager requests and attention.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net.Sockets;
	using System.Text;

	/// <summary>
	/// Serves one client until it disconnects.
	/// </summary>
	public sealed class ClientConnection
	{
		private const byte PreLoginMessage = 0x12;
		private const byte LoginMessage = 0x10;
		private const byte BatchMessage = 0x01;
		private const byte RpcMessage = 0x03;
		private const byte TransactionMessage = 0x0E;
		private const byte AttentionMessage = 0x06;
		private const byte ReplyMessage = 0x04;

		private TcpClient client;
		private string path;
		private int spid;

		public ClientConnection(TcpClient client, string path, int spid)
		{
			this.client = client;
			this.path = path;
			this.spid = spid;
		}

		public void Run()
		{
			try
			{
				using (NetworkStream stream = this.client.GetStream())
				using (Session session = new Session(this.path, this.spid))
				{
					TdsChannel channel = new TdsChannel(stream, this.spid);
					while (true)
					{
						byte type;
						byte[] message = channel.ReadMessage(out type);
						if (message == null)
							break;
						if ((channel.Status & 0x08) != 0)
							session.Reset();
						switch (type)
						{
							case PreLoginMessage:
								channel.WriteMessage(ReplyMessage, PreLogin());
								continue;
							case LoginMessage:
								Login(message, session);
								channel.WriteMessage(ReplyMessage, session.Out.Take());
								channel.PacketSize = Math.Max(512, Math.Min(32767, (int)BitConverter.ToUInt32(message, 8)));
								continue;
							case BatchMessage:
								int headers = BitConverter.ToInt32(message, 0);
								session.RunBatch(Encoding.Unicode.GetString(message, headers, message.Length - headers));
								break;
							case RpcMessage:
								Rpc(message, session);
								break;
							case TransactionMessage:
								Transaction(message, session);
								break;
							case AttentionMessage:
								session.Out.Done(TokenWriter.DoneToken, TokenWriter.DoneAttention, 0, 0);
								break;
							default:
								return;
						}
						channel.WriteMessage(ReplyMessage, session.Out.Take());
					}
				}
			}
			catch (IOException)
			{
			}
			catch (SocketException)
			{
			}
			catch (Exception failure)
			{
				Console.Error.WriteLine(failure.ToString());
			}
			finally
			{
				this.client.Close();
			}
		}

		/// <summary>
		/// The PRELOGIN answer: version 11.0, encryption not supported (so the login comes in
		/// clear), no instance, no MARS.
		/// </summary>
		private static byte[] PreLogin()
		{
			byte[][] options = new byte[][] { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
			byte[] tokens = new byte[] { 0x00, 0x01, 0x02, 0x04 };
			MemoryStream reply = new MemoryStream();
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				reply.WriteByte(tokens[i]);
				reply.WriteByte((byte)(offset >> 8));
				reply.WriteByte((byte)offset);
				reply.WriteByte(0);
				reply.WriteByte((byte)options[i].Length);
				offset += options[i].Length;
			}
			reply.WriteByte(0xFF);
			foreach (byte[] option in options)
				reply.Write(option, 0, option.Length);
			return reply.ToArray();
		}

		/// <summary>
		/// Accepts any login; the database named in it becomes the current one.
		/// </summary>
		private static void Login(byte[] message, Session session)
		{
			int databaseOffset = BitConverter.ToUInt16(message, 68);
			int databaseLength = BitConverter.ToUInt16(message, 70);
			if (databaseLength > 0)
				session.Database = Encoding.Unicode.GetString(message, databaseOffset, databaseLength * 2);
			uint packetSize = BitConverter.ToUInt32(message, 8);
			TokenWriter reply = session.Out;
			reply.EnvChange(1, session.Database, "master");
			reply.EnvChange(7, SqlType.Collation, new byte[0]);
			reply.EnvChange(2, "us_english", string.Empty);
			reply.LoginAck();
			reply.EnvChange(4, packetSize.ToString(), "4096");
			reply.Done(TokenWriter.DoneToken, 0, 0, 0);
		}

		/// <summary>
		/// An RPC request: the procedure (by name, or id 10 for sp_executesql), then each parameter
		/// as name, status (1 = output), TYPE_INFO and value.
		/// </summary>
		private static void Rpc(byte[] message, Session session)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(message));
			reader.BaseStream.Position = reader.ReadInt32();
			int nameLength = reader.ReadUInt16();
			string name;
			if (nameLength == 0xFFFF)
			{
				int id = reader.ReadUInt16();
				name = id == 10 ? "sp_executesql" : "sp_" + id.ToString();
			}
			else
			{
				name = Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
				name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
			}
			reader.ReadUInt16();
			List<Argument> arguments = new List<Argument>();
			List<SqlType> types = new List<SqlType>();
			while (reader.BaseStream.Position < message.Length)
			{
				int length = reader.ReadByte();
				if (length == 0x80 || length == 0xFF)
					break;
				Argument argument = new Argument();
				argument.Target = Encoding.Unicode.GetString(reader.ReadBytes(length * 2));
				argument.Name = argument.Target.ToLowerInvariant();
				argument.Output = (reader.ReadByte() & 0x01) != 0;
				SqlType type = SqlType.ReadTypeInfo(reader);
				argument.Value = SqlType.ReadValue(reader, type);
				arguments.Add(argument);
				types.Add(type);
			}
			session.RunRpc(name, arguments, types);
		}

		/// <summary>
		/// Begin (5), commit (7) and rollback (8) of a transaction; save points (9) are accepted.
		/// </summary>
		private static void Transaction(byte[] message, Session session)
		{
			int request = BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0));
			try
			{
				if (request == 5)
					session.Begin();
				else if (request == 7)
					session.Commit();
				else if (request == 8)
					session.Rollback();
			}
			catch (SqlError error)
			{
				session.Report(error, new Scope());
			}
			session.Out.Done(TokenWriter.DoneToken, 0, 0, 0);
		}
	}
}
