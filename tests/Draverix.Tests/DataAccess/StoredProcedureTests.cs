/*
 * Runs two stored procedures over the TestArticol rows of group J18. One returns outputs, a return
 * value and a table; the other returns a FOR XML result read as an XmlDocument.
 */
using System.Collections;
using System.Data;
using System.Xml;

using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J18: stored procedures with output and return values, a result table and FOR XML.
	/// </summary>
	public class StoredProcedureTests
	{
		[Fact]
		public void StoredProcedureReturnsOutputsReturnValueTableAndXml()
		{
			// B is inserted before A, so the checks that J18-A comes first cannot pass on
			// insertion order alone; the counts of 2 assume no other J18 rows.
			TestArticolQuery.Insereaza("J18", "J18-B", "Beta", 2);
			TestArticolQuery.Insereaza("J18", "J18-A", "Alfa", 1);

			StoredProcedureRunner runner = new StoredProcedureRunner("sp_TestArticolNumara");
			runner.SetParameter("sGrup", "J18", DataType.VarWString);
			runner.SetParameter("nNumar", null, DataType.Int, ParameterDirection.Output);
			runner.SetParameter("sPrimul", null, DataType.VarWString, ParameterDirection.Output);
			runner.SetParameter("RETURN_VALUE", null, DataType.Int, ParameterDirection.ReturnValue);
			// Execute returns the output and return values keyed by parameter name; the same
			// runner, with the same parameters, then gives the table.
			Hashtable outputs = runner.Execute();
			Assert.Equal(2, outputs["nNumar"]);
			Assert.Equal("J18-A", outputs["sPrimul"]);
			Assert.Equal(7, outputs["RETURN_VALUE"]);
			GenericDataTable table = runner.ExecuteReturnTable();
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("J18-A", table.Rows[0]["sCod"]);

			XMLStoredProcedureRunner xmlRunner = new XMLStoredProcedureRunner("sp_TestArticolXml");
			xmlRunner.SetParameter("sGrup", "J18", DataType.VarWString);
			XmlDocument document = xmlRunner.ExecuteXmlReader();
			Assert.Equal(2, document.SelectNodes("/Articole/TestArticol").Count);
			Assert.Equal("J18-A", document.SelectSingleNode("/Articole/TestArticol/@sCod").Value);
		}
	}
}
