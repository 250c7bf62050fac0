/*
 * Keeps a key/value cache that lives as long as one database transaction. A static table maps each
 * transaction id to its instance. GetInstance, which needs an active transaction, creates the
 * instance on first request. The public static ContainsObject, GetObject and SetObject reach the
 * current transaction's instance through MyDbContext. At the end of the transaction, committed or
 * rolled back, OnEndTransactionEventHandler calls Cleanup, which empties the instance and removes
 * it from the table.
 */
using System.Collections;
using System.Diagnostics;

using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.Transactions.Wrappers;

namespace Draverix.DataAccess.Transactions
{
	public class TransactionalCache
	{
		/// <summary>
		/// This table is shared across threads. Inserts and Remove happen under lockObject, while
		/// reads are not locked.
		/// </summary>
		private static Hashtable transactionsCaches = new Hashtable();
		private static object lockObject = new object();
		private Hashtable perTransactionCache = new Hashtable();
		private string stackTrace;
		private int transactionId;

		private TransactionalCache(int transactionId)
		{
			this.transactionId = transactionId;
			this.stackTrace = new StackTrace().ToString();
		}

		internal static TransactionalCache GetInstance()
		{
			Debug.Assert(MyDbContext.ContextHasTransaction(), "Context not found");
			int transactionId = MyDbContext.GetCurrentTransactionId();
			return TransactionalCache.GetInstance(transactionId);
		}

		private static TransactionalCache GetInstance(int transactionId)
		{
			TransactionalCache result;
			// optimization first, see if it's there
			if (!transactionsCaches.ContainsKey(transactionId)) 
			{
				lock (lockObject) 
				{
					// check again, someone could have modified it in the meantime
					if (!transactionsCaches.ContainsKey(transactionId)) 
					{
						result = new TransactionalCache(transactionId);
						TransactionalCache.CheckStatus();
						transactionsCaches.Add(transactionId, result);
					} 
					else 
					{
						result = TransactionalCache.GetExistingInstance(transactionId);
					}
				}
			} 
			else 
			{
				result = TransactionalCache.GetExistingInstance(transactionId);
			}
			return result;
		}

		private static TransactionalCache GetExistingInstance(int transactionId)
		{
			Debug.Assert(transactionsCaches.ContainsKey(transactionId), "TransactionCache not found");
			return (TransactionalCache) transactionsCaches[transactionId];
		}

		/// <summary>
		/// Returns null outside a transaction, and inside one it never creates the instance. If
		/// GetInstance has not run for this transaction, the Debug assertion fires in debug builds.
		/// In release builds the Hashtable indexer yields null, and the callers behave as if there
		/// were no cache.
		/// </summary>
		private static TransactionalCache GetCurrentInstance()
		{
			TransactionalCache result;
			if (MyDbContext.ContextHasTransaction())
			{
				Debug.Assert(MyDbContext.ContextHasTransaction(), "Context not found");
				int transactionId = MyDbContext.GetCurrentTransactionId();
				result = TransactionalCache.GetExistingInstance(transactionId);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Must run on a thread whose context still holds this transaction, as the assertion
		/// compares the current id with the stored one.
		/// </summary>
		internal void Cleanup()
		{
			Trace.WriteLine("Clear cache");
			Debug.Assert(MyDbContext.ContextHasTransaction(), "Context not found");
			int transactionId = MyDbContext.GetCurrentTransactionId();
			Debug.Assert(transactionId == this.transactionId, "Transaction ids are different");
			this.perTransactionCache.Clear();
			lock (lockObject)
			{
				transactionsCaches.Remove(this.transactionId);
			}
			CheckStatus();
		}

		internal static void CheckStatus()
		{
		}

		internal void OnEndTransactionEventHandler(bool commit)
		{
			this.Cleanup();
		}

		public static bool ContainsObject(string key)
		{
			TransactionalCache transactionalCache = GetCurrentInstance();
			if (transactionalCache != null)
			{
				return transactionalCache.perTransactionCache.ContainsKey(key);
			}
			else
				return false;
		}

		/// <summary>
		/// A missing key and a key stored with null both return null; ContainsObject tells them
		/// apart.
		/// </summary>
		public static object GetObject(string key)
		{
			TransactionalCache transactionalCache = GetCurrentInstance();
			if (transactionalCache != null)
				return transactionalCache.perTransactionCache[key];
			else
				return null;
		}

		/// <summary>
		/// Outside a transaction, or before GetInstance has created the instance, the value is
		/// dropped.
		/// </summary>
		public static void SetObject(string key, object o)
		{
			TransactionalCache transactionalCache = GetCurrentInstance();
			if (transactionalCache != null)
				transactionalCache.perTransactionCache[key] = o;
			//else cannot add to shared cache
		}
	}
}
