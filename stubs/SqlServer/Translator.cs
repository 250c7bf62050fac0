// A stand-in for SQL Server written for this project: turns one T-SQL statement or expression into
// SQLite text, and tells the SQL Server type of a computed result column.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// Where the select list of a SELECT lies, its items and the tables named after FROM and JOIN.
	/// </summary>
	public sealed class SelectShape
	{
		public int ItemsStart;
		public int ItemsEnd;
		public List<int[]> Items;
		public List<string> Tables;
	}

	/// <summary>
	/// Translates T-SQL into SQLite: brackets become double quotes, N'' plain strings, TOP a LIMIT,
	/// ISNULL IFNULL, CONVERT and CAST calls of tds_convert, SCOPE_IDENTITY() the session's last
	/// identity; "dbo." and table hints are dropped and inline table-valued functions are put in
	/// place as subqueries.
	/// </summary>
	public sealed class Translator
	{
		private static readonly string[] Hints = new string[] { "NOLOCK", "ROWLOCK", "HOLDLOCK", "UPDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "NOWAIT", "READCOMMITTED", "READUNCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE" };
		private static readonly string[] ClauseWords = new string[] { "WHERE", "ORDER", "GROUP", "HAVING", "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "ON", "UNION", "FOR", "OPTION", "EXCEPT", "INTERSECT", "SET", "VALUES", "SELECT", "FROM", "INTO" };
		private static readonly string[] ItemEnds = new string[] { "FROM", "INTO", "WHERE", "GROUP", "ORDER", "UNION", "FOR", "HAVING", "EXCEPT", "INTERSECT", "OPTION" };

		private Session session;
		private List<string> tables = new List<string>();

		public Translator(Session session)
		{
			this.session = session;
		}

		/// <summary>
		/// The SQLite text of a T-SQL statement or expression.
		/// </summary>
		public string Translate(List<Token> tokens)
		{
			List<Token> prepared = this.Prepare(tokens);
			this.tables = TablesOf(prepared);
			StringBuilder sql = new StringBuilder();
			this.Emit(prepared, 0, prepared.Count, sql);
			return sql.ToString();
		}

		/// <summary>
		/// Drops "dbo." and table hints.
		/// </summary>
		public static List<Token> Clean(List<Token> tokens)
		{
			List<Token> result = new List<Token>();
			for (int i = 0; i < tokens.Count; i++)
			{
				Token token = tokens[i];
				if (token.IsName && token.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Count && tokens[i + 1].IsSymbol("."))
				{
					i++;
					continue;
				}
				if (token.Is("WITH") && i + 2 < tokens.Count && tokens[i + 1].IsSymbol("(") && IsOneOf(tokens[i + 2], Hints))
				{
					i = Match(tokens, i + 1);
					continue;
				}
				if (token.Is("HOLDLOCK") || token.Is("NOLOCK"))
					continue;
				result.Add(token);
			}
			return result;
		}

		/// <summary>
		/// Cleans the tokens and puts inline table-valued functions in place: fn(@a) becomes
		/// (SELECT ... with @p replaced by (@a)) AS fn.
		/// </summary>
		public List<Token> Prepare(List<Token> tokens)
		{
			List<Token> result = Clean(tokens);
			for (int i = 0; i < result.Count; i++)
			{
				Procedure function = result[i].IsName && i + 1 < result.Count && result[i + 1].IsSymbol("(") && (i == 0 || !result[i - 1].IsSymbol(".")) ? Catalog.Function(result[i].Text) : null;
				if (function == null)
					continue;
				int close = Match(result, i + 1);
				List<int[]> arguments = Split(result, i + 2, close);
				if (arguments.Count != function.Parameters.Count)
					throw new SqlError(313, 16, "An insufficient number of arguments were supplied for the procedure or function " + function.Name + ".", true);
				List<Token> body = new List<Token>();
				body.Add(new Token(TokenKind.Symbol, "(", result[i].Line));
				foreach (Token part in function.Body)
				{
					int index = part.Kind == TokenKind.Variable ? function.IndexOf(part.Text) : -1;
					if (index < 0)
					{
						body.Add(part);
						continue;
					}
					body.Add(new Token(TokenKind.Symbol, "(", part.Line));
					body.AddRange(result.GetRange(arguments[index][0], arguments[index][1] - arguments[index][0]));
					body.Add(new Token(TokenKind.Symbol, ")", part.Line));
				}
				body.Add(new Token(TokenKind.Symbol, ")", result[i].Line));
				bool alias = close + 1 < result.Count && (result[close + 1].Is("AS") || (result[close + 1].IsName && !IsOneOf(result[close + 1], ClauseWords)));
				if (!alias)
				{
					body.Add(new Token(TokenKind.Word, "AS", result[i].Line));
					body.Add(new Token(TokenKind.Quoted, function.Name, result[i].Line));
				}
				result.RemoveRange(i, close - i + 1);
				result.InsertRange(i, body);
				i--;
			}
			return result;
		}

		private string Sub(List<Token> t, int start, int end)
		{
			StringBuilder sql = new StringBuilder();
			this.Emit(t, start, end, sql);
			return sql.ToString();
		}

		private void Emit(List<Token> t, int start, int end, StringBuilder sql)
		{
			List<string> limits = new List<string>();
			limits.Add(null);
			int depth = 0;
			for (int i = start; i < end; i++)
			{
				Token token = t[i];
				switch (token.Kind)
				{
					case TokenKind.Word:
						i = this.EmitWord(t, i, end, sql, limits, depth);
						break;
					case TokenKind.Quoted:
						sql.Append(" \"").Append(token.Text.Replace("\"", "\"\"")).Append('"');
						break;
					case TokenKind.String:
						sql.Append(" '").Append(token.Text.Replace("'", "''")).Append('\'');
						break;
					case TokenKind.Hex:
						sql.Append(" X'").Append(token.Text.Length % 2 == 1 ? "0" + token.Text : token.Text).Append('\'');
						break;
					case TokenKind.Variable:
						sql.Append(' ').Append(token.Text == "@@identity" ? "@__scope_identity" : token.Text);
						break;
					case TokenKind.Symbol:
						if (token.Text == "(")
						{
							depth++;
							if (limits.Count <= depth)
								limits.Add(null);
							else
								limits[depth] = null;
						}
						else if (token.Text == ")" && depth > 0)
						{
							if (limits[depth] != null)
								sql.Append(" LIMIT ").Append(limits[depth]);
							depth--;
						}
						if (token.Text == "+" && (this.IsText(t, i - 1, start, end) || this.IsText(t, i + 1, start, end)))
							sql.Append(" ||");
						else
							sql.Append(' ').Append(token.Text == "!<" ? ">=" : (token.Text == "!>" ? "<=" : token.Text));
						break;
					default:
						sql.Append(' ').Append(token.Text);
						break;
				}
			}
			if (limits[0] != null)
				sql.Append(" LIMIT ").Append(limits[0]);
		}

		private int EmitWord(List<Token> t, int i, int end, StringBuilder sql, List<string> limits, int depth)
		{
			Token token = t[i];
			string word = token.Text.ToUpperInvariant();
			if (word == "TOP" && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT") || t[i - 1].Is("ALL")) && i + 1 < end)
			{
				string limit;
				if (t[i + 1].IsSymbol("("))
				{
					int close = Match(t, i + 1);
					limit = "(" + this.Sub(t, i + 2, close) + ")";
					i = close;
				}
				else
				{
					limit = t[i + 1].Text;
					i++;
				}
				if (i + 1 < end && t[i + 1].Is("PERCENT"))
				{
					i++;
					limit = null;
				}
				if (i + 2 < end && t[i + 1].Is("WITH") && t[i + 2].Is("TIES"))
					i += 2;
				limits[depth] = limit;
				return i;
			}
			if (i + 1 < end && t[i + 1].IsSymbol("("))
			{
				int close = Match(t, i + 1);
				switch (word)
				{
					case "CONVERT":
						int comma = FindTopLevel(t, i + 2, close, ",");
						if (comma < 0)
							throw SqlError.Syntax(token.Line, ")");
						int style = FindTopLevel(t, comma + 1, close, ",");
						sql.Append(" tds_convert('").Append(TypeText(t, i + 2, comma)).Append("',").Append(this.Sub(t, comma + 1, style < 0 ? close : style)).Append(',').Append(style < 0 ? "NULL" : this.Sub(t, style + 1, close)).Append(')');
						return close;
					case "CAST":
						int at = LastTopLevel(t, i + 2, close, "AS");
						if (at < 0)
							throw SqlError.Syntax(token.Line, ")");
						sql.Append(" tds_convert('").Append(TypeText(t, at + 1, close)).Append("',").Append(this.Sub(t, i + 2, at)).Append(",NULL)");
						return close;
					case "TEXTPTR":
						sql.Append(" tds_textptr(").Append(this.Sub(t, i + 2, close)).Append(", rowid)");
						return close;
					case "DATALENGTH":
						SqlType declared = IsPlainColumn(t, i + 2, close) ? this.LookupColumnType(this.tables, t[close - 1].Text) : null;
						sql.Append(" tds_datalength(").Append(this.Sub(t, i + 2, close)).Append(",'").Append(declared == null ? string.Empty : declared.Name).Append("')");
						return close;
					case "SCOPE_IDENTITY":
						sql.Append(" @__scope_identity");
						return close;
					case "DATEADD":
					case "DATEDIFF":
						int first = FindTopLevel(t, i + 2, close, ",");
						if (first < 0)
							throw SqlError.Syntax(token.Line, ")");
						sql.Append(" tds_").Append(word.ToLowerInvariant()).Append("('").Append(t[i + 2].Text).Append("',").Append(this.Sub(t, first + 1, close)).Append(')');
						return close;
					case "ISNULL":
						sql.Append(" IFNULL");
						return i;
					case "LEN":
						sql.Append(" length");
						return i;
					case "SUBSTRING":
						sql.Append(" substr");
						return i;
				}
			}
			sql.Append(' ').Append(token.Text);
			return i;
		}

		/// <summary>
		/// Tells whether the operand of a + is text, so that + joins strings as in T-SQL: a string
		/// literal, or a column declared as text.
		/// </summary>
		private bool IsText(List<Token> t, int i, int start, int end)
		{
			if (i < start || i >= end)
				return false;
			if (t[i].Kind == TokenKind.String)
				return true;
			if (!t[i].IsName || (i + 1 < end && (t[i + 1].IsSymbol("(") || t[i + 1].IsSymbol("."))))
				return false;
			SqlType type = this.LookupColumnType(this.tables, t[i].Text);
			return type != null && type.IsText;
		}

		/// <summary>
		/// The declared type of a column of one of the tables or views, from SQLite's table info or,
		/// for a computed view column, from what CREATE VIEW worked out.
		/// </summary>
		public SqlType LookupColumnType(List<string> tableNames, string column)
		{
			foreach (string table in tableNames)
			{
				SqlType type = SqlType.Parse(this.session.DeclaredType(table, column));
				if (type == null)
					type = Catalog.ComputedType(table, column);
				if (type != null)
					return type;
			}
			return null;
		}

		/// <summary>
		/// The SQL Server type of a select item that SQLite gives no declared type for: COUNT is
		/// int, CAST and CONVERT give their type, MAX, SUM, ISNULL and the like the type of their
		/// first argument, a column or variable its declared type; null when it cannot be told.
		/// </summary>
		public SqlType InferType(List<Token> t, int a, int b, Scope scope, List<string> tableNames)
		{
			b = AliasStart(t, a, b);
			if (b - a == 1 && t[a].Kind == TokenKind.Variable && scope != null)
			{
				Variable variable = scope.Find(t[a].Text);
				return variable == null ? null : variable.Type;
			}
			if (IsPlainColumn(t, a, b))
				return this.LookupColumnType(tableNames, t[b - 1].Text);
			if (b - a >= 2 && t[a].IsSymbol("(") && Match(t, a) == b - 1)
			{
				if (!t[a + 1].Is("SELECT"))
					return this.InferType(t, a + 1, b - 1, scope, tableNames);
				// A scalar subquery has the type of its one item.
				List<Token> subquery = t.GetRange(a + 1, b - a - 2);
				SelectShape shape = Shape(subquery);
				return shape.Items.Count == 0 ? null : this.InferType(subquery, shape.Items[0][0], shape.Items[0][1], scope, shape.Tables);
			}
			if (b - a >= 3 && t[a].Kind == TokenKind.Word && t[a + 1].IsSymbol("(") && Match(t, a + 1) == b - 1)
			{
				switch (t[a].Text.ToUpperInvariant())
				{
					case "COUNT":
						return SqlType.Parse("int");
					case "COUNT_BIG":
						return SqlType.Parse("bigint");
					case "CAST":
						int at = LastTopLevel(t, a + 2, b - 1, "AS");
						return at < 0 ? null : SqlType.Parse(TypeText(t, at + 1, b - 1));
					case "CONVERT":
						int comma = FindTopLevel(t, a + 2, b - 1, ",");
						return comma < 0 ? null : SqlType.Parse(TypeText(t, a + 2, comma));
					case "GETDATE":
					case "GETUTCDATE":
					case "DATEADD":
						return SqlType.Parse("datetime");
					case "DATEDIFF":
					case "YEAR":
					case "MONTH":
					case "DAY":
					case "DATALENGTH":
					case "LEN":
						return SqlType.Parse("int");
					case "SCOPE_IDENTITY":
						return SqlType.Parse("numeric(38,0)");
					case "STRING_AGG":
						return SqlType.Parse("nvarchar(4000)");
					case "SUM":
					case "MIN":
					case "MAX":
					case "AVG":
					case "ISNULL":
					case "COALESCE":
					case "ABS":
					case "ROUND":
						List<int[]> arguments = Split(t, a + 2, b - 1);
						if (arguments.Count == 0)
							return null;
						int start = t[arguments[0][0]].Is("DISTINCT") ? arguments[0][0] + 1 : arguments[0][0];
						return this.InferType(t, start, arguments[0][1], scope, tableNames);
				}
			}
			return null;
		}

		/// <summary>
		/// The select list of a SELECT (whose first token is SELECT).
		/// </summary>
		public static SelectShape Shape(List<Token> t)
		{
			SelectShape shape = new SelectShape();
			int i = 1;
			if (i < t.Count && (t[i].Is("DISTINCT") || t[i].Is("ALL")))
				i++;
			if (i + 1 < t.Count && t[i].Is("TOP"))
			{
				i++;
				i = t[i].IsSymbol("(") ? Match(t, i) + 1 : i + 1;
				if (i < t.Count && t[i].Is("PERCENT"))
					i++;
				if (i + 1 < t.Count && t[i].Is("WITH") && t[i + 1].Is("TIES"))
					i += 2;
			}
			shape.ItemsStart = i;
			int end = i;
			int depth = 0;
			for (; end < t.Count; end++)
			{
				if (t[end].IsSymbol("("))
					depth++;
				else if (t[end].IsSymbol(")"))
					depth--;
				else if (depth == 0 && IsOneOf(t[end], ItemEnds))
					break;
			}
			shape.ItemsEnd = end;
			shape.Items = Split(t, i, end);
			shape.Tables = TablesOf(t);
			return shape;
		}

		/// <summary>
		/// The names that follow FROM, JOIN, UPDATE and INTO.
		/// </summary>
		public static List<string> TablesOf(List<Token> t)
		{
			List<string> names = new List<string>();
			for (int i = 0; i + 1 < t.Count; i++)
			{
				if ((t[i].Is("FROM") || t[i].Is("JOIN") || t[i].Is("UPDATE") || t[i].Is("INTO")) && t[i + 1].IsName)
					names.Add(t[i + 1].Text);
			}
			return names;
		}

		/// <summary>
		/// Where the alias of a select item starts; b when it has none.
		/// </summary>
		public static int AliasStart(List<Token> t, int a, int b)
		{
			if (b - a >= 3 && t[b - 2].Is("AS"))
				return b - 2;
			if (b - a >= 2 && t[b - 1].IsName && !t[b - 1].Is("END") && (t[b - 2].IsSymbol(")") || t[b - 2].IsName || t[b - 2].Kind == TokenKind.String || t[b - 2].Kind == TokenKind.Number || t[b - 2].Kind == TokenKind.Variable))
				return b - 1;
			return b;
		}

		/// <summary>
		/// A column named alone, as col or t.col.
		/// </summary>
		public static bool IsPlainColumn(List<Token> t, int a, int b)
		{
			return (b - a == 1 && t[a].IsName) || (b - a == 3 && t[a].IsName && t[a + 1].IsSymbol(".") && t[a + 2].IsName);
		}

		/// <summary>
		/// The index of the bracket that closes the one at open.
		/// </summary>
		public static int Match(List<Token> t, int open)
		{
			int depth = 0;
			for (int i = open; i < t.Count; i++)
			{
				if (t[i].IsSymbol("("))
				{
					depth++;
				}
				else if (t[i].IsSymbol(")"))
				{
					depth--;
					if (depth == 0)
						return i;
				}
			}
			throw SqlError.Syntax(t[open].Line, "(");
		}

		/// <summary>
		/// The first index outside brackets in [start, end) of the given symbol or keyword; -1 if none.
		/// </summary>
		public static int FindTopLevel(List<Token> t, int start, int end, string text)
		{
			int depth = 0;
			for (int i = start; i < end; i++)
			{
				if (t[i].IsSymbol("("))
					depth++;
				else if (t[i].IsSymbol(")"))
					depth--;
				else if (depth == 0 && (t[i].IsSymbol(text) || t[i].Is(text)))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The last index outside brackets in [start, end) of the given keyword; -1 if none.
		/// </summary>
		public static int LastTopLevel(List<Token> t, int start, int end, string text)
		{
			int found = -1;
			int depth = 0;
			for (int i = start; i < end; i++)
			{
				if (t[i].IsSymbol("("))
					depth++;
				else if (t[i].IsSymbol(")"))
					depth--;
				else if (depth == 0 && t[i].Is(text))
					found = i;
			}
			return found;
		}

		/// <summary>
		/// The ranges between commas outside brackets in [start, end).
		/// </summary>
		public static List<int[]> Split(List<Token> t, int start, int end)
		{
			List<int[]> parts = new List<int[]>();
			if (start >= end)
				return parts;
			int depth = 0;
			int from = start;
			for (int i = start; i < end; i++)
			{
				if (t[i].IsSymbol("("))
				{
					depth++;
				}
				else if (t[i].IsSymbol(")"))
				{
					depth--;
				}
				else if (depth == 0 && t[i].IsSymbol(","))
				{
					parts.Add(new int[] { from, i });
					from = i + 1;
				}
			}
			parts.Add(new int[] { from, end });
			return parts;
		}

		/// <summary>
		/// A type written in tokens, as "decimal(18,2)".
		/// </summary>
		public static string TypeText(List<Token> t, int start, int end)
		{
			StringBuilder text = new StringBuilder();
			for (int i = start; i < end; i++)
				text.Append(t[i].Text);
			return text.ToString().ToLowerInvariant();
		}

		public static bool IsOneOf(Token token, string[] words)
		{
			foreach (string word in words)
			{
				if (token.Is(word))
					return true;
			}
			return false;
		}
	}
}
