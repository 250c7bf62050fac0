// A stand-in for SQL Server written for this project: runs the T-SQL of one client connection on
// its own SQLite connection, statement by statement, and writes the reply tokens.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Security;
	using System.Text;
	using System.Xml;
	using Microsoft.Data.Sqlite;
	using SQLitePCL;

	/// <summary>
	/// A T-SQL variable or parameter.
	/// </summary>
	public sealed class Variable
	{
		public string Name;
		public SqlType Type;
		public object Value;
	}

	/// <summary>
	/// The variables of a batch or procedure call and how it ends.
	/// </summary>
	public sealed class Scope
	{
		public Dictionary<string, Variable> Variables = new Dictionary<string, Variable>();
		public string Procedure;
		/// <summary>
		/// Statements inside sp_executesql or a procedure end with DONEINPROC.
		/// </summary>
		public bool InProcedure;
		public bool NoCount;
		public bool Returned;
		public int ReturnValue;

		public Variable Find(string name)
		{
			Variable variable;
			this.Variables.TryGetValue(name, out variable);
			return variable;
		}

		public Variable Declare(string name, SqlType type, object value)
		{
			Variable variable = new Variable();
			variable.Name = name;
			variable.Type = type;
			variable.Value = value;
			this.Variables[name] = variable;
			return variable;
		}
	}

	/// <summary>
	/// An argument of a procedure call.
	/// </summary>
	public sealed class Argument
	{
		/// <summary>
		/// The lower-case parameter name when given as @p = value.
		/// </summary>
		public string Name;
		public object Value;
		public bool Output;
		/// <summary>
		/// The caller's variable that an OUTPUT argument is written back to.
		/// </summary>
		public string Target;
		/// <summary>
		/// The parameter the argument was bound to.
		/// </summary>
		public string Parameter;
	}

	/// <summary>
	/// What SQLite gave back for one statement.
	/// </summary>
	public sealed class QueryResult
	{
		public string[] Names;
		public string[] Types;
		public List<object[]> Rows = new List<object[]>();
		public int Changes;
		public long LastRowId;
	}

	/// <summary>
	/// One client connection's state and its T-SQL interpreter.
	/// </summary>
	public sealed partial class Session : IDisposable
	{
		private static long transactionCounter;
		/// <summary>
		/// Set by the environment variable SQLSERVER_STANDIN_TRACE: each SQLite statement is written
		/// to standard error.
		/// </summary>
		private static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") != null;

		public SqliteConnection Connection;
		public TokenWriter Out = new TokenWriter();
		public string Database = "Draverix";
		public int Spid;
		public bool NoCount;
		public bool InTransaction;
		/// <summary>
		/// Every error reported, for the schema run at start.
		/// </summary>
		public List<string> Errors = new List<string>();
		private long transactionId;
		private object scopeIdentity;
		private List<string> identityInsert = new List<string>();
		private Translator translator;

		public Session(string path, int spid)
		{
			this.Spid = spid;
			this.Connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
			this.Connection.Open();
			Functions.Register(this.Connection);
			this.translator = new Translator(this);
			this.Execute("PRAGMA foreign_keys = ON");
			this.Execute("PRAGMA busy_timeout = 10000");
		}

		public void Dispose()
		{
			this.Connection.Dispose();
		}

		/// <summary>
		/// What sp_reset_connection does when a pooled connection is used again.
		/// </summary>
		public void Reset()
		{
			// Only NOCOUNT, IDENTITY_INSERT and an open transaction are reset here, whereas SQL
			// Server's sp_reset_connection also drops temporary tables made on the connection and
			// resets its other SET options.
			this.NoCount = false;
			this.identityInsert.Clear();
			if (this.InTransaction)
			{
				this.Execute("ROLLBACK");
				this.InTransaction = false;
			}
		}

		#region SQLite

		/// <summary>
		/// Runs one SQLite statement. Named parameters are the scope's variables; ? parameters
		/// take the arguments in order.
		/// </summary>
		public QueryResult Query(string sql, Scope scope, object[] arguments)
		{
			sqlite3 db = this.Connection.Handle;
			sqlite3_stmt statement;
			string tail;
			if (Trace)
				Console.Error.WriteLine("sqlite: " + sql);
			int rc = raw.sqlite3_prepare_v2(db, sql, out statement, out tail);
			if (rc != raw.SQLITE_OK)
				throw this.Failure(rc);
			try
			{
				int count = raw.sqlite3_bind_parameter_count(statement);
				for (int p = 1; p <= count; p++)
				{
					string name = raw.sqlite3_bind_parameter_name(statement, p).utf8_to_string();
					object value;
					if (name == null || name.StartsWith("?"))
					{
						value = arguments[p - 1];
					}
					else if (name == "@__scope_identity")
					{
						value = this.scopeIdentity;
					}
					else
					{
						Variable variable = scope == null ? null : scope.Find(name);
						if (variable == null)
							throw new SqlError(137, 15, "Must declare the scalar variable \"" + name + "\".", true);
						value = variable.Value;
					}
					Bind(statement, p, value);
				}
				QueryResult result = new QueryResult();
				int columns = raw.sqlite3_column_count(statement);
				result.Names = new string[columns];
				result.Types = new string[columns];
				for (int c = 0; c < columns; c++)
				{
					result.Names[c] = raw.sqlite3_column_name(statement, c).utf8_to_string();
					result.Types[c] = raw.sqlite3_column_decltype(statement, c).utf8_to_string();
				}
				while ((rc = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
				{
					object[] row = new object[columns];
					for (int c = 0; c < columns; c++)
						row[c] = ColumnValue(statement, c);
					result.Rows.Add(row);
				}
				if (rc != raw.SQLITE_DONE)
					throw this.Failure(rc);
				result.Changes = raw.sqlite3_changes(db);
				result.LastRowId = raw.sqlite3_last_insert_rowid(db);
				return result;
			}
			finally
			{
				statement.Dispose();
			}
		}

		public void Execute(string sql)
		{
			this.Query(sql, null, null);
		}

		private SqliteFailure Failure(int rc)
		{
			sqlite3 db = this.Connection.Handle;
			return new SqliteFailure(rc, raw.sqlite3_extended_errcode(db), raw.sqlite3_errmsg(db).utf8_to_string());
		}

		private static void Bind(sqlite3_stmt statement, int index, object value)
		{
			if (Values.IsNull(value))
				raw.sqlite3_bind_null(statement, index);
			else if (value is long)
				raw.sqlite3_bind_int64(statement, index, (long)value);
			else if (value is int)
				raw.sqlite3_bind_int64(statement, index, (int)value);
			else if (value is double)
				raw.sqlite3_bind_double(statement, index, (double)value);
			else if (value is byte[])
				raw.sqlite3_bind_blob(statement, index, (byte[])value);
			else
				raw.sqlite3_bind_text(statement, index, Values.ToText(value));
		}

		private static object ColumnValue(sqlite3_stmt statement, int column)
		{
			switch (raw.sqlite3_column_type(statement, column))
			{
				case raw.SQLITE_INTEGER:
					return raw.sqlite3_column_int64(statement, column);
				case raw.SQLITE_FLOAT:
					return raw.sqlite3_column_double(statement, column);
				case raw.SQLITE_TEXT:
					return raw.sqlite3_column_text(statement, column).utf8_to_string();
				case raw.SQLITE_BLOB:
					return raw.sqlite3_column_blob(statement, column).ToArray();
				default:
					return null;
			}
		}

		/// <summary>
		/// The declared type of a table or view column, as SQLite keeps it; null if none.
		/// </summary>
		public string DeclaredType(string table, string column)
		{
			QueryResult result = this.Query("SELECT type FROM pragma_table_info(?) WHERE name = ? COLLATE NOCASE", null, new object[] { table, column });
			return result.Rows.Count == 0 ? null : result.Rows[0][0] as string;
		}

		#endregion

		#region Batches, RPC and transactions

		/// <summary>
		/// Runs a SQL batch (or one part of a schema file) and ends its reply.
		/// </summary>
		public void RunBatch(string text)
		{
			Scope scope = new Scope();
			scope.NoCount = this.NoCount;
			this.Run(text, scope);
			this.NoCount = scope.NoCount;
			this.Out.Done(TokenWriter.DoneToken, 0, 0, 0);
		}

		/// <summary>
		/// Runs an RPC: sp_executesql or a stored procedure by name; then the return status, the
		/// output parameters and DONEPROC.
		/// </summary>
		public void RunRpc(string name, List<Argument> arguments, List<SqlType> types)
		{
			Scope caller = new Scope();
			caller.NoCount = this.NoCount;
			Scope scope = caller;
			try
			{
				scope = this.Call(name, arguments, caller);
			}
			catch (SqlError error)
			{
				this.Report(error, caller);
			}
			catch (BatchAbort)
			{
			}
			catch (Exception failure)
			{
				this.Report(Unexpected(failure), caller);
			}
			this.Out.ReturnStatus(scope.ReturnValue);
			for (int i = 0; i < arguments.Count; i++)
			{
				if (!arguments[i].Output)
					continue;
				Variable variable = scope.Find(arguments[i].Parameter == null ? arguments[i].Name : arguments[i].Parameter);
				object value = variable == null ? null : Values.ConvertTo(variable.Value, types[i], 0);
				this.Out.ReturnValue(i, arguments[i].Target, types[i], value);
			}
			this.Out.Done(TokenWriter.DoneProcToken, 0, 0, 0);
		}

		private void Run(string text, Scope scope)
		{
			try
			{
				List<Statement> statements = Parser.Parse(Lexer.Tokenize(text));
				// A procedure named as the first statement of a batch runs without EXEC.
				if (statements.Count > 0 && statements[0].Kind == Statement.Simple && statements[0].Tokens[0].IsName && !Parser.IsStartWord(statements[0].Tokens[0]))
					statements[0].Tokens.Insert(0, new Token(TokenKind.Word, "EXEC", 1));
				this.RunList(statements, scope);
			}
			catch (SqlError error)
			{
				this.Report(error, scope);
			}
			catch (BatchAbort)
			{
			}
			catch (Exception failure)
			{
				this.Report(Unexpected(failure), scope);
			}
		}

		private static SqlError Unexpected(Exception failure)
		{
			Console.Error.WriteLine(failure.ToString());
			return new SqlError(50000, 16, "SQL Server stand-in: " + failure.Message, true);
		}

		private void RunList(List<Statement> statements, Scope scope)
		{
			foreach (Statement statement in statements)
			{
				if (scope.Returned)
					return;
				this.RunStatement(statement, scope);
			}
		}

		private void RunStatement(Statement statement, Scope scope)
		{
			if (statement.Kind == Statement.Block)
			{
				this.RunList(statement.Children, scope);
				return;
			}
			try
			{
				if (statement.Kind == Statement.If)
				{
					if (this.Condition(statement.Tokens, scope))
						this.RunStatement(statement.Children[0], scope);
					else if (statement.Children.Count > 1)
						this.RunStatement(statement.Children[1], scope);
					return;
				}
				this.RunSimple(statement.Tokens, scope);
			}
			catch (SqlError error)
			{
				this.Report(error, scope);
				if (error.AbortsBatch)
					throw new BatchAbort();
			}
		}

		/// <summary>
		/// Sends an error and the DONE that marks it; a deadlock also rolls the transaction back.
		/// </summary>
		public void Report(SqlError error, Scope scope)
		{
			if (error.RollsBack && this.InTransaction)
			{
				if (raw.sqlite3_get_autocommit(this.Connection.Handle) == 0)
					this.Execute("ROLLBACK");
				this.EndTransaction(10);
			}
			this.Out.Message(error.Number, error.State, error.Class, error.Message, scope.Procedure, error.Line);
			this.Out.Done(scope.InProcedure ? TokenWriter.DoneInProcToken : TokenWriter.DoneToken, TokenWriter.DoneMore | TokenWriter.DoneError, 0, 0);
			this.Errors.Add(error.Number.ToString(CultureInfo.InvariantCulture) + ": " + error.Message);
			if (this.InTransaction && raw.sqlite3_get_autocommit(this.Connection.Handle) != 0)
				this.EndTransaction(10);
		}

		private void Done(Scope scope, int command, long count)
		{
			byte token = scope.InProcedure ? TokenWriter.DoneInProcToken : TokenWriter.DoneToken;
			this.Out.Done(token, TokenWriter.DoneMore | (scope.NoCount ? 0 : TokenWriter.DoneCount), command, count);
		}

		public void Begin()
		{
			// SQLite's BEGIN fails inside an open transaction, so a nested BEGIN TRANSACTION ends
			// in an error here; SQL Server nests it by raising @@TRANCOUNT, and only the outermost
			// COMMIT commits.
			this.Execute("BEGIN");
			this.InTransaction = true;
			this.transactionId = System.Threading.Interlocked.Increment(ref transactionCounter);
			this.Out.EnvChange(8, BitConverter.GetBytes(this.transactionId), new byte[0]);
		}

		public void Commit()
		{
			if (!this.InTransaction)
				throw new SqlError(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", false);
			try
			{
				this.Execute("COMMIT");
			}
			catch (SqliteFailure failure)
			{
				throw this.Describe(failure, null, null, null, null);
			}
			this.EndTransaction(9);
		}

		public void Rollback()
		{
			if (!this.InTransaction)
				throw new SqlError(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", false);
			this.Execute("ROLLBACK");
			this.EndTransaction(10);
		}

		private void EndTransaction(byte type)
		{
			this.InTransaction = false;
			this.Out.EnvChange(type, new byte[0], BitConverter.GetBytes(this.transactionId));
		}

		#endregion

		#region Statements

		private void RunSimple(List<Token> t, Scope scope)
		{
			Token first = t[0];
			string word = first.Kind == TokenKind.Word ? first.Text.ToUpperInvariant() : string.Empty;
			try
			{
				switch (word)
				{
					case "SELECT":
						this.Select(t, scope);
						break;
					case "INSERT":
					case "UPDATE":
					case "DELETE":
						this.Change(t, scope);
						break;
					case "DECLARE":
						this.Declare(t, scope);
						break;
					case "SET":
						this.Set(t, scope);
						break;
					case "EXEC":
					case "EXECUTE":
						this.Exec(t, scope);
						break;
					case "RETURN":
						scope.ReturnValue = t.Count > 1 ? (int)Values.ToInt64(this.Evaluate(t.GetRange(1, t.Count - 1), scope) ?? 0L) : 0;
						scope.Returned = true;
						break;
					case "READTEXT":
						this.ReadText(t, scope);
						break;
					case "UPDATETEXT":
						this.UpdateText(t, scope);
						break;
					case "RAISERROR":
						this.RaiseError(t, scope);
						break;
					case "CREATE":
						this.Create(t, scope);
						break;
					case "DROP":
						this.Drop(t);
						break;
					// PRINT sends nothing and USE keeps the same database here, while SQL Server
					// returns PRINT text to the client as an informational message and USE
					// switches the current database.
					case "PRINT":
					case "USE":
						break;
					case "BEGIN":
						this.Begin();
						break;
					case "COMMIT":
						this.Commit();
						break;
					case "ROLLBACK":
						this.Rollback();
						break;
					default:
						throw SqlError.Syntax(first.Line, first.Text);
				}
			}
			catch (SqliteFailure failure)
			{
				throw this.Describe(failure, null, null, null, scope);
			}
		}

		/// <summary>
		/// The value of a T-SQL expression, worked out by SQLite.
		/// </summary>
		private object Evaluate(List<Token> expression, Scope scope)
		{
			if (expression.Count == 1 && expression[0].Kind == TokenKind.Variable && expression[0].Text != "@@identity")
				return this.VariableOf(scope, expression[0].Text).Value;
			QueryResult result = this.Query("SELECT" + this.translator.Translate(expression), scope, null);
			return result.Rows[0][0];
		}

		private bool Condition(List<Token> condition, Scope scope)
		{
			QueryResult result = this.Query("SELECT CASE WHEN" + this.translator.Translate(condition) + " THEN 1 ELSE 0 END", scope, null);
			return Values.ToInt64(result.Rows[0][0]) == 1;
		}

		private Variable VariableOf(Scope scope, string name)
		{
			Variable variable = scope.Find(name);
			if (variable == null)
				throw new SqlError(137, 15, "Must declare the scalar variable \"" + name + "\".", true);
			return variable;
		}

		private void Assign(Scope scope, string name, object value)
		{
			Variable variable = this.VariableOf(scope, name);
			variable.Value = Values.ConvertTo(value, variable.Type, 0);
		}

		private static bool IsAssignment(List<Token> t, int[] item)
		{
			return item[1] - item[0] >= 3 && t[item[0]].Kind == TokenKind.Variable && t[item[0] + 1].IsSymbol("=");
		}

		/// <summary>
		/// SELECT: a result set, or values assigned to variables (SELECT @a = x, @b = y FROM ...),
		/// or one XML value for FOR XML.
		/// </summary>
		private void Select(List<Token> statement, Scope scope)
		{
			List<Token> t = this.translator.Prepare(statement);
			int forXml = -1;
			for (int i = Translator.FindTopLevel(t, 0, t.Count, "FOR"); i >= 0 && i + 1 < t.Count; i = Translator.FindTopLevel(t, i + 1, t.Count, "FOR"))
			{
				if (t[i + 1].Is("XML"))
				{
					forXml = i;
					break;
				}
			}
			List<Token> query = forXml < 0 ? t : t.GetRange(0, forXml);
			SelectShape shape = Translator.Shape(query);
			if (shape.Items.Count > 0 && IsAssignment(query, shape.Items[0]))
			{
				List<Token> select = query.GetRange(0, shape.ItemsStart);
				List<string> targets = new List<string>();
				foreach (int[] item in shape.Items)
				{
					if (!IsAssignment(query, item))
						throw new SqlError(141, 15, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", true);
					if (targets.Count > 0)
						select.Add(new Token(TokenKind.Symbol, ",", query[item[0]].Line));
					targets.Add(query[item[0]].Text);
					select.AddRange(query.GetRange(item[0] + 2, item[1] - item[0] - 2));
				}
				select.AddRange(query.GetRange(shape.ItemsEnd, query.Count - shape.ItemsEnd));
				QueryResult assigned = this.Query(this.translator.Translate(select), scope, null);
				foreach (object[] row in assigned.Rows)
				{
					for (int k = 0; k < targets.Count; k++)
						this.Assign(scope, targets[k], row[k]);
				}
				this.Done(scope, TokenWriter.CommandSelect, assigned.Rows.Count);
				return;
			}
			QueryResult result = this.Query(this.translator.Translate(query), scope, null);
			List<Column> columns = new List<Column>();
			bool matched = shape.Items.Count == result.Names.Length;
			for (int c = 0; c < result.Names.Length; c++)
			{
				SqlType type = SqlType.Parse(result.Types[c]);
				string name = result.Names[c];
				if (matched)
				{
					int[] item = shape.Items[c];
					if (type == null)
						type = this.translator.InferType(query, item[0], item[1], scope, shape.Tables);
					if (!Translator.IsPlainColumn(query, item[0], item[1]) && Translator.AliasStart(query, item[0], item[1]) == item[1] && !query[item[1] - 1].IsSymbol("*"))
						name = string.Empty;
				}
				if (type == null && !matched)
					type = this.translator.LookupColumnType(shape.Tables, name);
				if (type == null)
					type = SqlType.FromValues(result.Rows, c);
				columns.Add(new Column(name, type.FitTo(result.Rows, c)));
			}
			List<object[]> rows = result.Rows;
			if (forXml >= 0)
			{
				string xml = ForXml(t, forXml + 2, shape, columns, rows);
				columns = new List<Column>();
				// The result is always one ntext column, even with the TYPE directive, for which
				// SQL Server returns a value of the xml type.
				columns.Add(new Column("XML_F52E2B61-18A1-11d1-B105-00805F49916B", SqlType.Parse("ntext")));
				rows = new List<object[]>();
				if (xml.Length > 0)
					rows.Add(new object[] { xml });
			}
			this.Out.ColumnMetadata(columns);
			foreach (object[] row in rows)
				this.Out.Row(columns, row);
			this.Done(scope, TokenWriter.CommandSelect, rows.Count);
		}

		/// <summary>
		/// FOR XML RAW, AUTO or PATH, with ELEMENTS and ROOT.
		/// </summary>
		private static string ForXml(List<Token> t, int i, SelectShape shape, List<Column> columns, List<object[]> rows)
		{
			string mode = i < t.Count ? t[i].Text.ToUpperInvariant() : "RAW";
			i++;
			string element = mode == "AUTO" && shape.Tables.Count > 0 ? shape.Tables[0] : "row";
			if (i + 1 < t.Count && t[i].IsSymbol("("))
			{
				element = t[i + 1].Text;
				i += 3;
			}
			bool elements = mode == "PATH";
			string root = null;
			for (; i < t.Count; i++)
			{
				if (t[i].Is("ELEMENTS"))
				{
					elements = true;
				}
				else if (t[i].Is("ROOT"))
				{
					root = "root";
					if (i + 2 < t.Count && t[i + 1].IsSymbol("("))
					{
						root = t[i + 2].Text;
						i += 3;
					}
				}
			}
			StringBuilder xml = new StringBuilder();
			foreach (object[] row in rows)
			{
				StringBuilder attributes = new StringBuilder();
				StringBuilder children = new StringBuilder();
				for (int c = 0; c < columns.Count; c++)
				{
					if (Values.IsNull(row[c]))
						continue;
					// Names are only encoded, so a PATH column named a/b becomes one encoded
					// element rather than the nested a and b elements SQL Server builds, and AUTO
					// gives flat rows without nesting the rows of joined tables.
					string name = XmlConvert.EncodeLocalName(columns[c].Name.TrimStart('@'));
					string value = SecurityElement.Escape(XmlText(columns[c].Type, row[c]));
					if (!elements || columns[c].Name.StartsWith("@"))
						attributes.Append(' ').Append(name).Append("=\"").Append(value).Append('"');
					else
						children.Append('<').Append(name).Append('>').Append(value).Append("</").Append(name).Append('>');
				}
				xml.Append('<').Append(element).Append(attributes.ToString());
				if (children.Length == 0)
					xml.Append("/>");
				else
					xml.Append('>').Append(children.ToString()).Append("</").Append(element).Append('>');
			}
			if (root != null && xml.Length > 0)
				return "<" + root + ">" + xml.ToString() + "</" + root + ">";
			return xml.ToString();
		}

		private static string XmlText(SqlType type, object value)
		{
			switch (type.Tds)
			{
				case 0x6F:
					return Values.DateOf(Values.ToDays(value)).ToString("yyyy-MM-ddTHH:mm:ss.FFF", CultureInfo.InvariantCulture);
				case 0x26:
				case 0x68:
					return Values.ToInt64(value).ToString(CultureInfo.InvariantCulture);
				case 0x6A:
				case 0x6E:
					return Values.ToDecimal(value).ToString(CultureInfo.InvariantCulture);
				default:
					if (type.IsBinary)
						return Convert.ToBase64String(Values.ToBytes(value));
					return Values.ToText(value);
			}
		}

		/// <summary>
		/// INSERT, UPDATE and DELETE. An UPDATE may also assign variables in its SET list
		/// (SET @Pointer = TEXTPTR(c)); those are read from the rows before they change.
		/// </summary>
		private void Change(List<Token> statement, Scope scope)
		{
			List<Token> t = this.translator.Prepare(statement);
			string kind = t[0].Text.ToUpperInvariant();
			int command = kind == "INSERT" ? TokenWriter.CommandInsert : (kind == "UPDATE" ? TokenWriter.CommandUpdate : TokenWriter.CommandDelete);
			if (kind == "INSERT" && t.Count > 1 && !t[1].Is("INTO"))
				t.Insert(1, new Token(TokenKind.Word, "INTO", t[0].Line));
			if (kind == "DELETE" && t.Count > 1 && !t[1].Is("FROM"))
				t.Insert(1, new Token(TokenKind.Word, "FROM", t[0].Line));
			int target = kind == "UPDATE" ? 1 : 2;
			if (target >= t.Count || !t[target].IsName)
				throw SqlError.Syntax(t[0].Line, t[0].Text);
			string table = t[target].Text;
			TableInfo info = Catalog.Table(table);
			if (kind == "INSERT" && info != null && info.Identity != null && !this.identityInsert.Contains(table.ToLowerInvariant()) && target + 1 < t.Count && t[target + 1].IsSymbol("("))
			{
				int close = Translator.Match(t, target + 1);
				for (int i = target + 2; i < close; i++)
				{
					if (t[i].IsName && t[i].Text.Equals(info.Identity, StringComparison.OrdinalIgnoreCase))
						throw new SqlError(544, 16, "Cannot insert explicit value for identity column in table '" + info.Name + "' when IDENTITY_INSERT is set to OFF.", false);
				}
			}
			if (kind == "UPDATE")
			{
				int set = Translator.FindTopLevel(t, 2, t.Count, "SET");
				int stop = set < 0 ? -1 : Translator.FindTopLevel(t, set + 1, t.Count, "WHERE");
				if (set < 0)
					throw SqlError.Syntax(t[0].Line, table);
				if (stop < 0)
					stop = t.Count;
				List<Token> select = new List<Token>();
				List<Token> remaining = new List<Token>();
				List<string> targets = new List<string>();
				foreach (int[] item in Translator.Split(t, set + 1, stop))
				{
					List<Token> part = IsAssignment(t, item) ? select : remaining;
					if (part.Count > 0)
						part.Add(new Token(TokenKind.Symbol, ",", t[0].Line));
					if (IsAssignment(t, item))
					{
						targets.Add(t[item[0]].Text);
						part.AddRange(t.GetRange(item[0] + 2, item[1] - item[0] - 2));
					}
					else
					{
						part.AddRange(t.GetRange(item[0], item[1] - item[0]));
					}
				}
				if (targets.Count > 0)
				{
					select.Insert(0, new Token(TokenKind.Word, "SELECT", t[0].Line));
					select.Add(new Token(TokenKind.Word, "FROM", t[0].Line));
					select.Add(t[1]);
					select.AddRange(t.GetRange(stop, t.Count - stop));
					QueryResult read = this.Query(this.translator.Translate(select), scope, null);
					foreach (object[] row in read.Rows)
					{
						for (int k = 0; k < targets.Count; k++)
							this.Assign(scope, targets[k], row[k]);
					}
					if (remaining.Count == 0)
					{
						this.Done(scope, command, read.Rows.Count);
						return;
					}
					List<Token> rest = t.GetRange(0, set + 1);
					rest.AddRange(remaining);
					rest.AddRange(t.GetRange(stop, t.Count - stop));
					t = rest;
				}
			}
			string sql = this.translator.Translate(t);
			QueryResult result;
			try
			{
				result = this.Query(sql, scope, null);
			}
			catch (SqliteFailure failure)
			{
				throw this.Describe(failure, kind, table, sql, scope);
			}
			if (kind == "INSERT" && info != null && info.Identity != null && result.Changes > 0)
				this.scopeIdentity = result.LastRowId;
			this.Done(scope, command, result.Changes);
		}

		/// <summary>
		/// DECLARE @a type [= value], ...
		/// </summary>
		private void Declare(List<Token> t, Scope scope)
		{
			foreach (int[] part in Translator.Split(t, 1, t.Count))
			{
				int a = part[0];
				if (t[a].Kind != TokenKind.Variable)
					throw SqlError.Syntax(t[a].Line, t[a].Text);
				string name = t[a].Text;
				a++;
				if (a < part[1] && t[a].Is("AS"))
					a++;
				int equals = Translator.FindTopLevel(t, a, part[1], "=");
				int typeEnd = equals < 0 ? part[1] : equals;
				SqlType type = SqlType.Parse(Translator.TypeText(t, a, typeEnd));
				if (type == null)
					throw SqlError.Syntax(t[a].Line, Translator.TypeText(t, a, typeEnd));
				if (scope.Find(name) != null)
					throw new SqlError(134, 15, "The variable name '" + name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.", true);
				object value = equals < 0 ? null : Values.ConvertTo(this.Evaluate(t.GetRange(equals + 1, part[1] - equals - 1), scope), type, 0);
				scope.Declare(name, type, value);
			}
		}

		/// <summary>
		/// SET @v = value, SET NOCOUNT, SET IDENTITY_INSERT; other options are accepted and ignored.
		/// </summary>
		private void Set(List<Token> t, Scope scope)
		{
			if (t.Count >= 3 && t[1].Kind == TokenKind.Variable && t[2].IsSymbol("="))
			{
				this.Assign(scope, t[1].Text, this.Evaluate(t.GetRange(3, t.Count - 3), scope));
			}
			else if (t.Count >= 3 && t[1].Is("NOCOUNT"))
			{
				scope.NoCount = t[2].Is("ON");
			}
			else if (t.Count >= 3 && t[1].Is("IDENTITY_INSERT"))
			{
				List<Token> clean = Translator.Clean(t);
				string table = clean[2].Text.ToLowerInvariant();
				// Several tables may have IDENTITY_INSERT ON at once here; SQL Server allows it
				// for only one table per session and fails with error 8107 for a second.
				this.identityInsert.Remove(table);
				if (clean[clean.Count - 1].Is("ON"))
					this.identityInsert.Add(table);
			}
		}

		/// <summary>
		/// EXEC [@rc =] procedure [@p =] value [OUTPUT], ...
		/// </summary>
		private void Exec(List<Token> t, Scope scope)
		{
			t = Translator.Clean(t);
			int i = 1;
			string status = null;
			if (i + 1 < t.Count && t[i].Kind == TokenKind.Variable && t[i + 1].IsSymbol("="))
			{
				status = t[i].Text;
				i += 2;
			}
			if (i >= t.Count || !t[i].IsName)
				throw SqlError.Syntax(t[0].Line, t[0].Text);
			string name = t[i].Text;
			List<Argument> arguments = new List<Argument>();
			foreach (int[] range in Translator.Split(t, i + 1, t.Count))
			{
				int a = range[0];
				int b = range[1];
				Argument argument = new Argument();
				if (b - a >= 3 && t[a].Kind == TokenKind.Variable && t[a + 1].IsSymbol("="))
				{
					argument.Name = t[a].Text;
					a += 2;
				}
				if (b - a >= 2 && (t[b - 1].Is("OUTPUT") || t[b - 1].Is("OUT")))
				{
					argument.Output = true;
					b--;
				}
				if (b - a == 1 && t[a].Kind == TokenKind.Variable)
					argument.Target = t[a].Text;
				argument.Value = this.Evaluate(t.GetRange(a, b - a), scope);
				arguments.Add(argument);
			}
			Scope callee = this.Call(name, arguments, scope);
			foreach (Argument argument in arguments)
			{
				// The value is copied back whenever the call says OUTPUT, even for a parameter
				// declared without OUTPUT; SQL Server rejects such a call with error 8162.
				if (argument.Output && argument.Target != null && argument.Parameter != null)
					this.Assign(scope, argument.Target, callee.Find(argument.Parameter).Value);
			}
			if (status != null)
				this.Assign(scope, status, (long)callee.ReturnValue);
		}

		/// <summary>
		/// Runs sp_executesql or a stored procedure in a scope of its own and returns that scope.
		/// </summary>
		private Scope Call(string name, List<Argument> arguments, Scope caller)
		{
			Scope scope = new Scope();
			scope.InProcedure = true;
			scope.NoCount = caller.NoCount;
			if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				string text = arguments.Count > 0 ? Values.ToText(arguments[0].Value) : string.Empty;
				Dictionary<string, SqlType> declared = new Dictionary<string, SqlType>();
				if (arguments.Count > 1 && arguments[1].Value is string)
				{
					List<Token> list = Lexer.Tokenize((string)arguments[1].Value);
					foreach (int[] part in Translator.Split(list, 0, list.Count))
					{
						int end = part[1];
						if (end - part[0] >= 2 && (list[end - 1].Is("OUTPUT") || list[end - 1].Is("OUT")))
							end--;
						declared[list[part[0]].Text] = SqlType.Parse(Translator.TypeText(list, part[0] + 1, end));
					}
				}
				for (int i = 2; i < arguments.Count; i++)
				{
					Argument argument = arguments[i];
					if (argument.Name == null || argument.Name.Length == 0)
						throw new SqlError(8178, 16, "The parameterized query expects a parameter which was not supplied.", false);
					SqlType type;
					declared.TryGetValue(argument.Name, out type);
					argument.Parameter = argument.Name;
					scope.Declare(argument.Name, type, Values.ConvertTo(argument.Value, type, 0));
				}
				this.Run(text, scope);
				return scope;
			}
			Procedure procedure = Catalog.Procedure(name);
			if (procedure == null)
				throw new SqlError(2812, 16, "Could not find stored procedure '" + name + "'.", false);
			scope.Procedure = procedure.Name;
			bool[] supplied = new bool[procedure.Parameters.Count];
			foreach (Parameter parameter in procedure.Parameters)
				scope.Declare(parameter.Name, parameter.Type, null);
			int position = 0;
			foreach (Argument argument in arguments)
			{
				// Named and positional arguments may be mixed in any order here; SQL Server
				// requires every argument after a named one to be named as well.
				int index = argument.Name != null && argument.Name.Length > 0 ? procedure.IndexOf(argument.Name) : position++;
				if (index < 0)
					throw new SqlError(8145, 16, argument.Name + " is not a parameter for procedure " + procedure.Name + ".", false);
				if (index >= procedure.Parameters.Count)
					throw new SqlError(8144, 16, "Procedure or function " + procedure.Name + " has too many arguments specified.", false);
				Parameter parameter = procedure.Parameters[index];
				argument.Parameter = parameter.Name;
				scope.Find(parameter.Name).Value = Values.ConvertTo(argument.Value, parameter.Type, 0);
				supplied[index] = true;
			}
			for (int i = 0; i < supplied.Length; i++)
			{
				Parameter parameter = procedure.Parameters[i];
				if (supplied[i])
					continue;
				if (parameter.Default == null)
					throw new SqlError(201, 16, "Procedure or function '" + procedure.Name + "' expects parameter '" + parameter.Name + "', which was not supplied.", false);
				scope.Find(parameter.Name).Value = Values.ConvertTo(this.Evaluate(parameter.Default, scope), parameter.Type, 0);
			}
			this.RunList(Parser.Parse(procedure.Body), scope);
			return scope;
		}

		/// <summary>
		/// RAISERROR('text %s', severity, state, arguments...): error 50000.
		/// </summary>
		private void RaiseError(List<Token> t, Scope scope)
		{
			if (t.Count < 2 || !t[1].IsSymbol("("))
				throw SqlError.Syntax(t[0].Line, t[0].Text);
			List<object> values = new List<object>();
			foreach (int[] part in Translator.Split(t, 2, Translator.Match(t, 1)))
				values.Add(this.Evaluate(t.GetRange(part[0], part[1] - part[0]), scope));
			string format = values.Count > 0 ? Values.ToText(values[0]) : string.Empty;
			byte severity = (byte)(values.Count > 1 ? Values.ToInt64(values[1]) : 16);
			byte state = (byte)(values.Count > 2 ? Values.ToInt64(values[2]) : 1);
			StringBuilder message = new StringBuilder();
			int next = 3;
			for (int i = 0; i < format.Length; i++)
			{
				if (format[i] == '%' && i + 1 < format.Length)
				{
					if (format[i + 1] == '%')
					{
						message.Append('%');
						i++;
						continue;
					}
					int end = i + 1;
					// Flags, width and precision are skipped and the argument is written as plain
					// text, so %5d or %.3s come out unpadded and uncut; SQL Server's RAISERROR
					// applies them.
					while (end < format.Length && "-+ #0123456789.lh".IndexOf(format[end]) >= 0)
						end++;
					if (end < format.Length && "sdiuxXo".IndexOf(format[end]) >= 0)
					{
						message.Append(next < values.Count ? Values.ToText(values[next]) : "(null)");
						next++;
						i = end;
						continue;
					}
				}
				message.Append(format[i]);
			}
			SqlError error = new SqlError(50000, severity, message.ToString(), false);
			error.State = state;
			error.Line = t[0].Line;
			if (severity > 10)
			{
				this.Report(error, scope);
				return;
			}
			this.Out.Message(50000, state, severity, error.Message, scope.Procedure, error.Line);
		}

		#endregion

		#region Large values

		private object Operand(Token token, Scope scope)
		{
			switch (token.Kind)
			{
				case TokenKind.Variable:
					return this.VariableOf(scope, token.Text).Value;
				case TokenKind.Number:
					return long.Parse(token.Text, CultureInfo.InvariantCulture);
				case TokenKind.Hex:
					return Convert.FromHexString(token.Text.Length % 2 == 1 ? "0" + token.Text : token.Text);
				case TokenKind.String:
					return token.Text;
				default:
					if (token.Is("NULL"))
						return null;
					throw SqlError.Syntax(token.Line, token.Text);
			}
		}

		/// <summary>
		/// The table, column and row of READTEXT and UPDATETEXT, which name table.column and a
		/// pointer from TEXTPTR.
		/// </summary>
		private long Pointed(List<Token> t, Scope scope, string statement, out string table, out string column)
		{
			if (t.Count < 7 || !t[2].IsSymbol("."))
				throw SqlError.Syntax(t[0].Line, t[0].Text);
			table = t[1].Text;
			column = t[3].Text;
			object pointer = this.Operand(t[4], scope);
			if (Values.IsNull(pointer))
				throw new SqlError(7133, 16, "NULL textptr (text, ntext, or image pointer) passed to " + statement + " function.", false);
			byte[] bytes = Values.ToBytes(pointer);
			if (bytes.Length < 8)
				throw new SqlError(7101, 16, "You cannot use a text pointer for a table with option 'text in row' set to ON.", false);
			return BitConverter.ToInt64(bytes, 0);
		}

		/// <summary>
		/// READTEXT table.column pointer offset size: one row, one column, with the part asked for;
		/// offset and size count characters for text and ntext, bytes for image.
		/// </summary>
		private void ReadText(List<Token> statement, Scope scope)
		{
			List<Token> t = Translator.Clean(statement);
			string table;
			string column;
			long row = this.Pointed(t, scope, "READTEXT", out table, out column);
			long offset = Values.ToInt64(this.Operand(t[5], scope));
			long size = Values.ToInt64(this.Operand(t[6], scope));
			QueryResult result = this.Query("SELECT \"" + column.Replace("\"", "\"\"") + "\" FROM \"" + table.Replace("\"", "\"\"") + "\" WHERE rowid = ?", null, new object[] { row });
			object value = result.Rows.Count == 0 ? null : result.Rows[0][0];
			SqlType type = SqlType.Parse(this.DeclaredType(table, column));
			if (type == null)
				type = SqlType.Parse(value is byte[] ? "image" : "ntext");
			type.Length = 0xFFFF;
			if (value is byte[])
			{
				byte[] bytes = (byte[])value;
				long start = Math.Min(offset, bytes.Length);
				// A size of 0 or less reads to the end here; SQL Server's READTEXT reads 4 KB when
				// the size is 0.
				long count = size <= 0 ? bytes.Length - start : Math.Min(size, bytes.Length - start);
				byte[] part = new byte[count];
				Array.Copy(bytes, start, part, 0, count);
				value = part;
			}
			else if (value != null)
			{
				string text = Values.ToText(value);
				int start = (int)Math.Min(offset, text.Length);
				int count = size <= 0 ? text.Length - start : (int)Math.Min(size, text.Length - start);
				value = text.Substring(start, count);
			}
			List<Column> columns = new List<Column>();
			columns.Add(new Column(column, type));
			this.Out.ColumnMetadata(columns);
			this.Out.Row(columns, new object[] { value });
			this.Done(scope, TokenWriter.CommandSelect, 1);
		}

		/// <summary>
		/// UPDATETEXT table.column pointer offset delete [WITH LOG] [data]: a NULL offset appends,
		/// a NULL delete length removes everything from the offset on.
		/// </summary>
		private void UpdateText(List<Token> statement, Scope scope)
		{
			List<Token> t = Translator.Clean(statement);
			string table;
			string column;
			long row = this.Pointed(t, scope, "UPDATETEXT", out table, out column);
			object offsetValue = this.Operand(t[5], scope);
			object deleteValue = this.Operand(t[6], scope);
			int k = 7;
			if (k + 1 < t.Count && t[k].Is("WITH") && t[k + 1].Is("LOG"))
				k += 2;
			object data = k < t.Count ? this.Operand(t[k], scope) : null;
			string quotedTable = "\"" + table.Replace("\"", "\"\"") + "\"";
			string quotedColumn = "\"" + column.Replace("\"", "\"\"") + "\"";
			QueryResult result = this.Query("SELECT " + quotedColumn + " FROM " + quotedTable + " WHERE rowid = ?", null, new object[] { row });
			if (result.Rows.Count == 0)
				throw new SqlError(7123, 16, "Invalid text pointer value in UPDATETEXT.", false);
			object current = result.Rows[0][0];
			SqlType type = SqlType.Parse(this.DeclaredType(table, column));
			object updated;
			if ((type != null && type.IsBinary) || current is byte[])
			{
				byte[] bytes = Values.IsNull(current) ? new byte[0] : Values.ToBytes(current);
				byte[] inserted = Values.IsNull(data) ? new byte[0] : Values.ToBytes(data);
				int start = Values.IsNull(offsetValue) ? bytes.Length : (int)Math.Min(Values.ToInt64(offsetValue), bytes.Length);
				int removed = Values.IsNull(deleteValue) ? bytes.Length - start : (int)Math.Min(Values.ToInt64(deleteValue), bytes.Length - start);
				byte[] joined = new byte[bytes.Length - removed + inserted.Length];
				Array.Copy(bytes, 0, joined, 0, start);
				Array.Copy(inserted, 0, joined, start, inserted.Length);
				Array.Copy(bytes, start + removed, joined, start + inserted.Length, bytes.Length - start - removed);
				updated = joined;
			}
			else
			{
				string text = Values.IsNull(current) ? string.Empty : Values.ToText(current);
				string inserted = Values.IsNull(data) ? string.Empty : Values.ToText(data);
				int start = Values.IsNull(offsetValue) ? text.Length : (int)Math.Min(Values.ToInt64(offsetValue), text.Length);
				int removed = Values.IsNull(deleteValue) ? text.Length - start : (int)Math.Min(Values.ToInt64(deleteValue), text.Length - start);
				updated = text.Substring(0, start) + inserted + text.Substring(start + removed);
			}
			this.Query("UPDATE " + quotedTable + " SET " + quotedColumn + " = ? WHERE rowid = ?", null, new object[] { updated, row });
		}

		#endregion
	}
}
