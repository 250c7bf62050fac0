/*
 * Checks runtime formula evaluation and the formula tree. The first test builds formulas with a
 * helper, gets a C# evaluator from HelperBuilder, compiles it and evaluates it over the DataSet
 * from Salarii, then checks the rows written to PersonalOut, a single-formula evaluation and a
 * compile error. The second test reads nested formula XML into a FormulaTree and checks that
 * writing it back gives the same string.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;

using Draverix.SystemFrameworks.RuntimeEvaluation;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// J33: formulas built by HelperBuilder, compiled by EvaluatorCS over the
	/// PersonalIn/Mentiune/PersonalOut DataSet; FormulaTree XML.
	/// </summary>
	public class RuntimeEvaluationTests
	{
		/// <summary>
		/// Leaves the description empty and sets the two flags the evaluator reads; IdPyMentiune
		/// becomes the second column of each PersonalOut row.
		/// </summary>
		private static Formula Formula(string nume, string expresie, bool isInputParameter, int idPyMentiune)
		{
			Formula formula = new Formula(nume, string.Empty, expresie);
			formula.IsInputParameter = isInputParameter;
			formula.IdPyMentiune = idPyMentiune;
			return formula;
		}

		/// <summary>
		/// Builds two employees, each with SAL and CAS values. PersonalOut starts empty; its column
		/// order (IdPersonal, IdPyMentiune, Valoare) is the order the ItemArray assertions compare.
		/// </summary>
		private static DataSet Salarii()
		{
			DataSet dataSet = new DataSet();
			DataTable personalIn = dataSet.Tables.Add("PersonalIn");
			personalIn.Columns.Add("IdPersonal", typeof(int));
			personalIn.Columns.Add("SPOR", typeof(decimal));
			personalIn.Rows.Add(new object[] { 1, 100m });
			personalIn.Rows.Add(new object[] { 2, 0m });
			DataTable mentiune = dataSet.Tables.Add("Mentiune");
			mentiune.Columns.Add("IdPersonal", typeof(int));
			mentiune.Columns.Add("PyMentiuneCod", typeof(string));
			mentiune.Columns.Add("Valoare", typeof(decimal));
			mentiune.Rows.Add(new object[] { 1, "SAL", 1000m });
			mentiune.Rows.Add(new object[] { 1, "CAS", 50m });
			mentiune.Rows.Add(new object[] { 2, "SAL", 2000m });
			mentiune.Rows.Add(new object[] { 2, "CAS", 200m });
			DataTable personalOut = dataSet.Tables.Add("PersonalOut");
			personalOut.Columns.Add("IdPersonal", typeof(int));
			personalOut.Columns.Add("IdPyMentiune", typeof(int));
			personalOut.Columns.Add("Valoare", typeof(decimal));
			return dataSet;
		}

		[Fact]
		public void EvaluatorFillsPersonalOutFromTheFormulas()
		{
			// SPOR is an input parameter with no expression, so the expected values show it is
			// read from the SPOR column of PersonalIn.
			IFormula[] formule = new IFormula[] {
				Formula("SPOR", string.Empty, true, 0),
				Formula("BRUT", "Value(\"SAL\") + SPOR", false, 1),
				Formula("NET", "BRUT - Value(\"CAS\")", false, 2) };
			IEvaluator evaluator = new HelperBuilder(formule, EvaluatorType.CS).Evaluator;
			evaluator.Compile();
			DataSet dataSet = Salarii();
			evaluator.Evaluate(dataSet);

			DataRowCollection rows = dataSet.Tables["PersonalOut"].Rows;
			// There are two employees and two computed formulas, so four rows; the input SPOR
			// writes none. Employee 1: BRUT = 1000 + 100 = 1100 and NET = 1100 - 50 = 1050.
			// Employee 2: BRUT = 2000 + 0 = 2000 and NET = 2000 - 200 = 1800.
			Assert.Equal(4, rows.Count);
			Assert.Equal(new object[] { 1, 1, 1100m }, rows[0].ItemArray);
			Assert.Equal(new object[] { 1, 2, 1050m }, rows[1].ItemArray);
			Assert.Equal(new object[] { 2, 1, 2000m }, rows[2].ItemArray);
			Assert.Equal(new object[] { 2, 2, 1800m }, rows[3].ItemArray);

			// The cast reaches the overload that evaluates one named formula for one IdPersonal
			// and returns its row; it gives the same values as the full run.
			DataRow net = ((EvaluatorCS) evaluator).Evaluate(dataSet, "NET", 1);
			Assert.Equal(new object[] { 1, 2, 1050m }, net.ItemArray);

			// The expression ends in a dangling "+", so compiling fails with an
			// ApplicationException whose message starts with the asserted prefix.
			IEvaluator broken = new HelperBuilder(new IFormula[] { Formula("X", "Value(\"SAL\") +", false, 3) }, EvaluatorType.CS).Evaluator;
			ApplicationException error = Assert.Throws<ApplicationException>(delegate { broken.Compile(); });
			Assert.StartsWith("Erroare compilare", error.Message);
		}

		[Fact]
		public void FormulaTreeWritesTheXmlItRead()
		{
			// Each Formula lists the formulas it depends on inside its own Formule element. NET
			// has BRUT and CAS, BRUT has SPOR, and InputValue True marks SPOR as an input.
			string xml = "<Formule><Formula><Nume>NET</Nume><Descriere>salariul net</Descriere><Expresie>BRUT - Value(\"CAS\")</Expresie><InputValue>False</InputValue><Formule>"
				+ "<Formula><Nume>BRUT</Nume><Descriere></Descriere><Expresie>Value(\"SAL\") + SPOR</Expresie><InputValue>False</InputValue><Formule>"
				+ "<Formula><Nume>SPOR</Nume><Descriere>de intrare</Descriere><Expresie></Expresie><InputValue>True</InputValue><Formule></Formule></Formula></Formule></Formula>"
				+ "<Formula><Nume>CAS</Nume><Descriere></Descriere><Expresie>Value(\"CAS\")</Expresie><InputValue>False</InputValue><Formule></Formule></Formula></Formule></Formula></Formule>";
			FormulaTree tree = new FormulaTree(new XmlTextReader(new StringReader(xml)));
			Assert.Equal("NET", tree.Root.Formula.Nume);
			Assert.True(((FormulaTreeNode) ((FormulaTreeNode) tree.Root.Nodes[0]).Nodes[0]).Formula.IsInputParameter);
			// The strings are compared exactly, so element order and the empty elements written as
			// open/close pairs must survive the round trip.
			Assert.Equal(xml, tree.GetXml().OuterXml);
		}
	}
}
