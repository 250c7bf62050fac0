// A stand-in for SQL Server written for this project: splits the T-SQL it receives into tokens and
// statements, so that the statements can be run one by one on SQLite.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// Kinds of T-SQL tokens.
	/// </summary>
	public enum TokenKind
	{
		Word,
		Quoted,
		String,
		Number,
		Hex,
		Variable,
		Symbol
	}

	/// <summary>
	/// One T-SQL token. A quoted name holds its text without the quotes, a string its value, a hex
	/// literal its digits and a variable its lower-case name with the @.
	/// </summary>
	public sealed class Token
	{
		public TokenKind Kind;
		public string Text;
		public int Line;

		public Token(TokenKind kind, string text, int line)
		{
			this.Kind = kind;
			this.Text = text;
			this.Line = line;
		}

		/// <summary>
		/// Tells whether this is the given keyword, in any case.
		/// </summary>
		public bool Is(string word)
		{
			return this.Kind == TokenKind.Word && string.Equals(this.Text, word, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Tells whether this is the given operator or punctuation.
		/// </summary>
		public bool IsSymbol(string symbol)
		{
			return this.Kind == TokenKind.Symbol && this.Text == symbol;
		}

		/// <summary>
		/// A bare or quoted name.
		/// </summary>
		public bool IsName
		{
			get
			{
				return this.Kind == TokenKind.Word || this.Kind == TokenKind.Quoted;
			}
		}
	}

	/// <summary>
	/// Turns T-SQL text into tokens; comments are dropped.
	/// </summary>
	public static class Lexer
	{
		/// <summary>
		/// Reads all tokens of the text.
		/// </summary>
		public static List<Token> Tokenize(string sql)
		{
			List<Token> tokens = new List<Token>();
			int i = 0;
			int line = 1;
			int n = sql.Length;
			while (i < n)
			{
				char c = sql[i];
				char next = i + 1 < n ? sql[i + 1] : '\0';
				if (c == '\n')
				{
					line++;
					i++;
				}
				else if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (c == '-' && next == '-')
				{
					while (i < n && sql[i] != '\n')
						i++;
				}
				else if (c == '/' && next == '*')
				{
					int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
					end = end < 0 ? n : end + 2;
					for (int k = i; k < end; k++)
					{
						if (sql[k] == '\n')
							line++;
					}
					i = end;
				}
				else if (c == '\'' || ((c == 'N' || c == 'n') && next == '\''))
				{
					int startLine = line;
					i = c == '\'' ? i + 1 : i + 2;
					StringBuilder value = new StringBuilder();
					while (true)
					{
						if (i >= n)
							throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + value.ToString() + "'.", true);
						if (sql[i] == '\'')
						{
							if (i + 1 < n && sql[i + 1] == '\'')
							{
								value.Append('\'');
								i += 2;
								continue;
							}
							i++;
							break;
						}
						if (sql[i] == '\n')
							line++;
						value.Append(sql[i]);
						i++;
					}
					tokens.Add(new Token(TokenKind.String, value.ToString(), startLine));
				}
				else if (c == '[' || c == '"')
				{
					char close = c == '[' ? ']' : '"';
					StringBuilder name = new StringBuilder();
					i++;
					while (i < n)
					{
						if (sql[i] == close)
						{
							if (i + 1 < n && sql[i + 1] == close)
							{
								name.Append(close);
								i += 2;
								continue;
							}
							break;
						}
						name.Append(sql[i]);
						i++;
					}
					i++;
					tokens.Add(new Token(TokenKind.Quoted, name.ToString(), line));
				}
				else if (c == '@')
				{
					int start = i;
					i++;
					if (i < n && sql[i] == '@')
						i++;
					while (i < n && IsWordChar(sql[i]))
						i++;
					tokens.Add(new Token(TokenKind.Variable, sql.Substring(start, i - start).ToLowerInvariant(), line));
				}
				else if (c == '0' && (next == 'x' || next == 'X'))
				{
					int start = i + 2;
					i = start;
					while (i < n && Uri.IsHexDigit(sql[i]))
						i++;
					tokens.Add(new Token(TokenKind.Hex, sql.Substring(start, i - start), line));
				}
				else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
				{
					int start = i;
					while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.'))
						i++;
					if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
					{
						i++;
						if (i < n && (sql[i] == '+' || sql[i] == '-'))
							i++;
						while (i < n && char.IsDigit(sql[i]))
							i++;
					}
					tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start), line));
				}
				else if (char.IsLetter(c) || c == '_' || c == '#')
				{
					int start = i;
					while (i < n && IsWordChar(sql[i]))
						i++;
					tokens.Add(new Token(TokenKind.Word, sql.Substring(start, i - start), line));
				}
				else
				{
					string two = i + 1 < n ? sql.Substring(i, 2) : string.Empty;
					if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "!<" || two == "!>")
					{
						tokens.Add(new Token(TokenKind.Symbol, two, line));
						i += 2;
					}
					else
					{
						tokens.Add(new Token(TokenKind.Symbol, c.ToString(), line));
						i++;
					}
				}
			}
			return tokens;
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';
		}
	}

	/// <summary>
	/// One statement: a simple statement, a BEGIN ... END block or an IF with its branches.
	/// </summary>
	public sealed class Statement
	{
		public const string Simple = "SIMPLE";
		public const string Block = "BLOCK";
		public const string If = "IF";

		public string Kind;
		/// <summary>
		/// The tokens of a simple statement, or the condition of an IF.
		/// </summary>
		public List<Token> Tokens;
		/// <summary>
		/// The statements of a block, or the THEN and ELSE statements of an IF.
		/// </summary>
		public List<Statement> Children = new List<Statement>();

		public Statement(string kind, List<Token> tokens)
		{
			this.Kind = kind;
			this.Tokens = tokens;
		}
	}

	/// <summary>
	/// Splits tokens into statements. T-SQL needs no semicolons, so a statement also ends where a
	/// keyword that starts another statement stands outside brackets.
	/// </summary>
	public sealed class Parser
	{
		private static readonly string[] StartWords = new string[] { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "WHILE", "BEGIN", "END", "RETURN", "EXEC", "EXECUTE", "READTEXT", "UPDATETEXT", "RAISERROR", "PRINT", "CREATE", "DROP", "ALTER", "TRUNCATE", "COMMIT", "ROLLBACK", "USE" };

		private List<Token> tokens;
		private int position;

		private Parser(List<Token> tokens)
		{
			this.tokens = tokens;
		}

		/// <summary>
		/// Splits a batch into its statements.
		/// </summary>
		public static List<Statement> Parse(List<Token> tokens)
		{
			Parser parser = new Parser(tokens);
			List<Statement> result = new List<Statement>();
			while (true)
			{
				parser.SkipSemicolons();
				if (parser.position >= tokens.Count)
					break;
				result.Add(parser.ParseStatement());
			}
			return result;
		}

		/// <summary>
		/// Tells whether the token starts a statement.
		/// </summary>
		public static bool IsStartWord(Token token)
		{
			if (token.Kind != TokenKind.Word)
				return false;
			foreach (string word in StartWords)
			{
				if (token.Is(word))
					return true;
			}
			return false;
		}

		private void SkipSemicolons()
		{
			while (this.position < this.tokens.Count && this.tokens[this.position].IsSymbol(";"))
				this.position++;
		}

		private Statement ParseStatement()
		{
			Token first = this.tokens[this.position];
			Token second = this.position + 1 < this.tokens.Count ? this.tokens[this.position + 1] : null;
			if (first.Is("BEGIN") && !(second != null && (second.Is("TRAN") || second.Is("TRANSACTION"))))
			{
				this.position++;
				Statement block = new Statement(Statement.Block, null);
				while (true)
				{
					this.SkipSemicolons();
					if (this.position >= this.tokens.Count)
						throw SqlError.Syntax(first.Line, "BEGIN");
					if (this.tokens[this.position].Is("END"))
						break;
					block.Children.Add(this.ParseStatement());
				}
				this.position++;
				return block;
			}
			if (first.Is("IF"))
			{
				this.position++;
				Statement statement = new Statement(Statement.If, this.ReadSimple(null));
				this.SkipSemicolons();
				if (this.position >= this.tokens.Count)
					throw SqlError.Syntax(first.Line, "IF");
				statement.Children.Add(this.ParseStatement());
				int save = this.position;
				this.SkipSemicolons();
				if (this.position < this.tokens.Count && this.tokens[this.position].Is("ELSE"))
				{
					this.position++;
					this.SkipSemicolons();
					statement.Children.Add(this.ParseStatement());
				}
				else
				{
					this.position = save;
				}
				return statement;
			}
			if (first.Is("CREATE") && second != null && (second.Is("PROCEDURE") || second.Is("PROC") || second.Is("FUNCTION") || second.Is("VIEW") || second.Is("TRIGGER")))
			{
				// The body of a procedure, function or view runs to the end of the batch.
				List<Token> rest = this.tokens.GetRange(this.position, this.tokens.Count - this.position);
				this.position = this.tokens.Count;
				return new Statement(Statement.Simple, rest);
			}
			this.position++;
			return new Statement(Statement.Simple, this.ReadSimple(first));
		}

		/// <summary>
		/// Reads up to the end of a statement whose first token (if any) was already taken.
		/// </summary>
		private List<Token> ReadSimple(Token first)
		{
			int start = first == null ? this.position : this.position - 1;
			int depth = 0;
			int cases = 0;
			bool values = false;
			while (this.position < this.tokens.Count)
			{
				Token token = this.tokens[this.position];
				if (token.IsSymbol("("))
				{
					depth++;
				}
				else if (token.IsSymbol(")"))
				{
					depth--;
				}
				else if (depth == 0)
				{
					if (token.IsSymbol(";"))
						break;
					if (token.Is("CASE"))
					{
						cases++;
					}
					else if (cases > 0)
					{
						// Inside CASE ... END, ELSE and END belong to the CASE.
						if (token.Is("END"))
							cases--;
					}
					else if (IsStartWord(token) && !Continues(first, this.tokens[this.position - 1], token, values))
					{
						break;
					}
					// After VALUES, or after the SELECT of INSERT ... SELECT, another SELECT is a new statement.
					if (token.Is("VALUES") || token.Is("SELECT"))
						values = true;
				}
				this.position++;
			}
			return this.tokens.GetRange(start, this.position - start);
		}

		/// <summary>
		/// Tells whether a start keyword still belongs to the statement being read, as the SELECT of
		/// INSERT ... SELECT or a UNION, or the SET of an UPDATE.
		/// </summary>
		private static bool Continues(Token first, Token previous, Token token, bool values)
		{
			if (token.Is("SELECT"))
				return (first != null && first.Is("INSERT") && !values) || previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT");
			if (token.Is("SET"))
				return first != null && first.Is("UPDATE");
			if (token.Is("INSERT") || token.Is("UPDATE") || token.Is("DELETE"))
				return previous.Is("ON");
			return false;
		}
	}
}
