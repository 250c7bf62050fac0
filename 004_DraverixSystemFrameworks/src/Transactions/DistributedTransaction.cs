/*
 * Runs code inside a COM+ transaction by entering a ServiceDomain configured with a transaction
 * option, an isolation level and an optional TIP URL, and leaving it on Dispose. Enlist marks the
 * context to abort straight away, so the work commits only if Complete or CompleteCurrent calls
 * SetComplete before Dispose calls ServiceDomain.Leave. Leave returns the resulting
 * TransactionStatus. The static members act on whatever domain is current, so each Enlist must be
 * matched by exactly one DisposeCurrent or Dispose.
 */
using System;
using System.EnterpriseServices;

namespace Draverix.SystemFrameworks.Transactions
{
	public sealed class DistributedTransaction : IDisposable
	{
		//Required, ReadCommitted
		public DistributedTransaction()
			: this(TransactionOption.Required, TransactionIsolationLevel.ReadCommitted, null)
		{
		}

		public DistributedTransaction(TransactionOption transaction)
			: this(transaction, TransactionIsolationLevel.ReadCommitted, null)
		{
		}

		public DistributedTransaction(TransactionOption transaction, TransactionIsolationLevel isolationLevel)
			: this(transaction, isolationLevel, null)
		{
		}


		public DistributedTransaction(TransactionOption transaction, TransactionIsolationLevel isolationLevel, string tipUrl)
		{
			Enlist(tipUrl, transaction, isolationLevel);
		}

		public static void Enlist(string tipUrl)
		{
			Enlist(tipUrl, TransactionOption.Required, TransactionIsolationLevel.ReadCommitted);
		}

		public static void Enlist(string tipUrl, TransactionOption transaction, TransactionIsolationLevel isolationLevel)
		{
			ServiceConfig sc = new ServiceConfig();
			sc.Transaction = transaction;
			sc.IsolationLevel = isolationLevel;
			sc.TipUrl = tipUrl;
			ServiceDomain.Enter(sc);	
			// Aborting is the default outcome until SetComplete overrides it.
			ContextUtil.SetAbort();
		}

		/// <summary>
		/// Returns an empty string when there is no transaction, or when the transaction does not
		/// expose ITipTransaction.
		/// </summary>
		public static string GetTipUrl()
		{
			if (ContextUtil.IsInTransaction)
			{
				ITipTransaction tipTransaction = ContextUtil.Transaction as ITipTransaction;

				if (tipTransaction != null)
				{
					string url = string.Empty;
					tipTransaction.GetTransactionUrl(ref url);
					return url;
				}
			}

			return string.Empty;
		}

		#region IDisposable Members

		public void Complete()
		{
			CompleteCurrent();
		}
		public void Dispose()
		{
			DisposeCurrent();
		}

		public static TransactionStatus DisposeCurrent()
		{
			return ServiceDomain.Leave();
		}

		public static void CompleteCurrent()
		{
			ContextUtil.SetComplete();
		}



		#endregion
	}
}
