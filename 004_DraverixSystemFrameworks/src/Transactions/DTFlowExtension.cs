using System;
using System.Web.Services.Protocols;

namespace Draverix.SystemFrameworks.Transactions
{
	/// <summary>
	/// Web services protocols extension for transporting the application domain transaction manager
	/// </summary>
	public sealed class DTFlowExtension: SoapExtension
	{
		/// <summary>
		/// Set on the server once a transaction header is found, so the response stage completes
		/// the enlisted transaction.
		/// </summary>
		private bool inTransaction = false;

		public override object GetInitializer(Type serviceType)
		{
			return null;
		}

		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) 
		{
			return null;
		}

		///<summary>
		///                       Called one time when the extension instance is created.
		/// 
		///         initializer  An Object that is returned from GetInitializer
		///                      that you can use to store initialization data. When
		///                      this method is called by the framework, the input
		///                      Object instance is the Object returned from
		///                      GetInitializer.
		///</summary>
		public override void Initialize(object initializer) { }

		public override void ProcessMessage(SoapMessage message) 
		{
			switch (message.Stage) 
			{
				case SoapMessageStage.BeforeSerialize :
				{
					// On the server side, before the response is serialized: commit only if the
					// method succeeded, and always release the current transaction.
					if (inTransaction) 
					{
						try 
						{
							if (message.Exception == null) 
							{
								DistributedTransaction.CompleteCurrent();
							}
						}
						finally 
						{
							DistributedTransaction.DisposeCurrent();
						}
					} 
					else 
					{
						// On the client, a request made inside a distributed transaction carries
						// its TIP URL in a header.
						if (message is SoapClientMessage) 
						{
							string tipUrl = DistributedTransaction.GetTipUrl();
							if (tipUrl.Length > 0) 
							{
								message.Headers.Add(new DistributedTransactionHeader(tipUrl));
							}
						}
					}
				} break;
				case SoapMessageStage.AfterDeserialize :
				{
					if (message is SoapServerMessage) 
					{
						string tipUrl = string.Empty;
						foreach (SoapHeader header in message.Headers) 
						{
							SoapUnknownHeader unknownHeader = header as SoapUnknownHeader;
							// The header arrives as unknown because the service does not declare
							// it; marking it understood keeps MustUnderstand from failing the
							// call.
							if (unknownHeader != null &&
								unknownHeader.Element.Name == typeof(DistributedTransactionHeader).Name) 
							{
								unknownHeader.DidUnderstand = true;
								tipUrl = unknownHeader.Element.InnerText;
								break;
							}
						}
						if (tipUrl.Length > 0) 
						{
							DistributedTransaction.Enlist(tipUrl);
							inTransaction = true;
						}
					}
				} break;
			}
		}
	}
}
