/*
 * SOAP header that carries a transaction's tip URL; the one-argument constructor also marks it as
 * mandatory for the receiver.
 */
using System.Web.Services.Protocols;

namespace Draverix.SystemFrameworks.Transactions
{
	public sealed class DistributedTransactionHeader: SoapHeader
	{
		public string TipUrl;

		public DistributedTransactionHeader() 
		{
		}

		public DistributedTransactionHeader(string tipUrl) 
		{
			this.TipUrl = tipUrl;
			this.MustUnderstand = true;
		}
	}
}
