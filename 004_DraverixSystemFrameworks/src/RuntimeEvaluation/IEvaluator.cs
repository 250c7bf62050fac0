using System.Data;

namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
	/// <summary>
	/// An generic evaluator which is able to evaluate expressions at runtime.
	/// </summary>
	public interface IEvaluator
	{
		/// <summary>
		/// Compile adds boilerplate code so as to make possible the runtime execution of expression evaluators.
		/// </summary>
		/// <returns>Plain CS/VB code.</returns>
		string Compile();
		/// <summary>
		/// Add an expression to be evaluated.
		/// </summary>
		/// <param name="variableName">Name of the variable which holds the evaluated expression.</param>
		/// <param name="type"></param>
		/// <param name="fieldDefinition">Field definition e.g. Nr1 + Nr2 * Nr10</param>
		/// <param name="IdPyMentiune"></param>
		void AddExpression( string variableName, FieldType type, string fieldDefinition, int IdPyMentiune );
		/// <summary>
		/// Evaluate the expression using the numeric values provided in the DataSet.
		/// </summary>
		/// <param name="dataSet">Normes data.</param>
		void Evaluate( DataSet dataSet );
	}
}
