namespace Draverix.DataAccess.Transactions
{
	/// <summary>
	/// Defines the possible values for a transaction option
	/// </summary>
	public enum TransactionOption : int
	{
		/// <summary>
		/// The method will run in the caller context
		/// </summary>
		None,
		/// <summary>
		/// Creates a new transaction if no ambient transaction is provided by the transaction flow
		/// </summary>
		Supported,
		/// <summary>
		/// Same as 'Supported'
		/// </summary>
		Required,
		/// <summary>
		/// Always creates a new transaction, suspending any ambient transaction
		/// </summary>
		RequiredNew
	}
}
