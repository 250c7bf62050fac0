// A stand-in for SQL Server written for this project: CREATE and DROP of tables, views, indexes,
// procedures and functions, and SQLite's errors told as SQL Server tells them.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;

	public sealed partial class Session
	{
		#region CREATE and DROP

		private static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Reads a name that may have "dbo." before it.
		/// </summary>
		private static string ReadName(List<Token> t, ref int i)
		{
			if (i + 1 < t.Count && t[i].IsName && t[i].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[i + 1].IsSymbol("."))
				i += 2;
			if (i >= t.Count || !t[i].IsName)
				throw SqlError.Syntax(t[t.Count - 1].Line, t[Math.Min(i, t.Count - 1)].Text);
			i++;
			return t[i - 1].Text;
		}

		private static void Need(List<Token> t, int i, string word)
		{
			if (i >= t.Count || !t[i].Is(word))
				throw SqlError.Syntax(t[Math.Min(i, t.Count - 1)].Line, i < t.Count ? t[i].Text : word);
		}

		/// <summary>
		/// The names in a bracketed list such as (a ASC, b).
		/// </summary>
		private static List<string> Names(List<Token> t, int open)
		{
			List<string> names = new List<string>();
			int close = Translator.Match(t, open);
			for (int i = open + 1; i < close; i++)
			{
				if (t[i].IsName && !t[i].Is("ASC") && !t[i].Is("DESC"))
					names.Add(t[i].Text);
			}
			return names;
		}

		private static string QuoteAll(List<string> names)
		{
			List<string> quoted = new List<string>();
			foreach (string name in names)
				quoted.Add(Quote(name));
			return string.Join(", ", quoted.ToArray());
		}

		private void Create(List<Token> t, Scope scope)
		{
			if (t.Count < 3)
				throw SqlError.Syntax(t[0].Line, t[t.Count - 1].Text);
			if (t[1].Is("TABLE"))
				this.CreateTable(t);
			else if (t[1].Is("VIEW"))
				this.CreateView(t, scope);
			else if (t[1].Is("PROCEDURE") || t[1].Is("PROC"))
				this.CreateProcedure(t, false);
			else if (t[1].Is("FUNCTION"))
				this.CreateProcedure(t, true);
			else if (t[1].Is("INDEX") || t[1].Is("UNIQUE") || t[1].Is("CLUSTERED") || t[1].Is("NONCLUSTERED"))
				this.CreateIndex(t);
			else
				throw SqlError.Syntax(t[1].Line, t[1].Text);
		}

		/// <summary>
		/// CREATE TABLE: the SQL Server column types are kept as SQLite's declared types; an
		/// IDENTITY column becomes INTEGER PRIMARY KEY AUTOINCREMENT; text columns compare without
		/// case, as under SQL Server's default collation; a length limit becomes a CHECK that
		/// reports error 8152.
		/// </summary>
		private void CreateTable(List<Token> t)
		{
			int i = 2;
			string name = ReadName(t, ref i);
			if (i >= t.Count || !t[i].IsSymbol("("))
				throw SqlError.Syntax(t[0].Line, name);
			int close = Translator.Match(t, i);
			TableInfo info = new TableInfo();
			info.Name = name;
			List<int[]> elements = Translator.Split(t, i + 1, close);
			foreach (int[] element in elements)
			{
				if (!t[element[0]].Is("CONSTRAINT") && Translator.FindTopLevel(t, element[0], element[1], "IDENTITY") >= 0)
					info.Identity = t[element[0]].Text;
			}
			List<string> columns = new List<string>();
			List<string> constraints = new List<string>();
			long seed = 1;
			foreach (int[] element in elements)
			{
				int a = element[0];
				string constraintName = null;
				if (t[a].Is("CONSTRAINT"))
				{
					constraintName = t[a + 1].Text;
					a += 2;
				}
				if (t[a].Is("PRIMARY") || t[a].Is("UNIQUE") || t[a].Is("FOREIGN") || t[a].Is("CHECK"))
				{
					string constraint = this.TableConstraint(t, a, element[1], constraintName, info);
					if (constraint != null)
						constraints.Add(constraint);
				}
				else
				{
					columns.Add(this.ColumnDefinition(t, a, element[1], info, ref seed));
				}
			}
			columns.AddRange(constraints);
			this.Execute("CREATE TABLE " + Quote(name) + " (" + string.Join(", ", columns.ToArray()) + ")");
			if (seed != 1)
				this.Query("INSERT INTO sqlite_sequence (name, seq) VALUES (?, ?)", null, new object[] { name, seed - 1 });
			Catalog.AddTable(info);
		}

		private string ColumnDefinition(List<Token> t, int a, int b, TableInfo info, ref long seed)
		{
			string column = t[a].Text;
			int i = a + 1;
			int typeStart = i;
			i++;
			if (i < b && t[i].IsSymbol("("))
				i = Translator.Match(t, i) + 1;
			string declared = Translator.TypeText(t, typeStart, i).Replace("(max)", "(-1)");
			SqlType type = SqlType.Parse(declared);
			bool identity = info.Identity != null && info.Identity == column;
			string pendingName = null;
			StringBuilder rest = new StringBuilder();
			while (i < b)
			{
				Token token = t[i];
				if (token.Is("IDENTITY"))
				{
					i++;
					if (i < b && t[i].IsSymbol("("))
					{
						int close = Translator.Match(t, i);
						List<int[]> arguments = Translator.Split(t, i + 1, close);
						if (arguments.Count > 0)
							seed = long.Parse(t[arguments[0][0]].Text, CultureInfo.InvariantCulture);
						i = close + 1;
					}
				}
				else if (token.Is("NOT") && i + 1 < b && t[i + 1].Is("NULL"))
				{
					rest.Append(" NOT NULL");
					i += 2;
				}
				else if (token.Is("NULL") || token.Is("CLUSTERED") || token.Is("NONCLUSTERED") || token.Is("ROWGUIDCOL") || token.Is("ASC") || token.Is("DESC"))
				{
					i++;
				}
				else if (token.Is("COLLATE"))
				{
					// An explicit COLLATE is dropped and text columns still get NOCASE below, so a
					// column declared with a case-sensitive collation compares without case here,
					// unlike SQL Server, which honors the declared collation.
					i += 2;
				}
				else if (token.Is("CONSTRAINT"))
				{
					pendingName = t[i + 1].Text;
					i += 2;
				}
				else if (token.Is("PRIMARY"))
				{
					info.PrimaryKey = pendingName != null ? pendingName : "PK__" + info.Name;
					pendingName = null;
					if (!identity)
						rest.Append(" PRIMARY KEY");
					i += 2;
				}
				else if (token.Is("UNIQUE"))
				{
					List<string> key = new List<string>();
					key.Add(column);
					info.Uniques.Add(new Constraint(pendingName != null ? pendingName : "UQ__" + info.Name + "__" + column, key));
					pendingName = null;
					rest.Append(" UNIQUE");
					i++;
				}
				else if (token.Is("FOREIGN"))
				{
					i += 2;
				}
				else if (token.Is("REFERENCES"))
				{
					List<string> key = new List<string>();
					key.Add(column);
					i = this.References(t, i, b, key, pendingName, info, rest);
					pendingName = null;
				}
				else if (token.Is("DEFAULT"))
				{
					i++;
					int start = i;
					if (i < b && (t[i].IsSymbol("-") || t[i].IsSymbol("+")))
						i++;
					if (i < b && t[i].IsSymbol("("))
						i = Translator.Match(t, i) + 1;
					else if (i + 1 < b && t[i + 1].IsSymbol("("))
						i = Translator.Match(t, i + 1) + 1;
					else
						i++;
					rest.Append(" DEFAULT (").Append(this.translator.Translate(t.GetRange(start, i - start))).Append(" )");
					pendingName = null;
				}
				else if (token.Is("CHECK"))
				{
					int close = Translator.Match(t, i + 1);
					rest.Append(pendingName != null ? " CONSTRAINT " + Quote(pendingName) : string.Empty).Append(" CHECK (").Append(this.translator.Translate(t.GetRange(i + 2, close - i - 2))).Append(" )");
					pendingName = null;
					i = close + 1;
				}
				else
				{
					throw SqlError.Syntax(token.Line, token.Text);
				}
			}
			StringBuilder definition = new StringBuilder(Quote(column));
			if (identity)
			{
				// The identity column becomes SQLite's rowid, so it is always an integer primary
				// key; SQL Server also allows identity columns of other integer or decimal types
				// that need not be the primary key.
				definition.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
			}
			else
			{
				definition.Append(' ').Append(declared);
				if (type != null && type.IsText)
					definition.Append(" COLLATE NOCASE");
			}
			definition.Append(rest.ToString());
			if (!identity && type != null && (type.IsText || type.IsBinary) && type.DeclaredLength > 0)
				definition.Append(" CONSTRAINT ").Append(Quote("__len_" + column)).Append(" CHECK (length(").Append(Quote(column)).Append(") <= ").Append(type.DeclaredLength.ToString(CultureInfo.InvariantCulture)).Append(')');
			return definition.ToString();
		}

		/// <summary>
		/// REFERENCES parent [(columns)] [ON DELETE|UPDATE action]; records the foreign key.
		/// </summary>
		private int References(List<Token> t, int i, int b, List<string> key, string name, TableInfo info, StringBuilder sql)
		{
			i++;
			string parent = ReadName(t, ref i);
			sql.Append(" REFERENCES ").Append(Quote(parent));
			if (i < b && t[i].IsSymbol("("))
			{
				sql.Append(" (").Append(QuoteAll(Names(t, i))).Append(')');
				i = Translator.Match(t, i) + 1;
			}
			while (i + 2 < b && t[i].Is("ON"))
			{
				sql.Append(" ON ").Append(t[i + 1].Text);
				i += 2;
				if (t[i].Is("NO") || t[i].Is("SET"))
				{
					sql.Append(' ').Append(t[i].Text);
					i++;
				}
				sql.Append(' ').Append(t[i].Text);
				i++;
			}
			Constraint constraint = new Constraint(name != null ? name : "FK__" + info.Name + "__" + key[0], key);
			constraint.Parent = parent;
			info.ForeignKeys.Add(constraint);
			return i;
		}

		private string TableConstraint(List<Token> t, int a, int b, string name, TableInfo info)
		{
			string prefix = name != null ? "CONSTRAINT " + Quote(name) + " " : string.Empty;
			int open = a;
			while (open < b && !t[open].IsSymbol("("))
				open++;
			if (t[a].Is("CHECK"))
				return prefix + "CHECK (" + this.translator.Translate(t.GetRange(open + 1, Translator.Match(t, open) - open - 1)) + " )";
			if (open >= b)
				throw SqlError.Syntax(t[a].Line, t[a].Text);
			List<string> key = Names(t, open);
			if (t[a].Is("PRIMARY"))
			{
				info.PrimaryKey = name != null ? name : "PK__" + info.Name;
				if (key.Count == 1 && info.Identity != null && key[0].Equals(info.Identity, StringComparison.OrdinalIgnoreCase))
					return null;
				return "PRIMARY KEY (" + QuoteAll(key) + ")";
			}
			if (t[a].Is("UNIQUE"))
			{
				info.Uniques.Add(new Constraint(name != null ? name : "UQ__" + info.Name + "__" + key[0], key));
				return "UNIQUE (" + QuoteAll(key) + ")";
			}
			StringBuilder sql = new StringBuilder("FOREIGN KEY (" + QuoteAll(key) + ")");
			int references = Translator.FindTopLevel(t, open, b, "REFERENCES");
			if (references < 0)
				throw SqlError.Syntax(t[a].Line, t[a].Text);
			this.References(t, references, b, key, name, info, sql);
			return sql.ToString();
		}

		/// <summary>
		/// CREATE VIEW; the types of its computed columns are worked out from CAST, CONVERT,
		/// COUNT and the like, since SQLite keeps none for them.
		/// </summary>
		private void CreateView(List<Token> t, Scope scope)
		{
			int i = 2;
			string name = ReadName(t, ref i);
			string columns = string.Empty;
			if (i < t.Count && t[i].IsSymbol("("))
			{
				columns = " (" + QuoteAll(Names(t, i)) + ")";
				i = Translator.Match(t, i) + 1;
			}
			while (i < t.Count && !t[i].Is("AS"))
				i++;
			Need(t, i, "AS");
			List<Token> select = this.translator.Prepare(t.GetRange(i + 1, t.Count - i - 1));
			this.Execute("CREATE VIEW " + Quote(name) + columns + " AS" + this.translator.Translate(select));
			SelectShape shape = Translator.Shape(select);
			QueryResult info = this.Query("SELECT name, type FROM pragma_table_info(?)", null, new object[] { name });
			if (shape.Items.Count != info.Rows.Count)
				return;
			for (int k = 0; k < info.Rows.Count; k++)
			{
				if (!string.IsNullOrEmpty(info.Rows[k][1] as string))
					continue;
				SqlType type = this.translator.InferType(select, shape.Items[k][0], shape.Items[k][1], scope, shape.Tables);
				if (type != null)
					Catalog.SetComputedType(name, (string)info.Rows[k][0], type);
			}
		}

		/// <summary>
		/// CREATE PROCEDURE name @p type [= default] [OUTPUT], ... AS body, or CREATE FUNCTION name
		/// (@p type, ...) RETURNS TABLE AS RETURN (SELECT ...). The body is kept and run on each call.
		/// </summary>
		private void CreateProcedure(List<Token> t, bool function)
		{
			int i = 2;
			Procedure procedure = new Procedure();
			procedure.Name = ReadName(t, ref i);
			while (i < t.Count && !t[i].Is("AS") && !t[i].Is("WITH") && !t[i].Is("RETURNS"))
			{
				if (t[i].IsSymbol(",") || t[i].IsSymbol("(") || t[i].IsSymbol(")"))
				{
					i++;
					continue;
				}
				if (t[i].Kind != TokenKind.Variable || i + 1 >= t.Count)
					throw SqlError.Syntax(t[i].Line, t[i].Text);
				Parameter parameter = new Parameter();
				parameter.Name = t[i].Text;
				i++;
				if (t[i].Is("AS"))
					i++;
				int typeStart = i;
				i++;
				if (i < t.Count && t[i].IsSymbol("("))
					i = Translator.Match(t, i) + 1;
				parameter.Type = SqlType.Parse(Translator.TypeText(t, typeStart, i));
				if (parameter.Type == null)
					throw SqlError.Syntax(t[typeStart].Line, t[typeStart].Text);
				if (i < t.Count && t[i].IsSymbol("="))
				{
					i++;
					int start = i;
					if (i < t.Count && t[i].IsSymbol("-"))
						i++;
					i++;
					parameter.Default = t.GetRange(start, Math.Min(i, t.Count) - start);
				}
				if (i < t.Count && (t[i].Is("OUTPUT") || t[i].Is("OUT")))
				{
					parameter.Output = true;
					i++;
				}
				if (i < t.Count && t[i].Is("READONLY"))
					i++;
				procedure.Parameters.Add(parameter);
			}
			if (function)
			{
				Need(t, i, "RETURNS");
				// Only inline table-valued functions are accepted here, and RETURNS of a scalar
				// type fails as a syntax error; SQL Server also creates scalar and multi-statement
				// functions.
				Need(t, i + 1, "TABLE");
			}
			while (i < t.Count && !t[i].Is("AS"))
				i++;
			Need(t, i, "AS");
			i++;
			if (!function)
			{
				procedure.Body = t.GetRange(i, t.Count - i);
				Catalog.AddProcedure(procedure);
				return;
			}
			Need(t, i, "RETURN");
			List<Token> body = t.GetRange(i + 1, t.Count - i - 1);
			while (body.Count > 0 && body[body.Count - 1].IsSymbol(";"))
				body.RemoveAt(body.Count - 1);
			if (body.Count > 0 && body[0].IsSymbol("(") && Translator.Match(body, 0) == body.Count - 1)
				body = body.GetRange(1, body.Count - 2);
			procedure.Body = Translator.Clean(body);
			Catalog.AddFunction(procedure);
		}

		/// <summary>
		/// CREATE [UNIQUE] [NONCLUSTERED] INDEX name ON table (columns).
		/// </summary>
		private void CreateIndex(List<Token> t)
		{
			int i = 1;
			bool unique = false;
			while (i < t.Count && (t[i].Is("UNIQUE") || t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED")))
			{
				unique = unique || t[i].Is("UNIQUE");
				i++;
			}
			Need(t, i, "INDEX");
			string name = t[i + 1].Text;
			i += 2;
			Need(t, i, "ON");
			i++;
			string table = ReadName(t, ref i);
			List<string> key = Names(t, i);
			this.Execute("CREATE " + (unique ? "UNIQUE " : string.Empty) + "INDEX " + Quote(name) + " ON " + Quote(table) + " (" + QuoteAll(key) + ")");
			TableInfo info = Catalog.Table(table);
			if (unique && info != null)
			{
				Constraint index = new Constraint(name, key);
				index.IsIndex = true;
				info.Uniques.Add(index);
			}
		}

		private void Drop(List<Token> t)
		{
			if (t.Count < 3)
				throw SqlError.Syntax(t[0].Line, t[t.Count - 1].Text);
			int i = 2;
			string name = ReadName(t, ref i);
			if (t[1].Is("TABLE") || t[1].Is("VIEW"))
				this.Execute("DROP " + t[1].Text.ToUpperInvariant() + " " + Quote(name));
			else if (t[1].Is("INDEX"))
				this.Execute("DROP INDEX " + Quote(i + 1 < t.Count && t[i].IsSymbol(".") ? t[i + 1].Text : name));
			else if (!t[1].Is("PROCEDURE") && !t[1].Is("PROC") && !t[1].Is("FUNCTION"))
				throw SqlError.Syntax(t[1].Line, t[1].Text);
			Catalog.Remove(name);
		}

		#endregion

		#region Errors

		/// <summary>
		/// SQLite's error told with SQL Server's number and English text. kind, table and sql are
		/// those of the INSERT, UPDATE or DELETE that failed, or null.
		/// </summary>
		private SqlError Describe(SqliteFailure failure, string kind, string table, string sql, Scope scope)
		{
			string message = failure.Message == null ? string.Empty : failure.Message;
			int marker = message.IndexOf("#SQL", StringComparison.Ordinal);
			if (marker >= 0)
			{
				int end = message.IndexOf('#', marker + 4);
				return new SqlError(int.Parse(message.Substring(marker + 4, end - marker - 4), CultureInfo.InvariantCulture), 16, message.Substring(end + 1), false);
			}
			// SQLite's busy and locked results arrive after the 10-second busy_timeout set when
			// the session opens, and they are reported as a deadlock; SQL Server by default waits
			// on a lock with no time limit and reports a deadlock only for a real cycle of waits.
			if (failure.Code == 5 || failure.Code == 6)
				return SqlError.Deadlock(this.Spid);
			string statement = kind == null ? "INSERT" : kind;
			string detail = message.IndexOf(": ", StringComparison.Ordinal) >= 0 ? message.Substring(message.IndexOf(": ", StringComparison.Ordinal) + 2) : message;
			switch (failure.ExtendedCode)
			{
				case 1555:
				case 2067:
					return this.DuplicateKey(failure.ExtendedCode == 1555, detail);
				case 1299:
					string[] parts = detail.Split('.');
					return new SqlError(515, 16, "Cannot insert the value NULL into column '" + parts[parts.Length - 1] + "', table '" + this.Database + ".dbo." + parts[0] + "'; column does not allow nulls. " + statement + " fails.", false);
				case 787:
					if (sql != null)
						return this.ForeignKeyError(statement, table, sql, scope);
					return new SqlError(547, 16, "The " + statement + " statement conflicted with the FOREIGN KEY constraint.", false);
				case 275:
					if (detail.StartsWith("__len_", StringComparison.Ordinal))
						return new SqlError(8152, 16, "String or binary data would be truncated.", false);
					return new SqlError(547, 16, "The " + statement + " statement conflicted with the CHECK constraint \"" + detail + "\". The conflict occurred in database \"" + this.Database + "\", table \"dbo." + table + "\".", false);
			}
			if (message.StartsWith("no such column: ", StringComparison.Ordinal))
			{
				string[] parts = detail.Split('.');
				return new SqlError(207, 16, "Invalid column name '" + parts[parts.Length - 1] + "'.", true);
			}
			if (message.StartsWith("no such table: ", StringComparison.Ordinal))
				return new SqlError(208, 16, "Invalid object name '" + detail + "'.", true);
			if (message.StartsWith("no such function: ", StringComparison.Ordinal))
				return new SqlError(195, 15, "'" + detail + "' is not a recognized built-in function name.", true);
			if (message.EndsWith("syntax error", StringComparison.Ordinal))
			{
				int open = message.IndexOf('"');
				int close = message.LastIndexOf('"');
				// The line is always given as 1 here, whereas SQL Server reports the line of the
				// batch where the syntax error lies.
				return SqlError.Syntax(1, close > open ? message.Substring(open + 1, close - open - 1) : message);
			}
			if (message.StartsWith("table ", StringComparison.Ordinal) && message.EndsWith(" already exists", StringComparison.Ordinal))
				return new SqlError(2714, 16, "There is already an object named '" + message.Substring(6, message.Length - 21).Trim('"') + "' in the database.", false);
			return new SqlError(8180, 16, "Statement(s) could not be prepared: " + message, false);
		}

		/// <summary>
		/// 2627 for a primary key or unique constraint, 2601 for a unique index. SQLite names the
		/// columns ("T.a, T.b"), by which the constraint is found.
		/// </summary>
		private SqlError DuplicateKey(bool primary, string detail)
		{
			string[] parts = detail.Split(new string[] { ", " }, StringSplitOptions.None);
			string table = parts[0].Substring(0, parts[0].IndexOf('.'));
			List<string> columns = new List<string>();
			foreach (string part in parts)
				columns.Add(part.Substring(part.IndexOf('.') + 1));
			TableInfo info = Catalog.Table(table);
			string name = info != null && info.PrimaryKey != null ? info.PrimaryKey : "PK__" + table;
			if (!primary && info != null)
			{
				foreach (Constraint constraint in info.Uniques)
				{
					if (constraint.Columns.Count != columns.Count)
						continue;
					bool same = true;
					foreach (string column in constraint.Columns)
						same = same && Contains(columns, column);
					if (!same)
						continue;
					if (constraint.IsIndex)
						return new SqlError(2601, 14, "Cannot insert duplicate key row in object 'dbo." + info.Name + "' with unique index '" + constraint.Name + "'.", false);
					return new SqlError(2627, 14, "Violation of UNIQUE KEY constraint '" + constraint.Name + "'. Cannot insert duplicate key in object 'dbo." + info.Name + "'.", false);
				}
			}
			// The message stops after the object name; SQL Server goes on to give the duplicate
			// key value, as in "The duplicate key value is (1)."
			return new SqlError(2627, 14, "Violation of PRIMARY KEY constraint '" + name + "'. Cannot insert duplicate key in object 'dbo." + (info != null ? info.Name : table) + "'.", false);
		}

		private static bool Contains(List<string> names, string name)
		{
			foreach (string item in names)
			{
				if (item.Equals(name, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>
		/// 547 with the foreign key's name: the failed statement is run again with foreign keys
		/// deferred, SQLite's foreign_key_check tells which key the rows break, and all is rolled back.
		/// </summary>
		private SqlError ForeignKeyError(string statement, string table, string sql, Scope scope)
		{
			this.Execute("SAVEPOINT fk_probe");
			try
			{
				this.Execute("PRAGMA defer_foreign_keys = ON");
				this.Query(sql, scope, null);
				if (statement != "DELETE")
				{
					foreach (object[] row in this.Query("PRAGMA foreign_key_check(" + Quote(table) + ")", null, null).Rows)
					{
						string[] key = this.ForeignKey(table, Values.ToInt64(row[3]));
						return new SqlError(547, 16, "The " + statement + " statement conflicted with the FOREIGN KEY constraint \"" + key[0] + "\". The conflict occurred in database \"" + this.Database + "\", table \"dbo." + key[1] + "\", column '" + key[3] + "'.", false);
					}
				}
				foreach (object[] row in this.Query("PRAGMA foreign_key_check", null, null).Rows)
				{
					if (!table.Equals(row[2] as string, StringComparison.OrdinalIgnoreCase))
						continue;
					string[] key = this.ForeignKey((string)row[0], Values.ToInt64(row[3]));
					return new SqlError(547, 16, "The " + statement + " statement conflicted with the REFERENCE constraint \"" + key[0] + "\". The conflict occurred in database \"" + this.Database + "\", table \"dbo." + row[0] + "\", column '" + key[2] + "'.", false);
				}
				return new SqlError(547, 16, "The " + statement + " statement conflicted with a FOREIGN KEY constraint.", false);
			}
			finally
			{
				this.Execute("ROLLBACK TO fk_probe");
				this.Execute("RELEASE fk_probe");
				this.Execute("PRAGMA defer_foreign_keys = OFF");
			}
		}

		/// <summary>
		/// The name, parent table, child column and parent column of a table's foreign key, by
		/// SQLite's key id.
		/// </summary>
		private string[] ForeignKey(string table, long id)
		{
			string[] key = new string[4];
			foreach (object[] row in this.Query("SELECT id, \"table\", \"from\", \"to\" FROM pragma_foreign_key_list(?)", null, new object[] { table }).Rows)
			{
				if (Values.ToInt64(row[0]) != id)
					continue;
				key[1] = (string)row[1];
				key[2] = (string)row[2];
				key[3] = row[3] as string;
				break;
			}
			if (key[3] == null)
				key[3] = this.Query("SELECT name FROM pragma_table_info(?) WHERE pk = 1", null, new object[] { key[1] }).Rows[0][0] as string;
			key[0] = "FK__" + table + "__" + key[2];
			TableInfo info = Catalog.Table(table);
			if (info != null)
			{
				foreach (Constraint constraint in info.ForeignKeys)
				{
					if (constraint.Parent.Equals(key[1], StringComparison.OrdinalIgnoreCase) && constraint.Columns[0].Equals(key[2], StringComparison.OrdinalIgnoreCase))
						key[0] = constraint.Name;
				}
			}
			return key;
		}

		#endregion
	}
}
