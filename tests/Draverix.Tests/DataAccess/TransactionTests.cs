/*
 * Checks MyDbContext nesting: a context taken inside another joins it. Only the outermost one ends
 * the transaction, raises EndTransaction once with the outcome, and clears the transactional
 * cache.
 */
using Draverix.DataAccess.Transactions;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J21: nested contexts, rollback, EndTransaction, batch mode and the transactional cache.
	/// </summary>
	public class TransactionTests
	{
		[Fact]
		public void OnlyTheOwnerEndsTheTransaction()
		{
			string sfarsit = "";
			using (MyDbContext owner = MyDbContext.GetDbContext())
			{
				owner.EndTransaction += delegate(bool commit) { sfarsit += commit ? "commit" : "rollback"; };
				TestArticolQuery.Insereaza("J21", "J21-A", "Alfa", 1);
				using (MyDbContext inner = MyDbContext.GetDbContext())
				{
					TestArticolQuery.Insereaza("J21", "J21-B", "Beta", 2);
					// The inner Commit returns false and leaves the work for the owner.
					Assert.False(inner.Commit());
				}
				TransactionalCache.SetObject("J21", "valoare");
				Assert.Equal("valoare", TransactionalCache.GetObject("J21"));
				Assert.True(owner.Commit());
			}
			Assert.Equal("commit", sfarsit);
			// The cache entry lasts only as long as its transaction.
			Assert.False(TransactionalCache.ContainsObject("J21"));

			using (MyDbContext owner = MyDbContext.GetDbContext())
			{
				TestArticolQuery.Insereaza("J21", "J21-C", "Gama", 3);
				using (MyDbContext inner = MyDbContext.GetDbContext())
				{
					Assert.False(inner.Rollback());
				}
				Assert.True(owner.Rollback());
			}

			using (MyDbContext owner = MyDbContext.GetDbContext())
			{
				owner.BeginBatch();
				TestArticolQuery.Insereaza("J21", "J21-D", "Delta", 4);
				TestArticolQuery.Insereaza("J21", "J21-E", "Epsilon", 5);
				owner.EndBatch();
				owner.Commit();
			}
			// A, B, D and E are kept and C was rolled back, which makes four rows; J21 rows left
			// from earlier runs would change the count.
			Assert.Equal(4, new TestArticolQuery().Count(TestArticolQueryMetadata.Grup, "J21"));
			Assert.False(new TestArticolQuery().Exists(TestArticolQueryMetadata.Cod, "J21-C"));
		}

		[Fact]
		public void EndTransactionHandlersEndWithTheirTransaction()
		{
			string sfarsit = "";
			// Inside an outer context opened with false, each inner context runs its own
			// transaction, so each handler fires once, with its own outcome.
			using (MyDbContext call = MyDbContext.GetDbContext(false))
			{
				using (MyDbContext first = MyDbContext.GetDbContext())
				{
					first.EndTransaction += delegate(bool commit) { sfarsit += "h1:" + commit + ";"; };
					first.Commit();
				}
				using (MyDbContext second = MyDbContext.GetDbContext())
				{
					second.EndTransaction += delegate(bool commit) { sfarsit += "h2:" + commit; };
					second.Rollback();
				}
			}
			Assert.Equal("h1:True;h2:False", sfarsit);
		}
	}
}
