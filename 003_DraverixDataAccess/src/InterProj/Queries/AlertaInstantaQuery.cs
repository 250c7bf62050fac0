/*
 * Reads alert instance rows, either all of them or those for one user, one date, one key or keys
 * compared with a given id. Each method fetches the AlertaInstantaSQLStatement set from
 * SQLStatementFactory, binds parameters by metadata column name and runs one QueryRunner, which is
 * disposed at the end of its using block. The methods differ in what they pass to the runner. The
 * all-rows methods add the metadata sort order and Filter, the per-user list methods pass Filter
 * and paging without sorting, and the max-id and greater-than lookups pass neither. Typed rows are
 * built either from a data reader for one key or by converting each DataRow of the full list.
 */
using System;
using System.Data;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.InterProj.Common.Data.Queries;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.DataAccess.InterProj.Queries.Definitions;

namespace Draverix.DataAccess.InterProj.Queries
{
  [Transaction(TransactionOption.Supported)]
  public class AlertaInstantaQuery : Draverix.DataAccess.SQLStatements.Queries.BaseQuery
  {
    public GenericDataTable GetAllAlertaInstanta()
    {
      AlertaInstantaQueryMetadata meta = new AlertaInstantaQueryMetadata();
      GenericDataTable dataTableResponse = null;

      AlertaInstantaSQLStatement queryStatements = (AlertaInstantaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaInstantaSQLStatement));
      QueryStatement queryGetAllAlertaInstanta = queryStatements.GetAllAlertaInstanta;

