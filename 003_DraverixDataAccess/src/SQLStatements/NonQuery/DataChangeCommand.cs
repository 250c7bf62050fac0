using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.Transactions.Wrappers;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.SystemFrameworks.ErrorManagement;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	/// <summary>
	/// Base class for data change commands.
	/// </summary>
	public abstract class DataChangeCommand
	{
        private IDalEvents dalEvents;
        #region members
        private BaseMetadata tableMetadata;
        private object primaryKeyValue;
        protected AbstractCommandWrapper command;
        protected MyDbContext dbContext;
        #endregion

        public abstract int Execute();

        private DataChangeCommand() { }

        

		public DataChangeCommand(MyDbContext dbContext)
		{
            Debug.Assert(dbContext != null);
            this.dbContext = dbContext;
		}

        #region memebers

        public BaseMetadata TableMetadata
        {
            get
            {
                return tableMetadata;
            }
            set
            {
                tableMetadata = value;
            }
        }
        public object PrimaryKeyValue
        {
            get
            {
                return primaryKeyValue;
            }
            set
            {
                primaryKeyValue = value;
            }
        }
        public IDalEvents DalEvents
        {
            get
            {
                return dalEvents;
            }
            set
            {
                dalEvents = value;
            }
        }
        public string[] FieldNames;
        public object[] FieldValues;
        public void SetFieldValues(string[] fieldNames, object[] fieldValues)
        {
            Debug.Assert(fieldNames != null);
            Debug.Assert(fieldValues != null);
            Debug.Assert(fieldNames.Length == fieldValues.Length);

            this.FieldNames = fieldNames;
            this.FieldValues = fieldValues;
        }
        #endregion

        [Conditional("DEBUG")]
        public static void DumpCommand(IDbCommand command)
        {
#if DEBUG
            Trace.WriteLine(String.Format("EXECUTE DATA CHANGE COMMAND({0})", command.GetHashCode()));
            Trace.WriteLine(command.CommandText);
            foreach (IDataParameter parameter in command.Parameters)
            {
                Trace.WriteLine(String.Format("COMMAND({0}) PARAMETER: NAME({1}) VALUE({2})", command.GetHashCode(), parameter.ParameterName, parameter.Value));
            }
#endif
        }
    }

        #region update command
        public sealed class UpdateTableCommand : DataChangeCommand
        {
            private bool rowVersion;

            private int rowVersionValue;

            public UpdateTableCommand(MyDbContext dbContext)
                : base(dbContext)
            {
                
            }

            
            public bool RowVersion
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
            public int RowVersionValue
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
            public static void ThrowRecordNotFound()
            {
                throw new DALProviderRecordNotFound("Inregistrarea pe care ati incercat sa o modificati nu a fost gasita.");
            }

            public sealed override int Execute()
            {
                CreateUpdateCommand();

                if (command.CommandText == "")
                {
                    return 0;
                }
                try
                {
                    DumpCommand(command);
                    int rows = command.ExecuteNonQuery();
                    if (rows == 0)
                    {
                        ThrowRecordNotFound();
                    }
                    return rows;
                }
                catch (System.Exception ex)
                {
                    ErrorManager.Publish(ex);
                    throw DALExceptionTranslator.Translate(ex);
                }
            }

            private void CreateUpdateCommand()
            {
                Debug.Assert(TableMetadata.TableName != null, "TableName must be assigned.");

                StringBuilder updateFields = new StringBuilder();

                command = (AbstractCommandWrapper)dbContext.CreateCommand();

                command.CommandType = CommandType.Text;
                string postfix = null;
                for (int i = 0; i < FieldNames.Length; i++)
                {
                    Debug.Assert(FieldNames[i] != null && FieldNames[i].Length > 0);
                    MemberDefinitionBase fieldDefinition = this.TableMetadata[FieldNames[i]];

                    if (fieldDefinition.ColumnName != TableMetadata.PrimaryKey.ColumnName)
                    {
                        if (RowVersion && fieldDefinition.ColumnName == "nVersion")
                            continue;
                        IDbDataParameter parameter = command.CreateParameter();
                        if (postfix == null)
                        {
                            postfix = (parameter.GetHashCode() & int.MaxValue).ToString();
                        }
                        parameter.ParameterName = Database.ParameterPrefix + fieldDefinition.ColumnName + postfix;
                        Database.SetParameterType(parameter, fieldDefinition.ColumnType);
                        parameter.Direction = ParameterDirection.Input;
                        if (FieldValues[i] == null || Database.IsNullString(FieldValues[i]))
                        {
                            parameter.Value = System.DBNull.Value;
                        }
                        else
                        {
                            parameter.Value = FieldValues[i];
                        }
                        command.Parameters.Add(parameter);
                        updateFields.AppendFormat("{2}{0}{3} = {1}, ", fieldDefinition.ColumnName, parameter.ParameterName, Database.IdentifierPrefix, Database.IdentifierSufix);
                    }
                }


                StringBuilder updateCommand = new StringBuilder();

                if (DalEvents != null)
                {
                    DalEvents.OnBeforeUpdate(this, updateCommand);
                }

                if (RowVersion)
                {

                    int currentVersion = RowVersionValue;
                    RowVersionValue = RowVersionValue + 1;
                    updateFields.AppendFormat("{2}{0}{3}={1}", "nVersion", RowVersionValue,
                        Database.IdentifierPrefix, Database.IdentifierSufix);
                    updateCommand.AppendFormat("UPDATE {2}{0}{3} SET {1} WHERE ", TableMetadata.TableName, updateFields, Database.IdentifierPrefix, Database.IdentifierSufix);
                    AppendFilter(updateCommand, TableMetadata.PrimaryKey.ColumnName, AddPrimaryKeyParameter(postfix), currentVersion);
                }
                else
                {
                    if (updateFields.Length == 0)
                    {
                        return;
                    }
                    updateFields.Remove(updateFields.Length - 2, 1);
                    string pkParameterName = AddPrimaryKeyParameter(postfix);
                    if (TableMetadata.TableName.EndsWith(Database.IdentifierSufix))
                    {
                        updateCommand.AppendFormat("UPDATE {0} SET {1} WHERE {4}{2}{5} = {3}",
                                         TableMetadata.TableName,
                                         updateFields, TableMetadata.PrimaryKey.ColumnName,
                                         pkParameterName, Database.IdentifierPrefix, Database.IdentifierSufix);
                    }
                    else
                    {
                        updateCommand.AppendFormat("UPDATE {4}{0}{5} SET {1} WHERE {4}{2}{5} = {3}",
                                         TableMetadata.TableName,
                                         updateFields, TableMetadata.PrimaryKey.ColumnName,
                                         pkParameterName, Database.IdentifierPrefix, Database.IdentifierSufix);
                    }
                }
                 
                if (DalEvents != null)
                {
                    DalEvents.OnAfterUpdate(this, updateCommand);
                }

                command.AppendCommandText(updateCommand.ToString());
            }

            private string AddPrimaryKeyParameter(string postfix)
            {
                IDbDataParameter parameter = command.CreateParameter();
                if (postfix == null)
                {
                    postfix = (parameter.GetHashCode() & int.MaxValue).ToString();
                }
                parameter.ParameterName = Database.ParameterPrefix + TableMetadata.PrimaryKey.ColumnName + postfix;
                Database.SetParameterType(parameter, TableMetadata.PrimaryKey.ColumnType);
                parameter.Direction = ParameterDirection.Input;
                parameter.Value = PrimaryKeyValue ?? DBNull.Value;
                command.Parameters.Add(parameter);
                return parameter.ParameterName;
            }

            public static void AppendFilter(StringBuilder strBuilder, string pkName, object pkValue, int version)
            {

                string check = version == 0 ? " OR ({4}{0}{5} = {1} AND {4}{2}{5} IS NULL)" : string.Empty;
                strBuilder.AppendFormat(" ({4}{0}{5}={1} AND {4}{2}{5}={3})" + check, pkName, pkValue,
                    "nVersion", version, Database.IdentifierPrefix, Database.IdentifierSufix);
            }

            public static string GetFilter(string pkName, object pkValue, int version)
            {
                StringBuilder sbBuilder = new StringBuilder();
                if (version < 0)
                {
                    sbBuilder.Append(Database.IdentifierPrefix);
                    sbBuilder.Append(pkName);
                    sbBuilder.Append(Database.IdentifierSufix);
                    sbBuilder.Append(" = ");
                    sbBuilder.Append(pkValue);
                }
                else
                {
                    AppendFilter(sbBuilder, pkName, pkValue, version);
                }
                return sbBuilder.ToString();
            }
        }
        #endregion update command
        #region insert command
        public sealed class InsertTableCommand : DataChangeCommand
        {

            private bool _RowVersion;
            private int rowVersionValue;
            private int identityValue;
            private bool identityPk = false;

            public InsertTableCommand(MyDbContext dbContext)
                : base(dbContext)
            {
                
            }


            public bool RowVersion
            {
                get
                {
                    return _RowVersion;
                }
                set
                {
                    _RowVersion = value;
                }
            }
            public int RowVersionValue
            {
                get
                {
                    return this.rowVersionValue;
                }
            }
            public int IdentityValue
            {
                get
                {
                    return identityValue;
                }
            }
            public bool IdentityPk
            {
                get
                {
                    return identityPk;
                }
                set
                {
                    identityPk = value;
                }
            }

            #region sql command(s)


            private void CreateInsertCommand()
            {
                Debug.Assert(TableMetadata.TableName != null, "TableName must be assigned.");
                StringBuilder updateFields = new StringBuilder();
                StringBuilder insertValues = new StringBuilder();
                command = (AbstractCommandWrapper)dbContext.CreateCommand();
                command.CommandType = CommandType.Text;
                string postfix = null;
                #region fields
                for (int i = 0; i < FieldNames.Length; i++)
                {
                    Debug.Assert(FieldNames[i] != null);

                    IDbDataParameter parameter = command.CreateParameter();
                    if (postfix == null)
                    {
                        postfix = (parameter.GetHashCode() & int.MaxValue).ToString();
                    }
                    MemberDefinitionBase fieldDefinition = TableMetadata[FieldNames[i]];
                    if (RowVersion && fieldDefinition.ColumnName == "nVersion")
                    {
                        continue;
                    }
                    else
                    {
                        parameter.ParameterName = Database.ParameterPrefix + fieldDefinition.ColumnName +postfix;
                        Database.SetParameterType(parameter, fieldDefinition.ColumnType);
                        parameter.Direction = ParameterDirection.Input;
                        if (FieldValues[i] == null || Database.IsNullString(FieldValues[i]))
                        {
                            parameter.Value = DBNull.Value;
                        }
                        else
                        {
                            parameter.Value = FieldValues[i];
                        }
                        command.Parameters.Add(parameter);
                        updateFields.AppendFormat(", {1}{0}{2}", fieldDefinition.ColumnName, Database.IdentifierPrefix, Database.IdentifierSufix);
                        insertValues.AppendFormat(", {0}", parameter.ParameterName);
                    }
                }

                if (RowVersion)
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    if (postfix == null)
                    {
                        postfix = (parameter.GetHashCode() & int.MaxValue).ToString();
                    }
                    parameter.ParameterName = Database.ParameterPrefix + "nVersion" + postfix;
                    parameter.DbType = DbType.Int32;
                    parameter.Direction = ParameterDirection.Input;
                    rowVersionValue = DALConstants.INITIAL_VALUE_FOR_VERSIONCOLUMN;
                    parameter.Value = rowVersionValue;//1
                    command.Parameters.Add(parameter);
                    updateFields.AppendFormat(", {1}{0}{2}", "nVersion", Database.IdentifierPrefix, Database.IdentifierSufix);
                    insertValues.AppendFormat(", {0}", parameter.ParameterName);
                }

                #endregion

                // from the command text - remove the first coma
                updateFields.Remove(0, 1); //stergere virgula
                insertValues.Remove(0, 1); //stergere virgula 
                //end of command text

                StringBuilder insertCommand = new StringBuilder();
                if (DalEvents != null)
                {
                    DalEvents.OnBeforeInsert(this, insertCommand);
                }

                if (identityPk)
                {
                    Database.PrepareIdentityInsert(insertCommand, command, TableMetadata, updateFields.ToString(), insertValues.ToString());
                }
                else
                {
                    if (TableMetadata.TableName.EndsWith(Database.IdentifierSufix))
                    {
                        insertCommand.AppendFormat("INSERT INTO {0}({1}) VALUES ({2})", TableMetadata.TableName, updateFields, insertValues);
                    }
                    else
                    {
                        insertCommand.AppendFormat("INSERT INTO {3}{0}{4}({1}) VALUES ({2})", TableMetadata.TableName, updateFields, insertValues, Database.IdentifierPrefix, Database.IdentifierSufix);
                    }
                }
                 
                if (DalEvents != null)
                {
                    DalEvents.OnAfterInsert(this, insertCommand);
                }
                command.AppendCommandText(insertCommand.ToString());
            }
            public sealed override int Execute()
            {
                int rowsAffected = 0;
                CreateInsertCommand();
                DumpCommand(command);
                try
                {
                    rowsAffected = command.ExecuteNonQuery();
                    if (identityPk && !command.IsBatch)
                    {
                        string key = Database.ParameterPrefix + "IdPK";
                        IDataParameter param = (IDataParameter)command.Parameters[key];
                        identityValue = (int)param.Value;
                        Trace.WriteLine("IDENTITY INSERT: " + identityValue);
                    }
                    return rowsAffected;
                }
                catch (System.Exception ex)
                {
                    ErrorManager.Publish(ex);
                    throw DALExceptionTranslator.Translate(ex);
                }
            }
            #endregion sql command(s)
        }
        #endregion insert command
}
