/*
 * Picks an evaluator implementation by type, then adds each formula to it as an expression.
 */
using System;

namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
	/// <summary>
	/// Builds an evaluator from a set of formulas.
	/// </summary>
	public class HelperBuilder
	{
		private IFormula[] formule;
		public HelperBuilder(IFormula[] formule, EvaluatorType evalType)
		{
			this.formule = formule;
			
			switch(evalType)
			{
				case EvaluatorType.CS :
					evaluator = new EvaluatorCS();
					break;

				case EvaluatorType.VB :
					// No evaluator is built, so no formula is added.
					throw new ApplicationException("Evaluator VB neimplementat.");
			}

			// Must follow the switch, because it adds through the evaluator chosen there.
			BuildEvaluator(formule);
		}

		private IEvaluator evaluator = null;

		public IEvaluator Evaluator
		{
			get
			{
				return evaluator;
			}
		}
		private void BuildEvaluator(IFormula[] formule)
		{
			foreach(IFormula f in formule)
			{
				evaluator.AddExpression(f.Nume, f.Type, f.Valoare, f.IdPyMentiune);
			}
		}
	}
}