      using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(queryGetAllAlertaInstanta, meta), Filter))
      {
        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }


    public GenericDataTable GetAllAlertaInstantaByUser(Int32 userId)
    {
      AlertaInstantaQueryMetadata meta = new AlertaInstantaQueryMetadata();
      GenericDataTable dataTableResponse = null;
      AlertaInstantaSQLStatement queryStatements = (AlertaInstantaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaInstantaSQLStatement));

      // Filter, StartRecord and NoRecords all come from the base class, so callers set them first.
      // Unlike GetAllAlertaInstanta, no order-by is applied to the statement.
      using (QueryRunner runner = new QueryRunner(queryStatements.GetAlertaInstantaByUser, Filter, StartRecord, NoRecords))
      {
        runner.SetParameter(meta[AlertaInstantaQueryMetadata.IdUser].ColumnName, userId);
        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }

    public Int32 GetMaxAlertIdForUser(Int32 userId)
    {
      AlertaInstantaQueryMetadata meta = new AlertaInstantaQueryMetadata();
      Int32 result;
      AlertaInstantaSQLStatement queryStatements = (AlertaInstantaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaInstantaSQLStatement));

      // Only the statement is given to the runner, so Filter and paging do not affect this scalar.
      using (QueryRunner runner = new QueryRunner(queryStatements.GetMaxAlertaInstantaByUser))
      {
        runner.SetParameter(meta[AlertaInstantaQueryMetadata.IdUser].ColumnName, userId);
        // Convert.ToInt32 maps a null reference to 0 and throws InvalidCastException for DBNull.
        // The result for a user with no rows therefore depends on what the runner's scalar call
        // returns.
        result = Convert.ToInt32(runner.ExecuteScalar());
      }
      return result;
    }

    public GenericDataTable GetAlertaInstantaByUserGreaterThan(Int32 userId, Int32 maxAlertId)
    {
      AlertaInstantaQueryMetadata meta = new AlertaInstantaQueryMetadata();
      GenericDataTable dataTableResponse = null;
      AlertaInstantaSQLStatement queryStatements = (AlertaInstantaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaInstantaSQLStatement));

      // Neither Filter nor paging is passed, so every row the statement matches is returned.
      using (QueryRunner runner = new QueryRunner(queryStatements.GetAlertaInstantaByUserGreaterThan))
      {
        runner.SetParameter(meta[AlertaInstantaQueryMetadata.IdUser].ColumnName, userId);
        // maxAlertId is bound under the IdPK column's parameter name. The statement text decides
        // how it is compared with each row's key.
        runner.SetParameter(meta[AlertaInstantaQueryMetadata.IdPK].ColumnName, maxAlertId);
        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }


    public GenericDataTable GetAllAlertaInstantaByUserAndDate(Int32 userId, DateTime day)
    {
      AlertaInstantaQueryMetadata meta = new AlertaInstantaQueryMetadata();
      GenericDataTable dataTableResponse = null;
      AlertaInstantaSQLStatement queryStatements = (AlertaInstantaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaInstantaSQLStatement));

      // Filter and paging apply here but no ordering does.
      using (QueryRunner runner = new QueryRunner(queryStatements.GetAlertaInstantaByUserAndDate, Filter, StartRecord, NoRecords))
      {
        runner.SetParameter(meta[AlertaInstantaQueryMetadata.IdUser].ColumnName, userId);
        // The DateTime is passed unchanged, including any time part. The statement decides how it
        // is matched against the Data column.
        runner.SetParameter(meta[AlertaInstantaQueryMetadata.Data].ColumnName, day);

        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }


    public AlertaInstantaQueryDataRow[] GetAlertaInstantaQueryRowsAll()
    {

      GenericDataTable table = this.GetAllAlertaInstanta();
      // The array is sized from the row count, so an empty table yields an empty array. The rows
      // keep the Filter and sort order of GetAllAlertaInstanta.
      AlertaInstantaQueryDataRow[] rows = new AlertaInstantaQueryDataRow[table.Rows.Count];
      int i = 0;
      foreach (DataRow row in table.Rows)
      {
        rows[i++] = this.TransformToTypedRow(row);
      }
      return rows;
    }

    /// <summary>
    /// Cells are read by metadata constant names. Nume and Text use ToString and sData uses
    /// Convert.ToString, so a DBNull there becomes an empty string, while Convert.ToInt32 and
    /// Convert.ToDateTime throw on DBNull.
    /// </summary>
    private AlertaInstantaQueryDataRow TransformToTypedRow(DataRow currentRow)
    {
      AlertaInstantaQueryDataRow row = new AlertaInstantaQueryDataRow();
      row.IdPK = Convert.ToInt32(currentRow[AlertaInstantaQueryMetadata.IdPK]);
      row.IdAlerta = Convert.ToInt32(currentRow[AlertaInstantaQueryMetadata.IdAlerta]);
      row.Nume = currentRow[AlertaInstantaQueryMetadata.Nume].ToString();
      row.Text = currentRow[AlertaInstantaQueryMetadata.Text].ToString();
      row.IdUser = Convert.ToInt32(currentRow[AlertaInstantaQueryMetadata.IdUser]);
      row.Data = Convert.ToDateTime(currentRow[AlertaInstantaQueryMetadata.Data]);
      row.sData = Convert.ToString(currentRow[AlertaInstantaQueryMetadata.sData]);


      row.HasFiltru = false;
      return row;
    }


    public GenericDataTable GetAllAlertaInstantaWithPaging()
    {
      AlertaInstantaQueryMetadata meta = new AlertaInstantaQueryMetadata();
      GenericDataTable dataTableResponse = null;
      AlertaInstantaSQLStatement queryStatements = (AlertaInstantaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaInstantaSQLStatement));
      QueryStatement queryGetAllAlertaInstanta = queryStatements.GetAllAlertaInstanta;

      // Uses the same statement and ordering as GetAllAlertaInstanta, with the inherited
      // StartRecord and NoRecords added to limit the result to one page.
      using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(queryGetAllAlertaInstanta, meta), Filter, StartRecord, NoRecords))
      {
        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }

    public AlertaInstantaQueryDataRow GetAlertaInstantaById(Int32 alertaInstantaID)
    {
      AlertaInstantaQueryMetadata meta = new AlertaInstantaQueryMetadata();
      AlertaInstantaQueryDataRow row = null;
      AlertaInstantaSQLStatement queryStatements = (AlertaInstantaSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaInstantaSQLStatement));
      // A null Filter and no ordering are used, because the lookup is by primary key only.
      using (QueryRunner runner = new QueryRunner(queryStatements.GetAlertaInstantaById, (Filter)null))
      {
        runner.SetParameter(meta[AlertaInstantaQueryMetadata.IdPK].ColumnName, alertaInstantaID);
        IDataReader dataReader = runner.Execute();

        // All seven ordinals are resolved before Read, so a missing column fails even when no row
        // matches the key.
        int IdPKOrdinal = dataReader.GetOrdinal(meta[AlertaInstantaQueryMetadata.IdPK].ColumnName);
        int IdAlertaOrdinal = dataReader.GetOrdinal(meta[AlertaInstantaQueryMetadata.IdAlerta].ColumnName);
        int NumeOrdinal = dataReader.GetOrdinal(meta[AlertaInstantaQueryMetadata.Nume].ColumnName);
        int TextOrdinal = dataReader.GetOrdinal(meta[AlertaInstantaQueryMetadata.Text].ColumnName);
        int IdUserOrdinal = dataReader.GetOrdinal(meta[AlertaInstantaQueryMetadata.IdUser].ColumnName);
        int DataOrdinal = dataReader.GetOrdinal(meta[AlertaInstantaQueryMetadata.Data].ColumnName);
        int sDataOrdinal = dataReader.GetOrdinal(meta[AlertaInstantaQueryMetadata.sData].ColumnName);

        // Only the first row is used. An empty result throws DALRecordNotFound rather than
        // returning null.
        if (dataReader.Read())
        {
          row = new AlertaInstantaQueryDataRow();
          row.IdPK = dataReader.GetInt32(IdPKOrdinal);
          row.IdAlerta = dataReader.GetInt32(IdAlertaOrdinal);
          row.Nume = dataReader.GetString(NumeOrdinal);
          row.Text = dataReader.GetString(TextOrdinal);
          row.IdUser = dataReader.GetInt32(IdUserOrdinal);
          row.Data = dataReader.GetDateTime(DataOrdinal);
          row.sData = dataReader.GetString(sDataOrdinal);
          row.HasFiltru = false;
        }
        else
        {
          throw new Draverix.SystemFrameworks.Exceptions.DAL.DALRecordNotFound("Inregistrarea nu a fost gasita in baza de date, tabela Alerta.");
        }
      }
      return row;
    }


  }
}
