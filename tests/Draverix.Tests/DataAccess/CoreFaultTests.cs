/*
 * Each test pins one behaviour of the data access core against the TestArticol table. The
 * behaviours are: nested MyDbContext transactions, parameter names in repeated updates and
 * batches, @@ user parameters in paged statements, ANSI text values, quoting of string column
 * types, batched deletes with their hooks, and paging SQL for Oracle. The row groups F1 to F6 keep
 * each test's rows apart.
 */
using System;
using System.IO;
using System.Text;

using Draverix.Common.Data;
using Draverix.DataAccess;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.Transactions;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// Faults found in the data access core (003 src), one test each.
	/// </summary>
	public class CoreFaultTests
	{
		[Fact]
		public void AContextAfterTheOwnersCommitBeginsItsOwnTransaction()
		{
			// The outer context spans both inner ones. The first inner context commits its row.
			// The second, opened after that commit, must begin its own transaction, so its
			// Rollback returns true and removes only its row, leaving one F1 row.
			using (MyDbContext call = MyDbContext.GetDbContext(false))
			{
				using (MyDbContext first = MyDbContext.GetDbContext())
				{
					TestArticolQuery.Insereaza("F1", "F1-A", "Alfa", 1);
					first.Commit();
				}
				using (MyDbContext second = MyDbContext.GetDbContext())
				{
					TestArticolQuery.Insereaza("F1", "F1-B", "Beta", 2);
					Assert.True(second.Rollback());
				}
			}
			Assert.Equal(1, new TestArticolQuery().Count(TestArticolQueryMetadata.Grup, "F1"));
		}

		[Fact]
		public void ParameterNamesAreValidWhateverTheHashCode()
		{
			int id = TestArticolQuery.Adauga("F2", "F2-0", null, 0);
			for (int i = 1; i <= 10; i++)
			{
				// Each UpdateSmallBlob passes the current version i, starting from the new row's
				// 1, and is expected to return i + 1.
				Assert.Equal(i + 1, GenericDal.UpdateSmallBlob("TestArticol", "IdTestArticol", id, i, "sNotaAnsi", DataType.Text, "v" + i));
			}
			using (MyDbContext context = MyDbContext.GetDbContext())
			{
				// Ten inserts go into one batch and are committed once; with the row from Adauga,
				// the group holds 11.
				context.BeginBatch();
				for (int i = 1; i <= 10; i++)
				{
					TestArticolQuery.Insereaza("F2", "F2-" + i, null, i);
				}
				context.EndBatch();
				context.Commit();
			}
			Assert.Equal(11, new TestArticolQuery().Count(TestArticolQueryMetadata.Grup, "F2"));
		}

		[Fact]
		public void AUserParameterEndsAtASemicolonOfThePagedBatch()
		{
			TestArticolQuery.Insereaza("F3", "F3-A", null, 1);
			TestArticolQuery.Insereaza("F3", "F3-B", null, 2);
			// @@Grup is a user parameter. In the paged batch (start 1, one record), it must still
			// be bound, giving F3-B as the only row on the page and 2 as the total.
			QueryStatement statement = new QueryStatement(QueryStatement.SelectType.Select, "sCod", "TestArticol", "sGrup = @@Grup", "sCod");
			using (QueryRunner runner = new QueryRunner(statement, null, 1, 1))
			{
				runner.SetParameter("Grup", "F3");
				GenericDataTable table = runner.Execute((QueryMetadata)null);
				Assert.Equal("F3-B", table.Rows[0]["sCod"]);
				Assert.Equal(2, table.AllRowsCount);
			}
		}

		[Fact]
		public void TextColumnsAreWrittenAndReadAsAnsiText()
		{
			int id = TestArticolQuery.Adauga("F4", "F4-A", null, 0);
			StringBuilder text = new StringBuilder();
			// The loop makes a text of over 40000 characters, all ASCII, so reading it back
			// through an ASCII writer gives the same string.
			while (text.Length < 40000)
			{
				text.Append("Text ").Append(text.Length).Append(", ");
			}
			// UpdateBlob pulls the text through the DataAvailable callback of a TextReaderData
			// that wraps the string.
			GenericDal.UpdateBlob("TestArticol", "IdTestArticol", id, 1, "sNotaAnsi", DataType.Text, new DataAvailableEventHandler(new TextReaderData(new StringReader(text.ToString())).ReadDataAvailableEventHandler));
			MemoryStream citit = new MemoryStream();
			StreamWriter writer = new StreamWriter(citit, Encoding.ASCII);
			new TestArticolQuery().GetBlob(id, "sNotaAnsi", writer);
			writer.Flush();
			Assert.Equal(text.ToString(), Encoding.ASCII.GetString(citit.ToArray()));
		}

		[Fact]
		public void ValuesOfVarAndWideStringColumnsAreQuoted()
		{
			// Values for VarString, WString and VarWString must all be quoted, with the inner
			// quote doubled.
			foreach (DataType type in new DataType[] { DataType.VarString, DataType.WString, DataType.VarWString })
			{
				FilterCondition condition = new FilterCondition();
				condition.ColumnName = "sNume";
				condition.ColumnType = type;
				condition.ConditionType = ConditionType.Equal;
				condition.Value1 = "O'Caiet";
				Assert.Equal("[sNume] = 'O''Caiet'", Database.ParseFilter(new Filter(new FilterCondition[] { condition })));
			}
		}

		[Fact]
		public void TwoDeletesWithTheirHooksRunInOneBatch()
		{
			int[] ids = new int[] { TestArticolQuery.Adauga("F6", "F6-A", null, 1), TestArticolQuery.Adauga("F6", "F6-B", null, 2) };
			// A table metadata holding only the key member is enough for DeleteTableCommand.
			TableMetadata tabel = new TableMetadata();
			tabel.TableName = "TestArticol";
			TableMemberDefinition cheie = new TableMemberDefinition("IdPK", "IdTestArticol", DataType.Int);
			tabel.MemberDefinitions.Add(cheie);
			tabel.PrimaryKey = cheie;
			using (MyDbContext context = MyDbContext.GetDbContext())
			{
				context.BeginBatch();
				foreach (int id in ids)
				{
					DeleteTableCommand delete = new DeleteTableCommand(context);
					delete.TableMetadata = tabel;
					delete.PrimaryKeyValue = id;
					// DefaultDalEventsSqlServer.Instance supplies the hooks run with each delete.
					// Both deletes share one batch and one commit, and the group must end up
					// empty.
					delete.DalEvents = DefaultDalEventsSqlServer.Instance;
					delete.Execute();
				}
				context.EndBatch();
				context.Commit();
			}
			Assert.Equal(0, new TestArticolQuery().Count(TestArticolQueryMetadata.Grup, "F6"));
		}

		[Fact]
		public void OracleLimitsThePageAfterSorting()
		{
			// OracleDatabaseHelper is created by reflection, from the assembly of Database, using
			// its full type name.
			DatabaseHelper oracle = (DatabaseHelper)Activator.CreateInstance(typeof(Database).Assembly.GetType("Draverix.DataAccess.OracleDatabaseHelper"));
			QueryStatement statement = new QueryStatement(QueryStatement.SelectType.Select, "sCod", "TestArticol", "sGrup = :Grup", "sCod");
			// Start 20 with 10 records gives ROWNUM <= 30. The limit is applied outside the sorted
			// inner select, so rows are cut after ORDER BY.
			statement.StartRecord = 20;
			statement.NoRecords = 10;
			Assert.Equal("SELECT * FROM (SELECT sCod FROM TestArticol WHERE 1 = 1  AND sGrup = :Grup ORDER BY sCod) WHERE ROWNUM <= 30", oracle.GetStatementForFilter(statement, null));
		}
	}
}
