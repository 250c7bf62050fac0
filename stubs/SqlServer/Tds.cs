// A stand-in for SQL Server written for this project: the TDS packets, tokens and data types that
// System.Data.SqlClient exchanges with it.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Numerics;
	using System.Text;

	/// <summary>
	/// A SQL Server data type as TDS sends it: the type byte, its length and, for decimals,
	/// precision and scale. Length 0xFFFF on a character or binary type means a (max) value sent in
	/// chunks (PLP).
	/// </summary>
	public sealed class SqlType
	{
		/// <summary>
		/// SQL_Latin1_General_CP1_CI_AS.
		/// </summary>
		public static readonly byte[] Collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		public byte Tds;
		public int Length;
		public byte Precision;
		public byte Scale;
		/// <summary>
		/// The lower-case T-SQL name, such as "int" or "nvarchar".
		/// </summary>
		public string Name;
		/// <summary>
		/// The declared length of a character or binary type: -1 for max, -2 when none was given.
		/// </summary>
		public int DeclaredLength = -2;

		public bool IsPlp
		{
			get
			{
				return this.Length == 0xFFFF && (this.IsText || this.IsBinary);
			}
		}

		public bool IsText
		{
			get
			{
				return this.Tds == 0xE7 || this.Tds == 0xA7 || this.Tds == 0xEF || this.Tds == 0xAF || this.Tds == 0x63 || this.Tds == 0x23 || this.Tds == 0xF1;
			}
		}

		public bool IsUnicode
		{
			get
			{
				return this.Tds == 0xE7 || this.Tds == 0xEF || this.Tds == 0x63 || this.Tds == 0xF1;
			}
		}

		public bool IsBinary
		{
			get
			{
				return this.Tds == 0xA5 || this.Tds == 0xAD || this.Tds == 0x22;
			}
		}

		/// <summary>
		/// The type of a declared T-SQL type such as "decimal(18,2)" or "nvarchar(max)"; null when
		/// the name is not a SQL Server type.
		/// </summary>
		public static SqlType Parse(string declared)
		{
			if (declared == null)
				return null;
			string text = declared.Trim().ToLowerInvariant().Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty);
			int first = -2;
			int second = -2;
			int open = text.IndexOf('(');
			string name = open < 0 ? text : text.Substring(0, open).Trim();
			if (open >= 0)
			{
				string[] parts = text.Substring(open + 1).TrimEnd(')', ' ').Split(',');
				first = ParseLength(parts[0]);
				if (parts.Length > 1)
					second = ParseLength(parts[1]);
			}
			SqlType type = new SqlType();
			type.Name = name;
			type.DeclaredLength = first;
			switch (name)
			{
				case "tinyint":
					type.Tds = 0x26;
					type.Length = 1;
					break;
				case "smallint":
					type.Tds = 0x26;
					type.Length = 2;
					break;
				case "int":
				case "integer":
					type.Name = "int";
					type.Tds = 0x26;
					type.Length = 4;
					break;
				case "bigint":
					type.Tds = 0x26;
					type.Length = 8;
					break;
				case "bit":
					type.Tds = 0x68;
					type.Length = 1;
					break;
				// float(n) keeps 8 bytes for any n in this stub, unlike SQL Server, which stores
				// float(1) to float(24) as a 4-byte real.
				case "float":
					type.Tds = 0x6D;
					type.Length = 8;
					break;
				case "real":
					type.Tds = 0x6D;
					type.Length = 4;
					break;
				// date, smalldatetime and datetime2 all go out as an 8-byte datetime in this stub,
				// unlike SQL Server, which sends date and datetime2 in their own date types and
				// smalldatetime in 4 bytes.
				case "datetime":
				case "smalldatetime":
				case "date":
				case "datetime2":
					type.Tds = 0x6F;
					type.Length = 8;
					break;
				case "decimal":
				case "numeric":
					type.Tds = 0x6A;
					type.Length = 17;
					type.Precision = (byte)(first > 0 ? first : 18);
					type.Scale = (byte)(second > 0 ? second : 0);
					break;
				// smallmoney is sent in 8 bytes like money in this stub, unlike SQL Server, which
				// sends smallmoney in 4 bytes.
				case "money":
				case "smallmoney":
					type.Tds = 0x6E;
					type.Length = 8;
					break;
				case "uniqueidentifier":
					type.Tds = 0x24;
					type.Length = 16;
					break;
				// nchar, char and binary go out here as the variable-length types, with no
				// padding, and sysname with no length gets 8000 bytes, unlike SQL Server, which
				// uses the fixed-length types and treats sysname as nvarchar(128).
				case "nvarchar":
				case "nchar":
				case "sysname":
					type.Tds = 0xE7;
					type.Length = first == -1 || first > 4000 ? 0xFFFF : (first > 0 ? first * 2 : 8000);
					break;
				// ntext, xml, text and image go out as (max) types in this stub, unlike SQL
				// Server, which sends xml in its own xml type and ntext, text and image in the
				// older text types.
				case "ntext":
				case "xml":
					type.Tds = 0xE7;
					type.Length = 0xFFFF;
					break;
				case "varchar":
				case "char":
					type.Tds = 0xA7;
					type.Length = first == -1 || first > 8000 ? 0xFFFF : (first > 0 ? first : 8000);
					break;
				case "text":
					type.Tds = 0xA7;
					type.Length = 0xFFFF;
					break;
				case "varbinary":
				case "binary":
					type.Tds = 0xA5;
					type.Length = first == -1 || first > 8000 ? 0xFFFF : (first > 0 ? first : 8000);
					break;
				case "image":
					type.Tds = 0xA5;
					type.Length = 0xFFFF;
					break;
				default:
					return null;
			}
			return type;
		}

		private static int ParseLength(string text)
		{
			text = text.Trim();
			if (text == "max")
				return -1;
			int value;
			return int.TryParse(text, out value) ? value : -2;
		}

		/// <summary>
		/// The type of a computed column, taken from the SQLite values it holds.
		/// </summary>
		public static SqlType FromValues(List<object[]> rows, int column)
		{
			bool text = false;
			bool binary = false;
			bool real = false;
			bool big = false;
			foreach (object[] row in rows)
			{
				object value = row[column];
				if (value is string)
					text = true;
				else if (value is byte[])
					binary = true;
				else if (value is double)
					real = true;
				else if (value is long && ((long)value > int.MaxValue || (long)value < int.MinValue))
					big = true;
			}
			if (text)
				return Parse("nvarchar(4000)");
			if (binary)
				return Parse("varbinary(8000)");
			if (real)
				return Parse("float");
			return Parse(big ? "bigint" : "int");
		}

		/// <summary>
		/// A copy that is sent in chunks when a value is longer than the declared length.
		/// </summary>
		public SqlType FitTo(List<object[]> rows, int column)
		{
			if (!(this.IsText || this.IsBinary) || this.IsPlp)
				return this;
			int longest = 0;
			foreach (object[] row in rows)
			{
				int size = this.ByteLength(row[column]);
				if (size > longest)
					longest = size;
			}
			if (longest <= this.Length)
				return this;
			SqlType copy = (SqlType)this.MemberwiseClone();
			copy.Length = 0xFFFF;
			return copy;
		}

		private int ByteLength(object value)
		{
			if (Values.IsNull(value))
				return 0;
			if (this.IsBinary)
				return Values.ToBytes(value).Length;
			return this.IsUnicode ? Values.ToText(value).Length * 2 : Values.ToText(value).Length;
		}

		/// <summary>
		/// Writes TYPE_INFO.
		/// </summary>
		public void WriteTypeInfo(BinaryWriter writer)
		{
			writer.Write(this.Tds);
			switch (this.Tds)
			{
				case 0x6A:
				case 0x6C:
					// Decimals are always declared and sent as 17 bytes in this stub, unlike SQL
					// Server, which sizes them by precision as 5, 9, 13 or 17 bytes.
					writer.Write((byte)17);
					writer.Write(this.Precision);
					writer.Write(this.Scale);
					break;
				case 0xE7:
				case 0xA7:
				case 0xEF:
				case 0xAF:
					writer.Write((ushort)this.Length);
					// Every character column carries the one fixed collation in this stub, unlike
					// SQL Server, which sends each column's own collation.
					writer.Write(Collation);
					break;
				case 0xA5:
				case 0xAD:
					writer.Write((ushort)this.Length);
					break;
				default:
					writer.Write((byte)this.Length);
					break;
			}
		}

		/// <summary>
		/// Writes one value of this type; the value is as SQLite holds it.
		/// </summary>
		public void WriteValue(BinaryWriter writer, object value)
		{
			if (Values.IsNull(value))
			{
				if (this.IsPlp)
					writer.Write(ulong.MaxValue);
				else if (this.IsText || this.IsBinary)
					writer.Write((ushort)0xFFFF);
				else
					writer.Write((byte)0);
				return;
			}
			switch (this.Tds)
			{
				case 0x26:
					long number = Values.ToInt64(value);
					writer.Write((byte)this.Length);
					if (this.Length == 1)
						writer.Write((byte)number);
					else if (this.Length == 2)
						writer.Write((short)number);
					else if (this.Length == 4)
						writer.Write((int)number);
					else
						writer.Write(number);
					break;
				case 0x68:
					writer.Write((byte)1);
					writer.Write((byte)(Values.ToInt64(value) != 0 ? 1 : 0));
					break;
				case 0x6D:
					writer.Write((byte)this.Length);
					if (this.Length == 4)
						writer.Write((float)Values.ToDouble(value));
					else
						writer.Write(Values.ToDouble(value));
					break;
				case 0x6F:
					long ticks = (long)Math.Round(Values.ToDays(value) * 25920000.0);
					long days = ticks >= 0 ? ticks / 25920000 : -((-ticks + 25920000 - 1) / 25920000);
					writer.Write((byte)8);
					writer.Write((int)days);
					writer.Write((uint)(ticks - days * 25920000));
					break;
				case 0x6E:
					long money = (long)Math.Round(Values.ToDecimal(value) * 10000m);
					writer.Write((byte)8);
					writer.Write((int)(money >> 32));
					writer.Write((uint)(money & 0xFFFFFFFF));
					break;
				case 0x6A:
				case 0x6C:
					decimal amount = Math.Round(Values.ToDecimal(value), this.Scale, MidpointRounding.AwayFromZero);
					BigInteger scaled = new BigInteger(decimal.Truncate(Math.Abs(amount) * Pow10(this.Scale)));
					byte[] magnitude = new byte[16];
					byte[] raw = scaled.ToByteArray();
					Array.Copy(raw, magnitude, Math.Min(raw.Length, 16));
					writer.Write((byte)17);
					writer.Write((byte)(amount < 0 ? 0 : 1));
					writer.Write(magnitude);
					break;
				case 0x24:
					writer.Write((byte)16);
					writer.Write(new Guid(Values.ToText(value)).ToByteArray());
					break;
				default:
					byte[] data;
					if (this.IsBinary)
						data = Values.ToBytes(value);
					else if (this.IsUnicode)
						data = Encoding.Unicode.GetBytes(Values.ToText(value));
					else
						data = Encoding.Latin1.GetBytes(Values.ToText(value));
					if (this.IsPlp)
					{
						writer.Write((ulong)data.Length);
						if (data.Length > 0)
						{
							writer.Write((uint)data.Length);
							writer.Write(data);
						}
						writer.Write((uint)0);
					}
					else
					{
						writer.Write((ushort)data.Length);
						writer.Write(data);
					}
					break;
			}
		}

		private static decimal Pow10(int power)
		{
			decimal result = 1m;
			for (int i = 0; i < power; i++)
				result *= 10m;
			return result;
		}

		/// <summary>
		/// Reads the TYPE_INFO of an RPC parameter.
		/// </summary>
		public static SqlType ReadTypeInfo(BinaryReader reader)
		{
			SqlType type = new SqlType();
			type.Tds = reader.ReadByte();
			switch (type.Tds)
			{
				case 0x30:
				case 0x32:
					type.Length = 1;
					break;
				case 0x34:
					type.Length = 2;
					break;
				case 0x38:
				case 0x3A:
				case 0x3B:
				case 0x7A:
					type.Length = 4;
					break;
				case 0x3C:
				case 0x3D:
				case 0x3E:
				case 0x7F:
					type.Length = 8;
					break;
				case 0x6A:
				case 0x6C:
					type.Length = reader.ReadByte();
					type.Precision = reader.ReadByte();
					type.Scale = reader.ReadByte();
					break;
				case 0xE7:
				case 0xA7:
				case 0xEF:
				case 0xAF:
					type.Length = reader.ReadUInt16();
					reader.ReadBytes(5);
					break;
				case 0xA5:
				case 0xAD:
					type.Length = reader.ReadUInt16();
					break;
				case 0x63:
				case 0x23:
					type.Length = reader.ReadInt32();
					reader.ReadBytes(5);
					break;
				case 0x22:
					type.Length = reader.ReadInt32();
					break;
				case 0x28:
					break;
				case 0xF1:
					// xml, sent in chunks; a schema collection, if named, is skipped.
					type.Length = 0xFFFF;
					if (reader.ReadByte() != 0)
					{
						reader.ReadBytes(reader.ReadByte() * 2);
						reader.ReadBytes(reader.ReadByte() * 2);
						reader.ReadBytes(reader.ReadUInt16() * 2);
					}
					break;
				case 0x2A:
					type.Scale = reader.ReadByte();
					break;
				default:
					type.Length = reader.ReadByte();
					break;
			}
			type.Name = NameOf(type);
			return type;
		}

		private static string NameOf(SqlType type)
		{
			switch (type.Tds)
			{
				case 0x26:
				case 0x30:
				case 0x34:
				case 0x38:
				case 0x7F:
					return type.Length == 1 ? "tinyint" : (type.Length == 2 ? "smallint" : (type.Length == 8 ? "bigint" : "int"));
				case 0x68:
				case 0x32:
					return "bit";
				case 0x6D:
				case 0x3B:
				case 0x3E:
					return "float";
				case 0x6E:
				case 0x3C:
				case 0x7A:
					return "money";
				case 0x6A:
				case 0x6C:
					return "decimal";
				case 0x24:
					return "uniqueidentifier";
				default:
					if (type.IsUnicode)
						return "nvarchar";
					if (type.IsText)
						return "varchar";
					if (type.IsBinary)
						return "varbinary";
					return "datetime";
			}
		}

		/// <summary>
		/// Reads an RPC parameter value and returns it as SQLite holds it: long, double, string,
		/// byte[] or null. Date and time values become days since 1900-01-01.
		/// </summary>
		public static object ReadValue(BinaryReader reader, SqlType type)
		{
			int length;
			switch (type.Tds)
			{
				case 0x30:
				case 0x32:
				case 0x34:
				case 0x38:
				case 0x7F:
				case 0x3A:
				case 0x3B:
				case 0x3C:
				case 0x3D:
				case 0x3E:
				case 0x7A:
					return ReadFixed(reader, type, type.Length);
				case 0xE7:
				case 0xA7:
				case 0xEF:
				case 0xAF:
				case 0xA5:
				case 0xAD:
				case 0xF1:
					byte[] data;
					if (type.Length == 0xFFFF)
					{
						data = ReadPlp(reader);
					}
					else
					{
						length = reader.ReadUInt16();
						data = length == 0xFFFF ? null : reader.ReadBytes(length);
					}
					return Decode(type, data);
				case 0x63:
				case 0x23:
				case 0x22:
					// Text, ntext and image values carry a 4-byte length; 0xFFFFFFFF is null.
					length = reader.ReadInt32();
					return Decode(type, length < 0 ? null : reader.ReadBytes(length));
				default:
					length = reader.ReadByte();
					if (length == 0)
						return null;
					return ReadFixed(reader, type, length);
			}
		}

		private static object Decode(SqlType type, byte[] data)
		{
			if (data == null)
				return null;
			if (type.IsBinary)
				return data;
			if (type.Tds == 0xF1)
				return Encoding.Unicode.GetString(data).TrimStart('\uFEFF');
			return type.IsUnicode ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
		}

		private static byte[] ReadPlp(BinaryReader reader)
		{
			ulong total = reader.ReadUInt64();
			if (total == ulong.MaxValue)
				return null;
			MemoryStream data = new MemoryStream();
			while (true)
			{
				uint chunk = reader.ReadUInt32();
				if (chunk == 0)
					break;
				data.Write(reader.ReadBytes((int)chunk), 0, (int)chunk);
			}
			return data.ToArray();
		}

		private static object ReadFixed(BinaryReader reader, SqlType type, int length)
		{
			switch (type.Name)
			{
				case "tinyint":
				case "smallint":
				case "int":
				case "bigint":
				case "bit":
					if (length == 1)
						return (long)reader.ReadByte();
					if (length == 2)
						return (long)reader.ReadInt16();
					if (length == 4)
						return (long)reader.ReadInt32();
					return reader.ReadInt64();
				case "float":
					return length == 4 ? (double)reader.ReadSingle() : reader.ReadDouble();
				case "money":
					if (length == 4)
						return reader.ReadInt32() / 10000.0;
					long high = reader.ReadInt32();
					long low = reader.ReadUInt32();
					return ((high << 32) | low) / 10000.0;
				case "decimal":
					bool positive = reader.ReadByte() == 1;
					byte[] magnitude = reader.ReadBytes(length - 1);
					byte[] unsigned = new byte[magnitude.Length + 1];
					Array.Copy(magnitude, unsigned, magnitude.Length);
					decimal amount = (decimal)new BigInteger(unsigned) / Pow10(type.Scale);
					if (!positive)
						amount = -amount;
					if (type.Scale == 0 && amount >= long.MinValue && amount <= long.MaxValue)
						return (long)amount;
					return (double)amount;
				case "uniqueidentifier":
					return new Guid(reader.ReadBytes(16)).ToString().ToUpperInvariant();
				default:
					if (type.Tds == 0x28)
						return Values.DaysOf(new DateTime(1, 1, 1).AddDays(ReadDate(reader)));
					if (type.Tds == 0x2A)
					{
						byte[] time = new byte[8];
						reader.Read(time, 0, length - 3);
						double fraction = BitConverter.ToInt64(time, 0) / Math.Pow(10, type.Scale);
						return Values.DaysOf(new DateTime(1, 1, 1).AddDays(ReadDate(reader)).AddSeconds(fraction));
					}
					if (length == 4)
						return reader.ReadUInt16() + reader.ReadUInt16() / 1440.0;
					int days = reader.ReadInt32();
					return days + reader.ReadUInt32() / 25920000.0;
			}
		}

		private static int ReadDate(BinaryReader reader)
		{
			byte[] date = reader.ReadBytes(3);
			return date[0] | (date[1] << 8) | (date[2] << 16);
		}
	}

	/// <summary>
	/// A result column: its name and type.
	/// </summary>
	public sealed class Column
	{
		public string Name;
		public SqlType Type;

		public Column(string name, SqlType type)
		{
			this.Name = name;
			this.Type = type;
		}
	}

	/// <summary>
	/// Reads and writes TDS packets on one client connection.
	/// </summary>
	public sealed class TdsChannel
	{
		private Stream stream;
		public int PacketSize = 4096;
		public int Spid;
		/// <summary>
		/// The status byte of the first packet of the last message read.
		/// </summary>
		public byte Status;

		public TdsChannel(Stream stream, int spid)
		{
			this.stream = stream;
			this.Spid = spid;
		}

		/// <summary>
		/// Reads one whole message, which may span packets; null when the client has gone.
		/// </summary>
		public byte[] ReadMessage(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			bool first = true;
			while (true)
			{
				if (!this.ReadFully(header))
					return null;
				if (first)
				{
					type = header[0];
					this.Status = header[1];
					first = false;
				}
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!this.ReadFully(body))
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private bool ReadFully(byte[] buffer)
		{
			int done = 0;
			while (done < buffer.Length)
			{
				int read = this.stream.Read(buffer, done, buffer.Length - done);
				if (read <= 0)
					return false;
				done += read;
			}
			return true;
		}

		/// <summary>
		/// Sends one message in as many packets as the packet size needs.
		/// </summary>
		public void WriteMessage(byte type, byte[] payload)
		{
			int room = this.PacketSize - 8;
			int offset = 0;
			byte packetId = 1;
			do
			{
				int size = Math.Min(room, payload.Length - offset);
				bool last = offset + size >= payload.Length;
				byte[] packet = new byte[size + 8];
				packet[0] = type;
				packet[1] = (byte)(last ? 1 : 0);
				packet[2] = (byte)((size + 8) >> 8);
				packet[3] = (byte)(size + 8);
				packet[4] = (byte)(this.Spid >> 8);
				packet[5] = (byte)this.Spid;
				packet[6] = packetId++;
				Array.Copy(payload, offset, packet, 8, size);
				this.stream.Write(packet, 0, packet.Length);
				offset += size;
			}
			while (offset < payload.Length);
			this.stream.Flush();
		}
	}

	/// <summary>
	/// Collects the tokens of one reply.
	/// </summary>
	public sealed class TokenWriter
	{
		public const byte DoneToken = 0xFD;
		public const byte DoneProcToken = 0xFE;
		public const byte DoneInProcToken = 0xFF;
		public const int DoneMore = 0x01;
		public const int DoneError = 0x02;
		public const int DoneCount = 0x10;
		public const int DoneAttention = 0x20;
		public const int CommandSelect = 0xC1;
		public const int CommandInsert = 0xC3;
		public const int CommandDelete = 0xC4;
		public const int CommandUpdate = 0xC5;

		private MemoryStream buffer = new MemoryStream();
		private BinaryWriter writer;

		public TokenWriter()
		{
			this.writer = new BinaryWriter(this.buffer);
		}

		/// <summary>
		/// Returns what was written and starts again.
		/// </summary>
		public byte[] Take()
		{
			this.writer.Flush();
			byte[] result = this.buffer.ToArray();
			this.buffer.SetLength(0);
			return result;
		}

		private static void BVarchar(BinaryWriter writer, string text)
		{
			writer.Write((byte)text.Length);
			writer.Write(Encoding.Unicode.GetBytes(text));
		}

		private static void UsVarchar(BinaryWriter writer, string text)
		{
			writer.Write((ushort)text.Length);
			writer.Write(Encoding.Unicode.GetBytes(text));
		}

		/// <summary>
		/// Writes a token whose body follows a two-byte length.
		/// </summary>
		private void WithLength(byte token, MemoryStream body)
		{
			this.writer.Write(token);
			this.writer.Write((ushort)body.Length);
			this.writer.Write(body.ToArray());
		}

		public void EnvChange(byte type, string newValue, string oldValue)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(type);
			BVarchar(w, newValue);
			BVarchar(w, oldValue);
			w.Flush();
			this.WithLength(0xE3, body);
		}

		public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(type);
			w.Write((byte)newValue.Length);
			w.Write(newValue);
			w.Write((byte)oldValue.Length);
			w.Write(oldValue);
			w.Flush();
			this.WithLength(0xE3, body);
		}

		/// <summary>
		/// LOGINACK for TDS 7.4.
		/// </summary>
		public void LoginAck()
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write((byte)1);
			w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			BVarchar(w, "Microsoft SQL Server");
			w.Write(new byte[] { 11, 0, 0x08, 0x34 });
			w.Flush();
			this.WithLength(0xAD, body);
		}

		public void Done(byte token, int status, int command, long count)
		{
			this.writer.Write(token);
			this.writer.Write((ushort)status);
			this.writer.Write((ushort)command);
			this.writer.Write(count);
		}

		/// <summary>
		/// An ERROR token, or an INFO token for a class below 11.
		/// </summary>
		public void Message(int number, byte state, byte errorClass, string message, string procedure, int line)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(number);
			w.Write(state);
			w.Write(errorClass);
			UsVarchar(w, message);
			BVarchar(w, "DRAVERIX");
			BVarchar(w, procedure == null ? string.Empty : procedure);
			w.Write(line);
			w.Flush();
			this.WithLength(errorClass > 10 ? (byte)0xAA : (byte)0xAB, body);
		}

		public void ColumnMetadata(List<Column> columns)
		{
			this.writer.Write((byte)0x81);
			this.writer.Write((ushort)columns.Count);
			foreach (Column column in columns)
			{
				this.writer.Write((uint)0);
				// Every column gets the same fixed flags in this stub, unlike SQL Server, which
				// reports each column's own nullability, updatability and identity.
				this.writer.Write((ushort)0x0009);
				column.Type.WriteTypeInfo(this.writer);
				BVarchar(this.writer, column.Name);
			}
		}

		public void Row(List<Column> columns, object[] values)
		{
			this.writer.Write((byte)0xD1);
			for (int i = 0; i < columns.Count; i++)
				columns[i].Type.WriteValue(this.writer, values[i]);
		}

		public void ReturnStatus(int value)
		{
			this.writer.Write((byte)0x79);
			this.writer.Write(value);
		}

		public void ReturnValue(int ordinal, string name, SqlType type, object value)
		{
			this.writer.Write((byte)0xAC);
			this.writer.Write((ushort)ordinal);
			BVarchar(this.writer, name);
			this.writer.Write((byte)0x01);
			this.writer.Write((uint)0);
			this.writer.Write((ushort)0);
			type.WriteTypeInfo(this.writer);
			type.WriteValue(this.writer, value);
		}
	}
}
