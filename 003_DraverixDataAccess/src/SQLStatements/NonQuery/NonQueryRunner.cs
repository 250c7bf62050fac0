using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;
using System.Diagnostics;

using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.Transactions.Wrappers;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.SystemFrameworks.ErrorManagement;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	/// <summary>
	/// Runs a NonQueryStatement. 
	/// </summary>
	public class NonQueryRunner : IDisposable
	{
		private NonQueryStatement	nonQueryStatement;
		/// <summary>
		/// Stays null until the first SetParameter, which HasParameters relies on.
		/// </summary>
		private IDictionary			parameters; // The dictionary with parameters

		/// <summary>
		/// The Constructor.
		/// Takes in a NonQueryStatement and returns a NonQueryRunner.
		/// </summary>
		/// <param name="nonQueryStatement"></param>
		public NonQueryRunner(NonQueryStatement nonQueryStatement)
		{
			Debug.Assert(nonQueryStatement != null);
			this.nonQueryStatement = nonQueryStatement;
		}

        private NonQueryRunner()
        {
        }

		/// <summary>
		/// The Parameters property.
		/// If parameters == null, create dictionary.
		/// </summary>
		private IDictionary Parameters
		{
			get
			{
				if (parameters == null)
				{
                    parameters = new HybridDictionary();
				}
				return parameters;
			}
		}

		public bool HasParameters
		{
			get 
			{ 
				return parameters != null; 
			}
		}

		/// <summary>
		/// Executes the nonQueryStatement.
		/// The nomQueryStatement is placed in the command. Then Execute is invoked on the command.
		/// </summary>
		/// <returns></returns>
		public int Execute()
		{
			// Each Execute gets its own context and disposes it, whether the command succeeds or
			// fails.
			MyDbContext dbContext = MyDbContext.GetDbContext(false);
			try
			{
				AbstractCommandWrapper cmd = 
					dbContext.CreateCommand() as AbstractCommandWrapper;

				// as anonymous block may contain SQL comments or 
				// parameter identifiers in text: --@and @Identifier'@Param' need to specify command type as text
				cmd.CommandType = CommandType.Text;

				cmd.AppendCommandText(SetParametersValues(cmd));				
				return cmd.ExecuteNonQuery();
			}
			catch (Exception eX)
			{
				ErrorManager.Publish(eX);
				// Errors are published first and then rethrown as translated DAL exceptions.
				throw Draverix.SystemFrameworks.Exceptions.DAL.DALExceptionTranslator.Translate(eX);
			}
			finally
			{
				if (dbContext != null)
					dbContext.Dispose();
			}
		}

		private String SetParametersValues(AbstractCommandWrapper cmd)
		{
			String statement = nonQueryStatement.ToString();

			// Without parameters the statement text is sent as is.
			if (!this.HasParameters)
				return statement;
			
			// if command batching is active the sufix starts as null and 
			// is generated from the hashcode of the first created parameter
			String sufix = cmd.IsBatch ? null : String.Empty;

			foreach (DictionaryEntry d in this.Parameters)
			{
				InternalSetParameter(cmd, (String) d.Key, d.Value, ref sufix);
			}	
			// Outside batching the suffix stays empty and names in the text are left unchanged.
			if (sufix.Length == 0)
				return statement;

			// Debug builds only; checks every parameter in the text against the dictionary before
			// renaming.
			ValidateReplace(statement);

			return ParameterParser.AppendSufix(statement, sufix);
		}

		/// <summary>
		/// Takes in a key and an value and puts them in dictionary Parameters.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetParameter(String name, Object value)
		{
            // Null becomes DBNull so the provider sends SQL NULL; setting the same name again
            // overwrites the value.
            Parameters[name] = value ==  null ? DBNull.Value : value;
 		}

		/// <summary>
		/// Takes in a command, a parameterName and a value. 
		/// Creates an IDataParameter and sets the value of the parameter.
		/// Recieves a type from the nonQueryStatement. By using it we allready know what type our
		/// parameter will have.
		/// The parameter created is added to a list.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="parameterName"></param>
		/// <param name="value"></param>
		private void InternalSetParameter(AbstractCommandWrapper cmd, string parameterName, Object value, ref String sufix)
		{
			IDbDataParameter parameter = cmd.CreateParameter();
			
			String newParameterName = Database.GetParameterName(parameterName);
			// In a batch the first parameter's hash code becomes the shared suffix, keeping names
			// distinct between statements in one command. Its sign bit is dropped: a hash code can
			// be negative, and '-' cannot be part of a parameter name.
			if (sufix == null)
			{
				sufix = (parameter.GetHashCode() & int.MaxValue).ToString();
			}
			
			
			// Add sufix used in ParameterParser to ensure unicity
			// Making Parameters[name]... to be Parameters[name + sufix] after
			// string replacing harmed the hash cleanliness
			String sufixedParameterName = newParameterName + sufix;
			
			parameter.ParameterName = sufixedParameterName;
			parameter.Direction = ParameterDirection.Input;
			parameter.Value = value;
			
			// The type is looked up by the unsuffixed name; without a definition the provider
			// infers it from the value.
			ParameterDefinition pDef = nonQueryStatement.GetParameter(newParameterName);
			if (pDef != null)
			{
				Database.SetProviderParameterType(parameter, pDef.Type);
			}
			cmd.Parameters.Add(parameter);
		}


		/// <summary>
		/// Performs an extra check of declared parameters in
		/// the query vs found ones in the dictionary.
		/// It is sensible for case sensitivity and more
		/// but is only used for debug builds
		/// </summary>
		/// <param name="statement"></param>
		[Conditional("DEBUG")]
		private void ValidateReplace(String statement)
		{
			
			MatchCollection matches = ParameterParser.Parameters.Matches(statement);
			foreach(Match match in matches)
			{
				String name = match.Groups["name"].Value;
				// Any name in the text with no dictionary entry fails; a DBNull value still counts
				// as present.
				if (parameters[name] == null)
				{
					throw new InvalidOperationException("ParameterParser replaced a non existing parameter: " + name);
				}
			}
			// The name comparison is case-sensitive, so a key differing only in case from the text
			// is reported missing.
			foreach(String parm in parameters.Keys)
			{
				bool found = false;
				foreach(Match match in matches)
				{
					if (match.Groups["name"].Value == parm)
					{
						found = true;
					}
				}
				if (!found)
				{
					throw new InvalidOperationException("ParameterParser did not find a parameter. You might want to use another name for " + parm);
				}
			}
		}

		#region IDisposable implementation
		public void Dispose()
        {
            // Only drops the statement reference; no connection is held here.
            nonQueryStatement = null;
        }
		#endregion
	}
}
