// A stand-in for SQL Server written for this project: value conversions, and the T-SQL functions
// that SQLite lacks. A datetime is kept as the number of days since 1900-01-01, as SQL Server's
// datetime behaves in arithmetic, so "@Data - Data <= 1" means within one day.
namespace SqlServerStandIn
{
	using System;
	using System.Globalization;
	using System.Text;
	using Microsoft.Data.Sqlite;

	/// <summary>
	/// Conversions between SQLite values (long, double, string, byte[], null) and SQL Server types.
	/// </summary>
	public static class Values
	{
		private static readonly DateTime Epoch = new DateTime(1900, 1, 1);
		private static readonly string[] DateFormats = new string[] { "yyyyMMdd", "yyyyMMdd H:m", "yyyyMMdd H:m:s", "yyyyMMdd H:m:s.FFFFFFF", "yyyy-MM-dd", "yyyy-MM-dd H:m", "yyyy-MM-dd H:m:s", "yyyy-MM-dd H:m:s.FFFFFFF", "yyyy-MM-ddTH:m:s", "yyyy-MM-ddTH:m:s.FFFFFFF", "MM/dd/yyyy", "MM/dd/yyyy H:m:s" };

		public static bool IsNull(object value)
		{
			return value == null || value is DBNull;
		}

		public static double DaysOf(DateTime date)
		{
			return (date - Epoch).Ticks / (double)TimeSpan.TicksPerDay;
		}

		public static DateTime DateOf(double days)
		{
			// Rounds to the whole millisecond, so 0.5 / 86,400,000 of a day becomes 1 ms. SQL
			// Server's datetime instead keeps steps of 1/300 of a second (.000, .003, .007).
			return Epoch.AddTicks((long)Math.Round(days * TimeSpan.TicksPerDay / 10000.0) * 10000);
		}

		/// <summary>
		/// An error raised inside a SQLite function; its number travels in the message.
		/// </summary>
		public static Exception Failure(int number, string message)
		{
			return new InvalidOperationException("#SQL" + number.ToString(CultureInfo.InvariantCulture) + "#" + message);
		}

		private static Exception ConversionFailure(object value, string type)
		{
			return Failure(245, "Conversion failed when converting the nvarchar value '" + ToText(value) + "' to data type " + type + ".");
		}

