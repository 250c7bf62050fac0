namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
	/// <summary>
	/// Determines the language in which the expressions will be compiled
	/// </summary>
	public enum EvaluatorType
	{
		/// <summary>
		/// C#
		/// </summary>
		CS,
		/// <summary>
		/// Visual Basic
		/// </summary>
		VB
	}
}
