using System;

namespace Draverix.DataAccess.SQLStatements.Queries
{
	/// <summary>
	/// Enum used to determined the kind of aggregated function that will be used
	/// </summary>
	public enum Function 
	{
		/// <summary>
		/// The order of the members fixes their integer values; reordering them changes any value
		/// that was stored as a number.
		/// </summary>
		Sum,
		Min,
		Max,
		Count,
		Avg
	}
}