		public static long ToInt64(object value)
		{
			if (value is long)
				return (long)value;
			if (value is double)
				return (long)Math.Truncate((double)value);
			if (value is string)
			{
				long result;
				if (long.TryParse(((string)value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
					return result;
				throw ConversionFailure(value, "int");
			}
			if (value is byte[])
			{
				long result = 0;
				foreach (byte b in (byte[])value)
					result = (result << 8) | b;
				return result;
			}
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}

		public static double ToDouble(object value)
		{
			if (value is double)
				return (double)value;
			if (value is long)
				return (long)value;
			if (value is string)
			{
				double result;
				if (double.TryParse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
					return result;
				throw ConversionFailure(value, "float");
			}
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public static decimal ToDecimal(object value)
		{
			if (value is long)
				return (long)value;
			if (value is string)
			{
				decimal result;
				if (decimal.TryParse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
					return result;
				throw ConversionFailure(value, "numeric");
			}
			return (decimal)ToDouble(value);
		}

		public static string ToText(object value)
		{
			if (value is string)
				return (string)value;
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is byte[])
				return Encoding.Unicode.GetString((byte[])value);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static byte[] ToBytes(object value)
		{
			if (value is byte[])
				return (byte[])value;
			if (value is string)
				return Encoding.Unicode.GetBytes((string)value);
			if (value is long)
			{
				byte[] bytes = BitConverter.GetBytes((int)(long)value);
				Array.Reverse(bytes);
				return bytes;
			}
			return new byte[0];
		}

		/// <summary>
		/// Days since 1900-01-01 of a datetime value, which may also be text such as '20210305 9:5:7'.
		/// </summary>
		public static double ToDays(object value)
		{
			if (value is double)
				return (double)value;
			if (value is long)
				return (long)value;
			string text = ToText(value).Trim();
			DateTime date;
			// Only the formats in DateFormats parse here. Text that SQL Server also accepts, such
			// as 'Mar 5 2021', fails here with error 241.
			if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return DaysOf(date);
			throw Failure(241, "Conversion failed when converting date and/or time from character string.");
		}

		/// <summary>
		/// CONVERT and CAST: the value turned into the given type; style 112, 120 and 121 format a
		/// datetime as text.
		/// </summary>
		public static object ConvertTo(object value, SqlType type, int style)
		{
			if (IsNull(value) || type == null)
				return IsNull(value) ? null : value;
			switch (type.Tds)
			{
				case 0x26:
					return ToInt64(value);
				case 0x68:
					if (value is string && ((string)value).Trim().Equals("true", StringComparison.OrdinalIgnoreCase))
						return 1L;
					if (value is string && ((string)value).Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
						return 0L;
					return ToDouble(value) != 0 ? 1L : 0L;
				case 0x6D:
				case 0x6E:
					return ToDouble(value);
				case 0x6A:
					double number = Math.Round(ToDouble(value), type.Scale, MidpointRounding.AwayFromZero);
					if (type.Scale == 0)
						return (long)number;
					return number;
				case 0x6F:
					return ToDays(value);
				case 0x24:
					return new Guid(ToText(value)).ToString().ToUpperInvariant();
				default:
					if (type.IsBinary)
						return ToBytes(value);
					string text;
					// Only styles 112, 120 and 121 format a date here; any other style gives the
					// plain ToText result. In SQL Server other styles have their own layouts, for
					// example 103 gives dd/mm/yyyy.
					if (style == 112 && !(value is string))
						text = DateOf(ToDays(value)).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
					else if ((style == 120 || style == 121) && !(value is string))
						text = DateOf(ToDays(value)).ToString(style == 120 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
					else
						text = ToText(value);
					if (type.DeclaredLength > 0 && text.Length > type.DeclaredLength)
						text = text.Substring(0, type.DeclaredLength);
					return text;
			}
		}
	}

	/// <summary>
	/// The T-SQL functions that SQLite lacks, added to each SQLite connection.
	/// </summary>
	public static class Functions
	{
		public static void Register(SqliteConnection connection)
		{
			connection.CreateFunction<object>("getdate", new Func<object>(GetDate), false);
			connection.CreateFunction<object, object>("year", new Func<object, object>(Year), true);
			connection.CreateFunction<object, object>("month", new Func<object, object>(Month), true);
			connection.CreateFunction<object, object>("day", new Func<object, object>(Day), true);
			connection.CreateFunction<object, object, object, object>("tds_convert", new Func<object, object, object, object>(Convert), true);
			connection.CreateFunction<object, object, object>("tds_textptr", new Func<object, object, object>(TextPointer), true);
			connection.CreateFunction<object, object, object>("tds_datalength", new Func<object, object, object>(DataLength), true);
			connection.CreateFunction<object, object, object, object>("tds_dateadd", new Func<object, object, object, object>(DateAdd), true);
			connection.CreateFunction<object, object, object, object>("tds_datediff", new Func<object, object, object, object>(DateDiff), true);
		}

		private static object Result(object value)
		{
			return value == null ? DBNull.Value : value;
		}

		private static object GetDate()
		{
			return Values.DaysOf(DateTime.Now);
		}

		private static object Year(object value)
		{
			return Values.IsNull(value) ? DBNull.Value : (object)(long)Values.DateOf(Values.ToDays(value)).Year;
		}

		private static object Month(object value)
		{
			return Values.IsNull(value) ? DBNull.Value : (object)(long)Values.DateOf(Values.ToDays(value)).Month;
		}

		private static object Day(object value)
		{
			return Values.IsNull(value) ? DBNull.Value : (object)(long)Values.DateOf(Values.ToDays(value)).Day;
		}

		private static object Convert(object type, object value, object style)
		{
			int styleNumber = Values.IsNull(style) ? 0 : (int)Values.ToInt64(style);
			return Result(Values.ConvertTo(Values.IsNull(value) ? null : value, SqlType.Parse(Values.ToText(type)), styleNumber));
		}

		/// <summary>
		/// TEXTPTR: a 16-byte pointer holding the row id, or null for a null value.
		/// </summary>
		private static object TextPointer(object value, object rowId)
		{
			if (Values.IsNull(value))
				return DBNull.Value;
			byte[] pointer = new byte[16];
			BitConverter.GetBytes(Values.ToInt64(rowId)).CopyTo(pointer, 0);
			return pointer;
		}

		/// <summary>
		/// DATALENGTH: bytes; Unicode text counts two bytes a character.
		/// </summary>
		private static object DataLength(object value, object declared)
		{
			if (Values.IsNull(value))
				return DBNull.Value;
			if (value is byte[])
				return (long)((byte[])value).Length;
			// Every integer counts 4 bytes here, whereas SQL Server gives 8 for a bigint.
			if (value is long)
				return 4L;
			if (value is double)
				return 8L;
			SqlType type = SqlType.Parse(Values.ToText(declared));
			int length = ((string)value).Length;
			return (long)(type != null && !type.IsUnicode ? length : length * 2);
		}

		private static object DateAdd(object part, object number, object date)
		{
			if (Values.IsNull(number) || Values.IsNull(date))
				return DBNull.Value;
			DateTime start = Values.DateOf(Values.ToDays(date));
			long count = Values.ToInt64(number);
			switch (Values.ToText(part).ToLowerInvariant())
			{
				case "year":
				case "yy":
				case "yyyy":
					return Values.DaysOf(start.AddYears((int)count));
				case "month":
				case "mm":
				case "m":
					return Values.DaysOf(start.AddMonths((int)count));
				case "hour":
				case "hh":
					return Values.DaysOf(start.AddHours(count));
				case "minute":
				case "mi":
				case "n":
					return Values.DaysOf(start.AddMinutes(count));
				case "second":
				case "ss":
				case "s":
					return Values.DaysOf(start.AddSeconds(count));
				case "week":
				case "wk":
					return Values.DaysOf(start.AddDays(7 * count));
				// Any part not named above, including quarter and millisecond, adds whole days
				// here. SQL Server adds three months per quarter and milliseconds for millisecond.
				default:
					return Values.DaysOf(start.AddDays(count));
			}
		}

		/// <summary>
		/// DATEDIFF: the number of boundaries of the given part crossed between the two dates.
		/// </summary>
		private static object DateDiff(object part, object first, object second)
		{
			if (Values.IsNull(first) || Values.IsNull(second))
				return DBNull.Value;
			DateTime a = Values.DateOf(Values.ToDays(first));
			DateTime b = Values.DateOf(Values.ToDays(second));
			switch (Values.ToText(part).ToLowerInvariant())
			{
				case "year":
				case "yy":
				case "yyyy":
					return (long)(b.Year - a.Year);
				case "month":
				case "mm":
				case "m":
					return (long)((b.Year - a.Year) * 12 + b.Month - a.Month);
				case "hour":
				case "hh":
					return (b.Ticks / TimeSpan.TicksPerHour) - (a.Ticks / TimeSpan.TicksPerHour);
				case "minute":
				case "mi":
				case "n":
					return (b.Ticks / TimeSpan.TicksPerMinute) - (a.Ticks / TimeSpan.TicksPerMinute);
				case "second":
				case "ss":
				case "s":
					return (b.Ticks / TimeSpan.TicksPerSecond) - (a.Ticks / TimeSpan.TicksPerSecond);
				// Any other part, including week and quarter, counts day boundaries here. SQL
				// Server counts week and quarter boundaries for those.
				default:
					return (long)(b.Date - a.Date).TotalDays;
			}
		}
	}
}
