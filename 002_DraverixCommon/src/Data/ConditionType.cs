/*
 * Lists the comparison kinds a filter condition can use. The members from GreaterThan on are
 * aliases sharing an earlier member's value, so GreaterThan equals GreatherThan and Today equals
 * CurrentDate.
 */
namespace Draverix.Common.Data
{
	public enum ConditionType
	{
		None,

		LessThan,

		/// <summary>daca primul operator este mai mare decat al 2-lea</summary>
		GreatherThan,

		Equal,

		NotEqual,

		LessOrEqualThan,

		GreatherOrEqualThan,

		Between,

		NotBetween,

		Contains,

		StartsWith,

		EndsWith,

		InMonth,

		InDay,

		InYear,
        
		IsNull,

		IsNotNull,

		CurrentDate,
		GreaterThan = GreatherThan,
		GreaterThanOrEqual = GreatherOrEqualThan,
		LessThanOrEqual = LessOrEqualThan,
		LessOrEqual = LessOrEqualThan,
		Month = InMonth,
		Day = InDay,
		Year = InYear,
		Today = CurrentDate,
		Beginning = StartsWith,
		AnsiBeginning = StartsWith
	}
}
