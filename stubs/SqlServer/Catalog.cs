// A stand-in for SQL Server written for this project: what it keeps about the schema beyond what
// SQLite keeps: constraint names, identity columns, stored procedures, table-valued functions and
// the types of computed view columns. Shared by all connections.
namespace SqlServerStandIn
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A parameter of a stored procedure or function.
	/// </summary>
	public sealed class Parameter
	{
		public string Name;
		public SqlType Type;
		public List<Token> Default;
		public bool Output;
	}

	/// <summary>
	/// A stored procedure, or an inline table-valued function whose body is its SELECT.
	/// </summary>
	public sealed class Procedure
	{
		public string Name;
		public List<Parameter> Parameters = new List<Parameter>();
		public List<Token> Body;

		/// <summary>
		/// The position of the parameter with the given lower-case name; -1 if none.
		/// </summary>
		public int IndexOf(string name)
		{
			for (int i = 0; i < this.Parameters.Count; i++)
			{
				if (this.Parameters[i].Name == name)
					return i;
			}
			return -1;
		}
	}

	/// <summary>
	/// A named key, unique index or foreign key.
	/// </summary>
	public sealed class Constraint
	{
		public string Name;
		public List<string> Columns;
		public bool IsIndex;
		public string Parent;

		public Constraint(string name, List<string> columns)
		{
			this.Name = name;
			this.Columns = columns;
		}
	}

	/// <summary>
	/// What a table's SQL Server errors need to name.
	/// </summary>
	public sealed class TableInfo
	{
		public string Name;
		public string PrimaryKey;
		public string Identity;
		public List<Constraint> Uniques = new List<Constraint>();
		public List<Constraint> ForeignKeys = new List<Constraint>();
	}

	/// <summary>
	/// The schema objects, by case-insensitive name.
	/// </summary>
	public static class Catalog
	{
		private static readonly object Gate = new object();
		private static Dictionary<string, TableInfo> tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
		private static Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
		private static Dictionary<string, Procedure> functions = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
		private static Dictionary<string, SqlType> computed = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);

		public static TableInfo Table(string name)
		{
			lock (Gate)
			{
				TableInfo table;
				tables.TryGetValue(name, out table);
				return table;
			}
		}

		public static void AddTable(TableInfo table)
		{
			lock (Gate)
			{
				tables[table.Name] = table;
			}
		}

		public static Procedure Procedure(string name)
		{
			lock (Gate)
			{
				Procedure procedure;
				procedures.TryGetValue(name, out procedure);
				return procedure;
			}
		}

		public static void AddProcedure(Procedure procedure)
		{
			lock (Gate)
			{
				if (procedures.ContainsKey(procedure.Name))
					throw new SqlError(2714, 16, "There is already an object named '" + procedure.Name + "' in the database.", false);
				procedures[procedure.Name] = procedure;
			}
		}

		public static Procedure Function(string name)
		{
			lock (Gate)
			{
				Procedure function;
				functions.TryGetValue(name, out function);
				return function;
			}
		}

		public static void AddFunction(Procedure function)
		{
			lock (Gate)
			{
				if (functions.ContainsKey(function.Name))
					throw new SqlError(2714, 16, "There is already an object named '" + function.Name + "' in the database.", false);
				functions[function.Name] = function;
			}
		}

		public static SqlType ComputedType(string view, string column)
		{
			lock (Gate)
			{
				SqlType type;
				computed.TryGetValue(view + "." + column, out type);
				return type;
			}
		}

		public static void SetComputedType(string view, string column, SqlType type)
		{
			lock (Gate)
			{
				computed[view + "." + column] = type;
			}
		}

		/// <summary>
		/// Forgets a dropped object; true when it was a procedure or function.
		/// </summary>
		public static bool Remove(string name)
		{
			lock (Gate)
			{
				tables.Remove(name);
				bool removed = procedures.Remove(name);
				return functions.Remove(name) || removed;
			}
		}
	}
}
