using System;

namespace Draverix.SystemFrameworks.Definitions
{
	/// <summary>
	/// This is a very simple enum which holds the values of posible transaction
	/// types supported by cutomMSDTCPub/Sub.
	/// </summary>
	[Serializable()]
	public enum ProviderType
	{
		/// <summary>SQLServer Transaction</summary>
		SQLServer,
		/// <summary>Oracle9i Transaction</summary>
		Oracle,
		/// <summary>The name the data access layer gives SQLServer</summary>
		SqlServer = SQLServer,
		/// <summary>The name the data access layer gives the provider it serves with the Oracle helper</summary>
		OleDb = Oracle
	}
}
