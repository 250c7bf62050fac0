/*
 * Declares the TestArticol table and its V_TestArticol view as query metadata and wraps it in a
 * BaseQuery subclass, so tests can call the base class's protected reads. The metadata maps each
 * member name to its column. TestArticolQuery hands an instance to the base constructor, and its
 * public methods only forward their arguments. Insereaza and Adauga write rows with ad-hoc SQL
 * outside the metadata, so they work without building a query.
 */
using System.Data;

using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// Members of the V_TestArticol view (tests/Draverix.Tests/sql/Tests.sql), declared in code the
	/// way the project's query metadata classes are.
	/// </summary>
	public class TestArticolQueryMetadata : QueryMetadata
	{
		/// <summary>
		/// Member names are the keys that tests pass to the reads; the column each one maps to is
		/// given in the constructor.
		/// </summary>
		public static readonly string IdPK = "IdPK";
		public static readonly string Grup = "Grup";
		public static readonly string Cod = "Cod";
		public static readonly string Nume = "Nume";
		public static readonly string Cantitate = "Cantitate";

		public TestArticolQueryMetadata() : base(false)
		{
			// Each definition pairs a member name with its column and data type, and no member
			// supports filtering.
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdTestArticol", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Grup, "sGrup", Grup, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Cod, "sCod", Cod, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Nume, "sNume", Nume, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Cantitate, "nCantitate", Cantitate, true, DataType.Int, FilterDefinition.NotSupported));
			// The key member is looked up by name, so this must come after the additions.
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName = "TestArticol";
			this.TableName2 = "V_TestArticol";
		}
	}

	/// <summary>
	/// A typed query over V_TestArticol, as the project's query classes are: it makes the protected
	/// reads of BaseQuery public for the tests.
	/// </summary>
	public class TestArticolQuery : BaseQuery
	{
		public TestArticolQuery() : base(new TestArticolQueryMetadata())
		{
		}

		/// <summary>
		/// Adds one row with the project's ad-hoc insert.
		/// </summary>
		public static void Insereaza(string grup, string cod, string nume, int cantitate)
		{
			// Goes around the metadata: the columns and placeholders are written out, and each
			// SetParameter name matches a placeholder without its @.
			NonQueryStatement statement = new NonQueryStatement("INSERT INTO TestArticol (sGrup, sCod, sNume, nCantitate) VALUES (@sGrup, @sCod, @sNume, @nCantitate)", null);
			using (NonQueryRunner runner = new NonQueryRunner(statement))
			{
				runner.SetParameter("sGrup", grup);
				runner.SetParameter("sCod", cod);
				runner.SetParameter("sNume", nume);
				runner.SetParameter("nCantitate", cantitate);
				runner.Execute();
			}
		}

		/// <summary>
		/// Adds one row and reads its key back.
		/// </summary>
		public static int Adauga(string grup, string cod, string nume, int cantitate)
		{
			Insereaza(grup, cod, nume, cantitate);
			// The key is found by code, so it is the new row's key only when sCod is unique in the
			// table.
			using (QueryRunner runner = new QueryRunner("SELECT IdTestArticol FROM TestArticol WHERE sCod = @sCod"))
			{
				runner.SetParameter("sCod", cod);
				// The int cast needs a row to have been found, which the insert just above
				// provides.
				return (int)runner.ExecuteScalar();
			}
		}

		/// <summary>
		/// Only the key is copied into the row; the other columns are not read.
		/// </summary>
		protected override QueryRow Transform(DataRow currentRow)
		{
			QueryRow row = new QueryRow();
			row.IdPK = (int)currentRow[TestArticolQueryMetadata.IdPK];
			return row;
		}

		/// <summary>
		/// This and the reads that follow forward their arguments unchanged to the protected
		/// BaseQuery reads.
		/// </summary>
		public GenericDataTable ByColumnValue(params object[] paramValues)
		{
			return GetAllRowsByColumnValue(paramValues);
		}

		public GenericDataTable ByColumnValueOr(params object[] paramValues)
		{
			return GetAllRowsByColumnValueOr(paramValues);
		}

		public GenericDataTable ByColumnValueIn(string memberName, object columnValue, string memberName2, object[] inValues)
		{
			return GetAllRowsByColumnValueIn(memberName, columnValue, memberName2, inValues);
		}

		public GenericDataTable ByColumnValueNotIn(string memberName, object columnValue, string memberName2, object[] inValues)
		{
			return GetAllRowsByColumnValueNotIn(memberName, columnValue, memberName2, inValues);
		}

		public GenericDataTable ByColumnValueAndNotColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2)
		{
			return GetAllRowsByColumnValueAndNotColumnValue(memberName1, columnValue1, memberName2, columnValue2);
		}

		public GenericDataTable ByColumnValueAndColumnNotNull(string memberName1, object columnValue1, string memberName2)
		{
			return GetAllRowsByColumnValueAndColumnNotNull(memberName1, columnValue1, memberName2);
		}

		public GenericDataTable ByColumnValueOrderByDesc(string filterColumn, object filterValue, string orderColumn)
		{
			return GetAllRowsByColumnValueAndOrderByDesc(filterColumn, filterValue, orderColumn);
		}

		public int Count(string memberName, object columnValue)
		{
			return GetAllRowsCountByColumnValue(memberName, columnValue);
		}

		public object Sum(string memberNameSum, string memberName, object columnValue)
		{
			return GetAllRowsSumByColumnValue(memberNameSum, memberName, columnValue);
		}

		public object Max(string memberNameMax, string memberName, object columnValue)
		{
			return GetAllRowsMaxByColumnValue(memberNameMax, memberName, columnValue);
		}

		public IDataRow Row(params object[] paramValues)
		{
			// Passes true and null as the first two arguments on every call; only the values vary.
			return GetRowByColumnValue(true, null, paramValues);
		}

		public Filter VersionFilter()
		{
			// The version filter is built on the fixed name nVersion.
			return BuildFilterForVersion("nVersion");
		}

		public string OrderByWithKey()
		{
			// Orders a fresh, empty statement with this query's metadata and keeps only the
			// resulting ORDER BY text.
			return ApplyOrderByToQueryStatement(new QueryStatement(), this.QueryMetadataProperty).OrderBy;
		}
	}
}
