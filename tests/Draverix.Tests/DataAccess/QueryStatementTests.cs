/*
 * Runs the query stored as J22ArticoleDinGrup with the metadata J22ArticolMetadata, both loaded
 * from the database by QueryStatementManager. It also checks that lookups of that query from
 * several threads at once throw nothing.
 */
using System;
using System.Collections;
using System.Threading;

using Draverix.Common.Data;
using Draverix.DataAccess;
using Draverix.DataAccess.SQLStatements.Queries;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J22: a query and its metadata stored in QueryStatementDB/QueryMetadataDB (tests/Draverix.Tests/sql/Tests.sql).
	/// </summary>
	public class QueryStatementTests
	{
		[Fact]
		public void StoredQueryRunsByNameWithItsParameter()
		{
			TestArticolQuery.Adauga("J22", "J22-B", "Beta", 2);
			TestArticolQuery.Adauga("J22", "J22-A", "Alfa", 1);

			QueryStatement statement = QueryStatementManager.GetQueryStatement("J22ArticoleDinGrup");
			Assert.Equal("V_TestArticol", statement.From);

			Hashtable parameters = new Hashtable();
			parameters["sGrup"] = "J22";
			// The parameter is keyed by column name. The test expects J22-A first, although it was
			// inserted second.
			GenericDataTable table = QueryStatementManager.GetAllRowsByQueryName("J22ArticoleDinGrup", "J22ArticolMetadata", parameters);
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("J22-A", table.Rows[0]["Cod"]);

			// Run by metadata name alone, the query reads the whole view, so only a lower bound on
			// the row count is checked.
			table = QueryStatementManager.GetAllRowsByQueryMetadataName("J22ArticolMetadata");
			Assert.True(table.Rows.Count >= 2);
			Assert.Equal("V_TestArticol", table.Metadata.TableName2);
		}

		[Fact]
		public void StoredQueriesAreFoundFromSeveralThreadsAtOnce()
		{
			// Shared by the four threads: the last exception raised by any lookup is kept here and
			// checked after every thread has joined.
			Exception error = null;
			Thread[] threads = new Thread[4];
			for (int i = 0; i < threads.Length; i++)
			{
				threads[i] = new Thread(delegate()
				{
					try
					{
						for (int j = 0; j < 10; j++)
						{
							QueryStatementManager.GetQueryStatement("J22ArticoleDinGrup");
						}
					}
					catch (Exception ex)
					{
						error = ex;
					}
				});
				threads[i].Start();
			}
			foreach (Thread thread in threads)
			{
				thread.Join();
			}
			Assert.Null(error);
		}
	}
}
