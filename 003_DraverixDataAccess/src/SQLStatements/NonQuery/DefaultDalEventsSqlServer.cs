/*
 * Makes insert, update and delete commands call stored procedures by appending T-SQL EXEC
 * statements to the command text from the before and after hooks. Before hooks declare an integer
 * return-code variable and run a DAL_OnBefore procedure; after hooks run a DAL_OnAfter procedure
 * into the same variable. Each call passes the table name and the primary key value, and a nonzero
 * return code stops the batch.
 */
using Draverix.DataAccess.SQLStatements.NonQuery;
using System.Text;
using System.Data.SqlTypes;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions.Wrappers;
using System.Data.SqlClient;
namespace Draverix.DataAccess.SQLStatements.NonQuery
{
    public sealed class DefaultDalEventsSqlServer : DalEventsAdapter
    {
        /// <summary>
        /// This is the only instance, because the private constructor below stops others being
        /// made.
        /// </summary>
        public static readonly DefaultDalEventsSqlServer Instance = new DefaultDalEventsSqlServer();

        private DefaultDalEventsSqlServer()
        {
            
        }

        public override void OnBeforeDelete(DeleteTableCommand command, StringBuilder strCommand)
        {
            AppendExecBefore(command, strCommand, "DAL_OnBeforeDelete");
        }
        public override void OnAfterDelete(DeleteTableCommand command, StringBuilder strCommand)
        {
            AppendExec(command, strCommand, "DAL_OnAfterDelete");
        }
        public override void OnBeforeUpdate(UpdateTableCommand command, StringBuilder strCommand)
        {
            AppendExecBefore(command, strCommand, "DAL_OnBeforeUpdate");
        }
        public override void OnAfterUpdate(UpdateTableCommand command, StringBuilder strCommand)
        {
            AppendExec(command, strCommand, "DAL_OnAfterUpdate");
        }
        public override void OnBeforeInsert(InsertTableCommand command, StringBuilder strCommand)
        {
            // Before an insert, 0 is passed as the key value; since it is non-empty, AppendExec
            // uses it as given instead of falling back to PrimaryKeyValue.
            AppendExecBefore(command, strCommand, "DAL_OnBeforeInsert", "0");
        }
        public override void OnAfterInsert(InsertTableCommand command, StringBuilder strCommand)
        {
            // With an identity key, the T-SQL variable @IdPK is passed by name, so the batch must
            // declare and set it before this EXEC; otherwise the key value is written literally.
            string pkValue = command.IdentityPk ? "@IdPK" : command.PrimaryKeyValue.ToString();
            AppendExec(command, strCommand, "DAL_OnAfterInsert", pkValue);
        }
        private void AppendExecBefore(DataChangeCommand command, StringBuilder strCommand, string spName)
        {
            AppendExecBefore(command, strCommand, spName, null);
        }
        private void AppendExecBefore(DataChangeCommand command, StringBuilder strCommand, string spName, string pkValue)
        {
            // Only the before hooks declare @RC, so each after hook relies on its command's before
            // hook. The command's hash code, without its sign bit, ends the name, so several
            // commands appended to one batch each declare their own variable.
            strCommand.AppendFormat("\n\tDECLARE @RC{0} INT", command.GetHashCode() & int.MaxValue);
            AppendExec(command, strCommand, spName, pkValue);
        }
        private void AppendExec(DataChangeCommand command, StringBuilder strCommand, string spName)
        {
            AppendExec(command, strCommand, spName, null);
        }
        private void AppendExec(DataChangeCommand command, StringBuilder strCommand, string spName, string pkValue)
        {
            // A null or empty key value falls back to command.PrimaryKeyValue.
            if (string.IsNullOrEmpty(pkValue))
            {
                pkValue = command.PrimaryKeyValue.ToString();
            }
            // E.g. hash code 123, procedure DAL_OnAfterUpdate, table Doc and key 7 give EXEC
            // @RC123 = DAL_OnAfterUpdate 'Doc', 7; IF(@RC123 <> 0) RETURN; a hash code of -5 gives
            // the suffix 2147483643.
            strCommand.AppendFormat("\n\tEXEC @RC{0} = ", command.GetHashCode() & int.MaxValue);
            strCommand.Append(spName);
            strCommand.Append(" '");
            strCommand.Append(command.TableMetadata.TableName);
            strCommand.Append("', ");
            strCommand.Append(pkValue);
            // A nonzero return code ends the batch here, so no statement appended after it runs.
            strCommand.AppendFormat(";\n\tIF(@RC{0} <> 0) RETURN;\n\t", command.GetHashCode() & int.MaxValue);
        }

	}
}
