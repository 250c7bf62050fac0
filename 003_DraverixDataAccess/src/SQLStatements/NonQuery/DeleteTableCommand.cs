using System;
using System.Data;
using System.Text;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.Transactions.Wrappers;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	/// <summary>
	/// Generic class used to perform a DELETE sql statement generated based on a TableMetadata instance' state
	/// </summary>
	public sealed class DeleteTableCommand : DataChangeCommand
	{
		/// <summary>
		/// Defaults to false and is set only through the private property, so only the primary-key
		/// branch is reachable.
		/// </summary>
		bool rowVersion;
		/// <summary>
		/// Gets the row version column's value retrieved indirectly from a ColumnMetadata instance of column type ColumnMetadata.ColumnTypeRowVersion.
		/// </summary>
		int rowVersionValue = 0;

		#region constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public DeleteTableCommand(MyDbContext dbContext) : base(dbContext)
		{
		}
		#endregion

		#region properties
		private bool RowVersion
		{
			get
			{
				return rowVersion;
			}
			set
			{
				rowVersion = value;
			}
		}

		private int RowVersionValue
		{
			get
			{
				return rowVersionValue;
			}
			set
			{
				rowVersionValue = value;
			}
		}

		#endregion

		private AbstractCommandWrapper CreateDeleteCommand()
		{
			command = (AbstractCommandWrapper)dbContext.CreateCommand();
			command.CommandType = CommandType.Text;

			IDbDataParameter param = command.CreateParameter();

			// The parameter's hash code, without its sign bit, is appended to its name so that
			// several deletes sharing one command text get distinct parameter names.
			String pid = (param.GetHashCode() & int.MaxValue).ToString();

			//creeaza parametrul de tip Id-DataObj
			
				param.Direction = ParameterDirection.Input;
				// Parameter names take the form provider prefix + key column + hash code, for
				// example prefix + "Id" + "12345".
				param.ParameterName = Database.ParameterPrefix + TableMetadata.PrimaryKey.ColumnName + pid;
				param.DbType = DataTypeMap.GetDbType(TableMetadata.PrimaryKey.ColumnType);
				param.Value = PrimaryKeyValue;
				command.Parameters.Add(param);
			

			StringBuilder deleteText = new StringBuilder();

            // Subscribers may prepend text to the builder before the DELETE is appended, and may
            // append text afterwards.
            if (DalEvents != null)
            {
                DalEvents.OnBeforeDelete(this, deleteText);
            }

			if (RowVersion)
			{
				IDbDataParameter versionParam = command.CreateParameter();
				versionParam.Direction = ParameterDirection.Input;
				versionParam.ParameterName= Database.ParameterPrefix + "nVersion" + pid;
				versionParam.DbType = DbType.Int32;
				versionParam.Value = RowVersionValue;										
				command.Parameters.Add(versionParam);

				// A table name that already ends with the identifier suffix is taken as already
				// quoted and is not wrapped again.
				if (TableMetadata.TableName.EndsWith(Database.IdentifierSufix))
					deleteText.AppendFormat("DELETE FROM {0} WHERE {4}{1}{5} = @{1}{3} AND {4}{2}{5} = {3}",
						TableMetadata.TableName, TableMetadata.PrimaryKey.ColumnName, "nVersion",
						versionParam.ParameterName, Database.IdentifierPrefix, Database.IdentifierSufix);//ugly
				else
					deleteText.AppendFormat("DELETE FROM {4}{0}{5} WHERE {4}{1}{5} = @{1}{3} AND {4}{2}{5} = {3}",
						TableMetadata.TableName, TableMetadata.PrimaryKey.ColumnName, "nVersion",
						versionParam.ParameterName, Database.IdentifierPrefix, Database.IdentifierSufix);//ugly
			
			}
			else
			{
				if (TableMetadata.TableName.EndsWith(Database.IdentifierSufix))
					deleteText.AppendFormat("DELETE FROM {0} WHERE {3}{1}{4} = {2}", TableMetadata.TableName, TableMetadata.PrimaryKey.ColumnName, param.ParameterName, Database.IdentifierPrefix, Database.IdentifierSufix);
				else
					deleteText.AppendFormat("DELETE FROM {3}{0}{4} WHERE {3}{1}{4} = {2}", TableMetadata.TableName, TableMetadata.PrimaryKey.ColumnName, param.ParameterName, Database.IdentifierPrefix, Database.IdentifierSufix);
		}

            if (DalEvents != null)
            {
                DalEvents.OnAfterDelete(this, deleteText);
            }
			

			// The text is appended, not assigned, so anything already in the command's text is
			// kept in front of it.
			command.AppendCommandText(deleteText.ToString());

            return command;
		}


		#region IDataChangeCommand Members

		/// <summary>
		/// Finalizeaza comanda DELETE si o executa si intoarce rezultatul executiei
		/// </summary>
		/// <returns> Daca executia sql a fost cu succes intoarce un int=0, daca s a produs vreo exceptie la executie se va arunca exceptia respectiva</returns>
		public sealed override int Execute()
		{
			// The command is rebuilt on every call, so PrimaryKeyValue is read at execution time.
			CreateDeleteCommand();
		    DataChangeCommand.DumpCommand(this.command);
			try
			{
				command.ExecuteNonQuery();
				return 0;
			}
			catch (Exception e)
			{
				// The error is published before it is translated, so the original provider
				// exception is logged while callers receive the DAL exception.
				Draverix.SystemFrameworks.ErrorManagement.ErrorManager.Publish(e );
				throw DALExceptionTranslator.Translate(e);
			}
		}
		#endregion
	}
}
