/*
 * Exercises reads through TestArticolQuery and the view behind its metadata: filters by column
 * value, aggregates, paging, primary key and a table function. It also runs ad-hoc SQL through
 * QueryRunner and NonQueryRunner, and the update and delete helpers. Rows are grouped by a
 * per-test code such as J16 or J17, so counts within a group stay exact, while whole-table counts
 * are only lower bounds. The IN-value test switches the thread culture to ro-RO and restores it in
 * finally.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;

using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.Exemplu.Common.Data.Metadata;
using Draverix.Exemplu.DataAccess.Queries;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J16 reads through the metadata of a view; J17 ad-hoc SQL with parameters.
	/// </summary>
	public class QueryTests
	{
		[Fact]
		public void MetadataQueriesReadTheView()
		{
			// Quantities 10, 5 and 15 give a sum of 30 and a maximum of 15. The third row has no
			// name, which the Or and NotNull checks rely on.
			int idB = TestArticolQuery.Adauga("J16", "J16-B", "Beta J16", 10);
			TestArticolQuery.Adauga("J16", "J16-A", "Alfa J16", 5);
			TestArticolQuery.Adauga("J16", "J16-C", null, 15);
			string grup = TestArticolQueryMetadata.Grup;
			string cod = TestArticolQueryMetadata.Cod;

			Assert.True(new TestArticolQuery().GetAllRows().Rows.Count >= 3);
			Assert.Equal(3, new TestArticolQuery().ByColumnValue(grup, "J16").Rows.Count);
			Assert.Equal(1, new TestArticolQuery().ByColumnValue(grup, "J16", cod, "J16-B").Rows.Count);
			// The Or spans two columns: J16-A by code and the Beta J16 row by name, two rows.
			Assert.Equal(2, new TestArticolQuery().ByColumnValueOr(cod, "J16-A", TestArticolQueryMetadata.Nume, "Beta J16").Rows.Count);
			Assert.Equal(2, new TestArticolQuery().ByColumnValueIn(grup, "J16", cod, new object[] { "J16-A", "J16-B" }).Rows.Count);
			// NotIn leaves J16-C as the only row of the group outside the two codes.
			Assert.Equal(1, new TestArticolQuery().ByColumnValueNotIn(grup, "J16", cod, new object[] { "J16-A", "J16-B" }).Rows.Count);
			Assert.Equal(2, new TestArticolQuery().ByColumnValueAndNotColumnValue(grup, "J16", cod, "J16-A").Rows.Count);
			Assert.Equal(2, new TestArticolQuery().ByColumnValueAndColumnNotNull(grup, "J16", TestArticolQueryMetadata.Nume).Rows.Count);
			Assert.Equal(3, new TestArticolQuery().Count(grup, "J16"));
			Assert.Equal(30, new TestArticolQuery().Sum(TestArticolQueryMetadata.Cantitate, grup, "J16"));
			Assert.Equal(15, new TestArticolQuery().Max(TestArticolQueryMetadata.Cantitate, grup, "J16"));
			Assert.True(new TestArticolQuery().Exists(cod, "J16-B"));
			Assert.False(new TestArticolQuery().Exists(cod, "J16-X"));
			Assert.Equal("Beta J16", new TestArticolQuery().Row(cod, "J16-B")[TestArticolQueryMetadata.Nume]);
			// Sorting by quantity descending puts J16-C, with 15, first.
			Assert.Equal("J16-C", new TestArticolQuery().ByColumnValueOrderByDesc(grup, "J16", TestArticolQueryMetadata.Cantitate).Rows[0][cod]);

			TestArticolQuery pagina = new TestArticolQuery();
			// StartRecord 1 and NoRecords 1, sorted by sCod, return the second row, J16-B, so the
			// start is zero-based. AllRowsCount still reports all 3 rows of the group.
			pagina.StartRecord = 1;
			pagina.NoRecords = 1;
			pagina.OrderBy = "sCod";
			GenericDataTable table = pagina.ByColumnValue(grup, "J16");
			Assert.Equal(1, table.Rows.Count);
			Assert.Equal("J16-B", table.Rows[0][cod]);
			Assert.Equal(3, table.AllRowsCount);

			QueryRow row;
			new TestArticolQuery().GetRowByPK(idB, out row);
			Assert.Equal(idB, row.IdPK.Value);
			// The name and value pairs after the call text fill the function's parameters; the
			// test expects two of the three J16 rows for the value 7.
			table = new TestArticolQuery().ExecuteTableFunction("fn_TestArticolPeste(@sGrup, @nCantitate)", grup, "J16", TestArticolQueryMetadata.Cantitate, 7);
			Assert.Equal(2, table.Rows.Count);
		}

		[Fact]
		public void AdHocSqlRunsWithParameters()
		{
			TestArticolQuery.Adauga("J17", "J17-A", "Alfa", 3);
			TestArticolQuery.Adauga("J17", "J17-B", "Beta", 4);

			using (QueryRunner runner = new QueryRunner("SELECT sCod, nCantitate FROM TestArticol WHERE sGrup = @sGrup ORDER BY sCod"))
			{
				runner.SetParameter("sGrup", "J17");
				Assert.Equal(2, runner.Execute((QueryMetadata)null).Rows.Count);
			}
			QueryMetadata numeMetadata = new QueryMetadata(false);
			numeMetadata.MemberDefinitions.Add(new QueryMemberDefinition("Nume", "sNume", "Nume", true, DataType.VarWString, FilterDefinition.NotSupported));
			// ExecuteRow returns one row mapped by numeMetadata, whose only member, Nume, is read
			// as "Nume".
			using (QueryRunner runner = new QueryRunner("SELECT TOP 1 @oNume = sNume FROM TestArticol WHERE sCod = @sCod"))
			{
				runner.SetParameter("sCod", "J17-B");
				Assert.Equal("Beta", runner.ExecuteRow(numeMetadata)["Nume"]);
			}
			// @@Grup is set by the name Grup, without the @@. SelectWithoutCount with Execute()
			// hands back a raw IDataReader, read here by column position.
			QueryStatement statement = new QueryStatement(QueryStatement.SelectType.SelectWithoutCount, "sCod", "TestArticol", "sGrup = @@Grup", "sCod");
			using (QueryRunner runner = new QueryRunner(statement))
			{
				runner.SetParameter("Grup", "J17");
				IDataReader reader = runner.Execute();
				Assert.True(reader.Read());
				Assert.Equal("J17-A", reader.GetString(0));
			}

			TestArticolQueryMetadata metadata = new TestArticolQueryMetadata();
			TableMetadata tabel = new TableMetadata();
			tabel.TableName = "TestArticol";
			TableMemberDefinition cantitate = new TableMemberDefinition("Cantitate", "nCantitate", DataType.Int);
			TableMemberDefinition cod = new TableMemberDefinition("Cod", "sCod", DataType.VarWString);
			tabel.MemberDefinitions.Add(cantitate);
			tabel.MemberDefinitions.Add(cod);
			// The first call sets nCantitate to 9 where sCod is J17-A, making 9 the group maximum
			// (the other row has 4). The second call changes the key column itself, from J17-A to
			// J17-Z.
			new UpdateTableFunctions().UpdateOneColumnWhereAnotherColumn(tabel, cantitate, 9, cod, "J17-A");
			Assert.Equal(9, new TestArticolQuery().Max(TestArticolQueryMetadata.Cantitate, TestArticolQueryMetadata.Grup, "J17"));
			new UpdateTableFunctions().UpdateOneColumnWhereAnotherColumn(tabel, cod, "J17-Z", cod, "J17-A");
			Assert.True(new TestArticolQuery().Exists(TestArticolQueryMetadata.Cod, "J17-Z"));
			// Deleting J17-B leaves one J17 row, the renamed one.
			Assert.Equal(1, new GenericDal().DeleteByColumnName(TestArticolQueryMetadata.Cod, "J17-B", metadata));
			Assert.Equal(1, new TestArticolQuery().Count(TestArticolQueryMetadata.Grup, "J17"));
		}

		[Fact]
		public void ARunnersRangeStaysOffTheCallersStatement()
		{
			TestArticolQuery.Insereaza("J17R", "J17R-A", null, 1);
			TestArticolQuery.Insereaza("J17R", "J17R-B", null, 2);
			TestArticolQuery.Insereaza("J17R", "J17R-C", null, 3);
			// The same statement runs first paged (start 1, one record) and then with no range.
			// Getting all 3 rows the second time shows that the first runner kept its range off
			// the shared statement.
			QueryStatement statement = new QueryStatement(QueryStatement.SelectType.Select, "sCod", "TestArticol", "sGrup = @@Grup", "sCod");
			using (QueryRunner runner = new QueryRunner(statement, null, 1, 1))
			{
				runner.SetParameter("Grup", "J17R");
				Assert.Equal(1, runner.Execute((QueryMetadata)null).Rows.Count);
			}
			using (QueryRunner runner = new QueryRunner(statement, null))
			{
				runner.SetParameter("Grup", "J17R");
				Assert.Equal(3, runner.Execute((QueryMetadata)null).Rows.Count);
			}
		}

		[Fact]
		public void ASmallBlobOrARowReadLeavesTheQueryAsItWas()
		{
			int id = TestArticolQuery.Adauga("J16B", "J16B-A", null, 1);
			TestArticolQuery.Adauga("J16B", "J16B-B", null, 2);
			TestArticolQuery query = new TestArticolQuery();
			// GetSmallBlob and Exists must leave no paging state on the query. The later
			// ByColumnValue returns both rows, and with NoRecords 1 it still reports an
			// AllRowsCount of 2.
			Assert.Null(query.GetSmallBlob(id, "sNota"));
			Assert.Equal(2, query.ByColumnValue(TestArticolQueryMetadata.Grup, "J16B").Rows.Count);
			query.NoRecords = 1;
			Assert.Equal(2, query.ByColumnValue(TestArticolQueryMetadata.Grup, "J16B").AllRowsCount);

			query = new TestArticolQuery();
			Assert.True(query.Exists(TestArticolQueryMetadata.Cod, "J16B-A"));
			query.NoRecords = 1;
			Assert.Equal(2, query.ByColumnValue(TestArticolQueryMetadata.Grup, "J16B").AllRowsCount);
		}

		[Fact]
		public void TheVersionFilterKeepsRowsOfAValidVersion()
		{
			TestArticolQuery.Adauga("J16V", "J16V-A", null, 1);
			TestArticolQuery query = new TestArticolQuery();
			// VersionFilter builds a filter from the query itself, and a row just added must pass
			// it.
			query.Filter = query.VersionFilter();
			Assert.Equal(1, query.ByColumnValue(TestArticolQueryMetadata.Grup, "J16V").Rows.Count);
		}

		[Fact]
		public void AKeyEndingTheSortIsNotSortedTwice()
		{
			TestArticolQuery query = new TestArticolQuery();
			// When the sort already ends with the key column IdTestArticol, OrderByWithKey returns
			// it as is, without appending the key again.
			query.OrderBy = "sCod, IdTestArticol";
			Assert.Equal("sCod, IdTestArticol", query.OrderByWithKey());
		}

		[Fact]
		public void InValuesOfDateAndDecimalColumnsAreWrittenAsTheirType()
		{
			DateTime data = new DateTime(2001, 2, 3, 10, 11, 12);
			// The row goes into Produs through NonQueryRunner, so its date and price have exact
			// known values to look for with IN.
			using (NonQueryRunner runner = new NonQueryRunner(new NonQueryStatement("INSERT INTO Produs (nVersion, sNume, nPret, dDataIntrare) VALUES (1, @sNume, @nPret, @dDataIntrare)", null)))
			{
				runner.SetParameter("sNume", "J16 IN " + DateTime.Now.Ticks);
				runner.SetParameter("nPret", 4.37m);
				runner.SetParameter("dDataIntrare", data);
				runner.Execute();
			}
			Assert.Equal(1, new ProdusQuery().GetAllRowsByColumnValueIn(ProdusMetadata.DataIntrare, new object[] { data }).Rows.Count);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under ro-RO a decimal written by culture would contain a comma, yet the IN list must
			// still find 4.37.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ro-RO");
			try
			{
				Assert.Equal(1, new ProdusQuery().GetAllRowsByColumnValueIn(ProdusMetadata.Pret, new object[] { 4.37m }).Rows.Count);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void InsertIsReadBackAndADuplicateKeyIsADalException()
		{
			int id = TestArticolQuery.Adauga("J17D", "J17D-A", "Delta", 6);
			using (QueryRunner runner = new QueryRunner("SELECT sNume, nCantitate FROM TestArticol WHERE IdTestArticol = @Id"))
			{
				runner.SetParameter("Id", id);
				IDataReader reader = runner.Execute();
				Assert.True(reader.Read());
				Assert.Equal("Delta", reader.GetString(0));
				Assert.Equal(6, reader.GetInt32(1));
			}
			// Adding the same code in the same group again must surface as
			// DALUniqueConstraintException.
			Assert.Throws<DALUniqueConstraintException>(delegate { TestArticolQuery.Insereaza("J17D", "J17D-A", "Alta", 7); });
		}
	}
}
