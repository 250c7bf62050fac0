/*
 * Checks SequenceManager keys, which are counted per table name in AutoNumberMgr and reserved
 * SequenceSizeCached at a time, so the stored NextValue runs ahead of the keys handed out.
 */
using Draverix.DataAccess;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J20: keys from AutoNumberMgr, per table, handed out in cached blocks.
	/// </summary>
	public class SequenceTests
	{
		[Fact]
		public void SequenceHandsOutKeysPerTableInCachedBlocks()
		{
			int bloc = AppSettings.DbSettings.SequenceSizeCached;
			int primul = SequenceManager.Next("TestSecventa");
			// With a block of 10 and a first key of 5, the loop takes keys 6 to 16. Key 15 starts
			// the second block, so NextValue becomes 25, the first key plus two blocks.
			for (int i = 1; i <= bloc + 1; i++)
			{
				Assert.Equal(primul + i, SequenceManager.Next("TestSecventa"));
			}
			int altul = SequenceManager.Next("TestArticol");
			Assert.Equal(altul + 1, SequenceManager.Next("TestArticol"));

			using (QueryRunner runner = new QueryRunner("SELECT NextValue FROM AutoNumberMgr WHERE TableName = @TableName"))
			{
				runner.SetParameter("TableName", "TestSecventa");
				Assert.Equal(primul + 2 * bloc, runner.ExecuteScalar());
			}
		}

		[Fact]
		public void ANewBlockReadAfterAnotherServerMovedTheCounterIsServedFromMemory()
		{
			Executa("DELETE FROM AutoNumberMgr WHERE TableName = @TableName");
			SequenceManager.Next("J20Salt");
			// Moves the stored counter by hand; the keys left in the cached block are still handed
			// out first.
			Executa("UPDATE AutoNumberMgr SET NextValue = 2000 WHERE TableName = @TableName");
			for (int i = 1; i < AppSettings.DbSettings.SequenceSizeCached; i++)
			{
				SequenceManager.Next("J20Salt");
			}
			Assert.Equal(2000, SequenceManager.Next("J20Salt"));
			Assert.Equal(2001, SequenceManager.Next("J20Salt"));
		}

		/// <summary>
		/// Every statement run here is bound to the J20Salt row.
		/// </summary>
		private static void Executa(string sql)
		{
			using (NonQueryRunner runner = new NonQueryRunner(new NonQueryStatement(sql, null)))
			{
				runner.SetParameter("TableName", "J20Salt");
				runner.Execute();
			}
		}
	}
}
