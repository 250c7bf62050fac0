/*
 * Builds comma-separated column lists from query or table metadata. The metadata overloads pick
 * the member definitions and, when table qualification is requested, the table name: TableName2
 * for queries, TableName for tables. Every path ends in the overload that wraps each column name
 * in the database's identifier prefix and suffix.
 */
using System.Text;
using System.Collections;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;

namespace Draverix.DataAccess.SQLStatements.Queries
{
	public class SqlBuilderFromMetadata
	{
		#region Constructors

		/// <summary>
		/// Private because every member is static.
		/// </summary>
		private SqlBuilderFromMetadata()
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// <para>Constructs list of fields from the specified metadata.</para>
		/// </summary>
		/// <param name="metadata">Argument represents the metadata.</param>
		/// <returns>List of fileds.</returns>
		public static string GetFieldList(QueryMetadata metadata)
		{
			return GetFieldList(metadata, false);
		}

		public static string GetFieldList(QueryMetadata metadata, bool tableQualified)
		{
			if (tableQualified)
				return GetFieldList(metadata.MemberDefinitions, metadata.TableName2);
			else
				return GetFieldList(metadata.MemberDefinitions);
		}

		public static string GetFieldList(TableMetadata metadata)
		{
			return GetFieldList(metadata, false);
		}

		public static string GetFieldList(TableMetadata metadata, bool tableQualified)
		{
			if (tableQualified)
				return GetFieldList(metadata.MemberDefinitions, metadata.TableName);
			else
				return GetFieldList(metadata.MemberDefinitions);
		}

		/// <summary>
		/// <para>Constructs list of fields from the metadata.</para>
		/// </summary>
		/// <param name="memberDefinitions">Argument represents the member definitions from the metadata.</param>
		/// <returns>List of fielfs.</returns>
		public static string GetFieldList(System.Collections.IEnumerable memberDefinitions)
		{
			return GetFieldList(memberDefinitions, null);
		}

		public static string GetFieldList(System.Collections.IEnumerable memberDefinitions, string tableName)
		{
			System.Text.StringBuilder sb = new StringBuilder();

			if (tableName != null && tableName.Length > 0)
			{
				// The table name is wrapped and followed by the separator once, then prepended to
				// every column. If the prefix, suffix and separator were [, ] and ., table T with
				// columns A and B would give [T].[A], [T].[B].
				tableName = string.Format("{0}{1}{2}{3}", Database.IdentifierPrefix, tableName, Database.IdentifierSufix, Database.IdentifierSeparator);
			}
			foreach (MemberDefinitionBase member in memberDefinitions)
			{
				// Appending a null tableName adds nothing, so an unqualified list holds only the
				// wrapped column names.
				sb.Append(tableName);
				sb.Append(Database.IdentifierPrefix);
				sb.Append(member.ColumnName);
				sb.Append(Database.IdentifierSufix);
				sb.Append(", ");
			}
			// Strips the trailing ", ". With no members the builder is empty, Remove gets a start
			// of -2, and it throws ArgumentOutOfRangeException.
			sb.Remove(sb.Length - 2, 2);

			return sb.ToString();
		}

		#endregion Methods

	}
}
