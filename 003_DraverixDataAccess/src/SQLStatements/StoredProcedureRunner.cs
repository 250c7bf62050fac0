/*
 * Runs one named stored procedure with parameters collected beforehand. SetParameter stores each
 * parameter in a hashtable keyed by its given name. Execute or ExecuteReturnTable then obtains a
 * connection through CreateDatabaseContext, builds the command in GetCommand with those
 * parameters, runs it and disposes the connection in a finally block. Execute returns the
 * non-input parameter values keyed by name without the provider prefix, and ExecuteReturnTable
 * returns the result set filled through Database. Any failure is published through ErrorManager
 * and rethrown as the exception DALExceptionTranslator produces.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;

using Draverix.SystemFrameworks;
using Draverix.Common.Data;

using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.Transactions.Wrappers;

using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess.SQLStatements
{
    public class StoredProcedureRunner : IDisposable
    {

        protected string spName;
        private bool needNewConnection;

        //parameter {name, value}
        private Hashtable parameters;
		/// <summary>
		/// Holds the data from one SetParameter call until a command exists. Scale and precision
		/// are applied only to Decimal parameters.
		/// </summary>
		private class SpParameter
		{
			public string parameterName;
			public object parameterValue;
			public DataType parameterType;
			public byte parameterScale;
			public byte parameterPrecision;
			public ParameterDirection parameterDirection ;
		}
		/// <summary>
		/// The table is created on first access, so SetCommandParameters always receives a table
		/// unless a subclass assigns null.
		/// </summary>
		protected Hashtable Parameters
        {
            get
            {
                if (parameters == null)
                {
                    parameters = new Hashtable();
                }
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }
		#region constructors / destructors
		
        /// <summary>
        /// Task: initialize object
        /// Notes: 
        ///		spName = stored procedure name
        ///		needNewConnection - if true, the SP is executed on a new connection, outside the current transaction context
        /// </summary>
        public StoredProcedureRunner(string spName) : this(spName, false) {}
        /// <summary>
        /// A null name and an empty name both throw ArgumentNullException.
        /// </summary>
        public StoredProcedureRunner(string spName, bool needNewConnection)
        {
            if (null == spName || 0 == spName.Length)
            {
                throw new System.ArgumentNullException("spName");
            }
            this.needNewConnection = needNewConnection;
            this.spName = spName;
        }
		#endregion constructors / destructors

		/// <summary>
		/// With needNewConnection the connection comes from Database.GetConnection and is opened
		/// here. Otherwise the current context's connection from MyDbContext.GetDbContext(false) is
		/// used as returned. Either way, the calling method disposes it when it finishes.
		/// </summary>
		protected IDbConnection CreateDatabaseContext()
		{
			IDbConnection myDbContext;
			if (needNewConnection)
			{
				// create new connection
				myDbContext = Database.GetConnection();
				myDbContext.Open();
			}
			else
			{
				// create current connection
				myDbContext = MyDbContext.GetDbContext(false);
			}
			return myDbContext;
		}

        /// <summary>
        /// Task: execute stored procedure;
        /// </summary>
        public Hashtable Execute()
        {
			IDbConnection myDbContext = this.CreateDatabaseContext();
           
            try
            {
                IDbCommand command = GetCommand(myDbContext);
                command.ExecuteNonQuery();
                // Output values are read after ExecuteNonQuery, since providers fill output
                // parameters only once the command has run.
                return GetOutParameters(command);
            }
            catch (Exception e)
            {
                // log error
                ErrorManager.Publish(e);
                throw DALExceptionTranslator.Translate(e);
            }
			finally
			{
                // Dispose the connection
				myDbContext.Dispose();
			}
        }

        /// <summary>
        /// Gets out/inout/return parameters from an IDbCommand
        /// </summary>
        /// <param name="command">command to search</param>
        /// <returns>Hashtable of type paramName/value</returns>
        private Hashtable GetOutParameters(IDbCommand command)
        {
            // Output, InputOutput and ReturnValue parameters are kept. TrimStart removes every
            // leading character found in Database.SpParameterPrefixChars, so @Total is returned as
            // Total when @ is in that set. Two parameters whose names differ only by that prefix
            // would collide and make Add throw ArgumentException.
            Hashtable outParameters = new Hashtable();
            for (int i = 0; i < command.Parameters.Count; i++)
            {
                IDbDataParameter p = (IDbDataParameter)command.Parameters[i];
                if (p.Direction == ParameterDirection.Input)
                {
                    continue;
                }
                string name = p.ParameterName.TrimStart(Database.SpParameterPrefixChars);
                outParameters.Add(name, Database.GetParameterValue(p));
            }
            return outParameters;
        }

        /// <summary>
        /// Gets a ready to execute command.
        /// </summary>
		private IDbCommand GetCommand(IDbConnection myDbContext)
        {
            IDbCommand result = myDbContext.CreateCommand();
            result.CommandType = CommandType.StoredProcedure;
            result.CommandText = spName;
            // The timeout is in seconds, so a procedure may run for up to an hour.
            result.CommandTimeout = 3600;
			Trace.WriteLine(String.Format("Executing command({0}): {1}", result.GetHashCode(), GetOneLineCommandText(result)));
			this.SetCommandParameters(result, Parameters);
            return result;
        }

        /// <summary>
        /// Task:
        ///		execute stored procedure
        /// Return: 
        ///		returned datatable.
        /// </summary>
        public Common.Data.GenericDataTable ExecuteReturnTable()
        {
            return ExecuteReturnTable(null);
        }
        /// <summary>
        /// Task:
        ///		execute stored procedure
        /// Return: 
        ///		returned datatable, filled using the given metadata.
        ///  </summary>
        public Common.Data.GenericDataTable ExecuteReturnTable(Common.Data.QueryMetadata metadata)
        {
			IDbConnection myDbContext = this.CreateDatabaseContext();
            try
            {
                IDbCommand cmd = GetCommand(myDbContext);
				// PrepareReturnResultset lets the provider helper adjust the command before
				// Database.FillDataTable fills the table. A null metadata argument comes from the
				// parameterless overload.
				Database.PrepareReturnResultset(cmd);
				return Database.FillDataTable(metadata, cmd);
            }
            catch (Exception e)
            {
                // log error
                ErrorManager.Publish(e);
				throw DALExceptionTranslator.Translate(e);
			}
			finally
			{
                // Dispose the connection
				myDbContext.Dispose();
			}
        }
		#region Parameters Stuff


		public void SetParameter(string parameterName, object parameterValue, DataType parameterType
			, ParameterDirection parameterDirection)
		{
			SetParameter(parameterName, parameterValue, parameterType
				, parameterDirection
				, 0, 0);	//default values for scale and precision
		}

		/// <summary>
		/// Creates all parameters for the stored procedure command.
		/// <param name="aCmd">IDbCommand object</param>
		/// <param name="parameters">parameter list</param>
		/// </summary>
		protected void SetCommandParameters(IDbCommand aCmd, Hashtable parameters)
		{
			if (parameters == null)
			{
				return;
			}
			//create a parameter for each spParameter
			foreach (SpParameter spParameter in parameters.Values)
			{

				// Hashtable enumeration order is unspecified, so parameters are added to the
				// command in no set order, not in the order SetParameter was called.
				IDbDataParameter parameter = aCmd.CreateParameter();
				parameter.ParameterName = Database.GetSpParameterName(spParameter.parameterName);
				parameter.Direction = spParameter.parameterDirection;
				Database.SetParameterType(parameter, spParameter.parameterType);
				parameter.Value = spParameter.parameterValue;
				if (spParameter.parameterType == DataType.Decimal )
				{
					parameter.Scale = spParameter.parameterScale;
					parameter.Precision = spParameter.parameterPrecision ;
				}
				Trace.WriteLine(String.Format("COMMAND({0}) PARAMETER: NAME({1}) VALUE({2})", aCmd.GetHashCode(), spParameter.parameterName, parameter.Value));
				// For these string types a value of abc gives Size 3. A null passed to
				// SetParameter was stored as DBNull.Value, whose text is empty, so it gives Size
				// 0.
				switch (spParameter.parameterType)
				{
					case DataType.String:
					case DataType.RichText:
					case DataType.Memo:
					case DataType.Xml:
						if (parameter.Value != null)
						{
							// The size is the current value's text length.
							parameter.Size = parameter.Value.ToString().Length;
						}
					break;
				}
				// An output gets room for the longest string that is not (max), whatever its
				// current value.
				if (parameter.Direction != ParameterDirection.Input)
				{
					parameter.Size = 4000;
				}

				aCmd.Parameters.Add(parameter);

			}
		}

		public void SetParameter(string parameterName, object parameterValue, DataType parameterType
			, ParameterDirection parameterDirection, byte parameterScale, byte parameterPrecision )
		{
			if (parameterName == null || parameterName.Length == 0)
			{
				throw new ArgumentException("Parameter name is null or empty");
			}

			// Null becomes DBNull.Value so the database receives NULL. Setting the same name again
			// replaces the earlier entry, since the table is keyed by name.
			if (null == parameterValue)
			{
				parameterValue = DBNull.Value;
			}
			SpParameter spParameter = new SpParameter();
			spParameter.parameterName =parameterName;
			spParameter.parameterValue = parameterValue;
			spParameter.parameterType = parameterType;
			spParameter.parameterScale = parameterScale;
			spParameter.parameterPrecision = parameterPrecision;
			spParameter.parameterDirection = parameterDirection;
			Parameters[parameterName] = spParameter;
		}
        public void SetParameter(string parameterName, object parameterValue, DataType parameterType)
		{	
			SetParameter(parameterName,  parameterValue,  parameterType, ParameterDirection.Input);
		}
		#endregion

		#region dispose
        public void Dispose()
        {

        }
		#endregion
		protected string GetOneLineCommandText(IDbCommand command)
		{
			// Line breaks become spaces so each trace entry stays on one line; \r\n turns into two
			// spaces.
			return command.CommandText.Replace("\n", " ").Replace("\r", " ");
		}
    }
}
