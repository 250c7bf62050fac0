/*
 * Pairs an SQL string with its ParameterDefinition objects, stored in a dictionary keyed by each
 * definition's Name so code in the same assembly can fetch one through GetParameter; the private
 * constructor leaves the public two-argument one as the only way to build it.
 */
namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	public class NonQueryStatement
	{
		private string sqlStatement;

		private ParameterDefinitionDictionary hashParameterDefinition = new ParameterDefinitionDictionary();

		private NonQueryStatement()
		{
		}

		public string SqlStatement
		{
			get { return sqlStatement; }
			set { sqlStatement = value; }
		}

		public NonQueryStatement(string sqlStatement, ParameterDefinition[] parametersDefinition)
		{
			System.Diagnostics.Debug.Assert(sqlStatement != null, "sqlStatement must be assigned.");
			this.sqlStatement = sqlStatement;

			// A null or empty array leaves the dictionary empty.
			if (parametersDefinition == null || parametersDefinition.Length == 0)
			{
				return;
			}

			foreach (ParameterDefinition definition in parametersDefinition)
			{
				hashParameterDefinition.Add(definition.Name, definition);
			}
		}

		public override string ToString()
		{
			return this.sqlStatement;
		}

		internal ParameterDefinition GetParameter(string parameterName)
		{
			return this.hashParameterDefinition[parameterName];
		}
	}
}
