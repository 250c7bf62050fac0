namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
	/// <summary>
	/// Types of fields which can be evaluated at runtime.
	/// </summary>
	public enum FieldType
	{
		/// <summary>
		/// Value - A field to be added in the expression as is ( No device to be evaluated/added with"" or 0.0 )
		/// </summary>
		Value,
		/// <summary>
		/// Calculated - A field to be added in the expression evaluated ( Devices must be evaluated with "" or 0.0 )
		/// </summary>
		Calculated
	}
}
