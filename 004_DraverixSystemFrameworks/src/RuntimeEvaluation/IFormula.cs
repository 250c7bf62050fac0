/*
 * Describes a formula evaluated at runtime through read-write properties: a DataStart and DataEnd
 * pair, Nume, Valoare, IdPyMentiune and Type.
 */
using System;

namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
	/// <summary>
	/// A formula evaluated at runtime.
	/// </summary>
	public interface IFormula
	{
		DateTime DataStart
		{
			set;
			get;
		}

		DateTime DataEnd
		{
			set;
			get;
		}

		string Nume
		{
			set;
			get;
		}

		string Valoare
		{
			set;
			get;
		}

		int IdPyMentiune
		{
			set;
			get;
		}

		/// <summary>
		/// Either Value or Calculated.
		/// </summary>
		FieldType Type
		{
			set;
			get;
		}
	}
}
