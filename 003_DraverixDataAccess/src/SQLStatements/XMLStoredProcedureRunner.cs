/*
 * Runs a stored procedure that returns XML and hands back the result as an XmlDocument. It reuses
 * the parameter and connection handling of StoredProcedureRunner but builds the command itself,
 * because the XML reader is only available on the SQL Server command held inside the connection's
 * command wrapper.
 */
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Diagnostics;
using Draverix.SystemFrameworks;
using Draverix.DataAccess.Transactions.Wrappers;

using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess.SQLStatements
{
	public class XMLStoredProcedureRunner : StoredProcedureRunner
	{
		
		public XMLStoredProcedureRunner(string spName) : base(spName) {}
		public XMLStoredProcedureRunner(string spName, bool needNewConnection) : base(spName, needNewConnection) {}

		/// <summary>
		/// Method: ExecuteXmlReader
		/// Task: Execute the current procedure, return the XML result
		/// Returns		XmlDocument
		/// </summary>
		public XmlDocument ExecuteXmlReader()
		{
			IDbConnection myDbContext =CreateDatabaseContext(); 
			Hashtable outParameters = new Hashtable();
            try
            {
                IDbCommand command = myDbContext.CreateCommand();

                // ExecuteXmlReader exists only on SqlCommand, so any other provider fails here
                // before execution. The context hands out the command wrapper; the SqlCommand is
                // the command it wraps.
                if (!(((AbstractCommandWrapper)command).Command is SqlCommand))
                {
                    // The check runs before any parameter is created, so a different provider
                    // fails without running anything. The exception is then published and
                    // translated like any other failure.
                    throw new System.Exception("IDbCommand is not SqlCommand. Cannot execute ExecuteXMLReader on non-SQLServer database");
                }
                SqlCommand sqlCommand = (SqlCommand)(AbstractCommandWrapper)command;
                // Unlike GetCommand in the base class, no CommandTimeout is set here, so the
                // SqlCommand default of 30 seconds applies.
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = spName;
				Trace.WriteLine(string.Format("Executing command({0}): {1}", sqlCommand.GetHashCode(), GetOneLineCommandText(sqlCommand)));
				SetCommandParameters(sqlCommand, this.Parameters);

                XmlReader reader = sqlCommand.ExecuteXmlReader();

                //Get the out parameters
                for (int i = 0; i < command.Parameters.Count; i++)
                {
                    // Output, InputOutput and ReturnValue parameters are collected with the first
                    // character of their name removed, so @Total becomes Total.
                    if (((IDbDataParameter)command.Parameters[i]).Direction == ParameterDirection.InputOutput
                     || ((IDbDataParameter)command.Parameters[i]).Direction == ParameterDirection.Output
                     || ((IDbDataParameter)command.Parameters[i]).Direction == ParameterDirection.ReturnValue)
                    {
                        outParameters.Add(((IDbDataParameter)command.Parameters[i]).ParameterName.Substring(1), ((IDbDataParameter)command.Parameters[i]).Value);
                    }
                }

                XmlDocument doc = new XmlDocument();
                // The whole XML is loaded into the document inside the try block, so the reader is
                // consumed before the finally block disposes the connection it reads from.
                doc.Load(reader);
                return doc;
            }
            catch (System.Exception e)
            {
                // log error
                ErrorManager.Publish(e);
                throw DALExceptionTranslator.Translate(e);
            }
			finally
			{
                // Dispose the connection
				if (null != myDbContext)
					myDbContext.Dispose();
			}

		}
	}
}
