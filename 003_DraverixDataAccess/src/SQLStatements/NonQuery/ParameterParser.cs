/*
 * Finds prefixed parameter names in SQL text and appends a suffix to each one.
 */
using System;
using System.Text.RegularExpressions;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	public class ParameterParser
	{
		private ParameterParser()
		{
		}
		/// <summary>
		/// The lookbehind skips a prefix preceded by another prefix, so a doubled prefix is not
		/// matched.
		/// </summary>
		public static readonly Regex Parameters = new Regex(
			String.Format(@"(?<!{0}){0}(?<name>[#$\w]+)",
			Database.ParameterPrefix), 
			RegexOptions.Compiled | RegexOptions.ExplicitCapture);
			
		public static String AppendSufix(String statement, String sufix)
		{		
			return Parameters.Replace(statement, 
				Database.ParameterPrefix + "${name}" + sufix);
		}
	}
}
