using System;
using System.Data.SqlClient;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	/// <summary>
	/// Summary description for UpdateTables.
	/// </summary>
	public class UpdateTableFunctions
	{


		public UpdateTableFunctions()
		{
		}

		public void UpdateOneColumnWhereAnotherColumn(TableMetadata tabela,
			MemberDefinitionBase ColumnToUpdate,
			Object newValue,
			MemberDefinitionBase ColumnWhereUpdate,
			Object whereValue
			)
		{
			// Both columns must belong to the table's metadata; this also keeps arbitrary names
			// out of the formatted SQL.
			bool updateColumnFound = false, whereColumnFound = false;
			foreach (MemberDefinitionBase mem in tabela.MemberDefinitions)
			{
				if (ColumnToUpdate == mem)
				{
					updateColumnFound = true;
				}
				if (ColumnWhereUpdate == mem)
				{
					whereColumnFound = true;
				}
			}
			if (!updateColumnFound || !whereColumnFound)
				throw new Exception("Error in UpdateOneColumnWhereAnotherColumn: Member column not found in tablemetadata.MemberDefinitions.");

			// For table T, columns A and B this yields "Update T SET A = @A WHERE (B = @WhereB)",
			// so updating and filtering on the same column still take two parameters.
			String updateText = "Update {0} SET {1} = @{1} WHERE ({2} = @Where{2})";
			NonQueryRunner nonQueryRunner = new NonQueryRunner(new NonQueryStatement(string.Format(updateText,
				tabela.TableName,
				ColumnToUpdate.ColumnName,
				ColumnWhereUpdate.ColumnName), null));
			try
			{
				nonQueryRunner.SetParameter("Where" + ColumnWhereUpdate.ColumnName, whereValue);
				nonQueryRunner.SetParameter(ColumnToUpdate.ColumnName, newValue);
				nonQueryRunner.Execute();
			}
			finally
			{
                if (nonQueryRunner != null) nonQueryRunner.Dispose();
			}
		}
	}
}
