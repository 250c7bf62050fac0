using System;

namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
	/// <summary>
	/// A formula of the formula tree: its name, its explanation and its expression, which is either
	/// an input value or a calculated field.
	/// </summary>
	public class Formula : IFormula
	{
		private string nume;
		private string explicatii;
		private string expresie;
		private bool isInputParameter;
		private int idPyMentiune;
		private DateTime dataStart;
		private DateTime dataEnd;

		public Formula(string nume, string explicatii, string expresie)
		{
			this.nume = nume;
			this.explicatii = explicatii;
			this.expresie = expresie;
		}

		public string Nume
		{
			get { return nume; }
			set { nume = value; }
		}

		public string Explicatii
		{
			get { return explicatii; }
			set { explicatii = value; }
		}

		public string Expresie
		{
			get { return expresie; }
			set { expresie = value; }
		}

		/// <summary>
		/// True when the formula is an input value, not a calculated field.
		/// </summary>
		public bool IsInputParameter
		{
			get { return isInputParameter; }
			set { isInputParameter = value; }
		}

		/// <summary>
		/// The expression, as the evaluator takes it.
		/// </summary>
		public string Valoare
		{
			get { return expresie; }
			set { expresie = value; }
		}

		public FieldType Type
		{
			get { return isInputParameter ? FieldType.Value : FieldType.Calculated; }
			set { isInputParameter = value == FieldType.Value; }
		}

		public int IdPyMentiune
		{
			get { return idPyMentiune; }
			set { idPyMentiune = value; }
		}

		public DateTime DataStart
		{
			get { return dataStart; }
			set { dataStart = value; }
		}

		public DateTime DataEnd
		{
			get { return dataEnd; }
			set { dataEnd = value; }
		}
	}
}
