/*
 * Reads alert recipient rows through prebuilt select statements. Each method asks
 * SQLStatementFactory for the AlertaDestinatarSQLStatement set, picks one statement, binds
 * parameters by metadata column name and runs it through a QueryRunner that is disposed once the
 * result is read. The list methods add the inherited sort order and Filter, and the paging variant
 * also passes StartRecord and NoRecords, so those base-class properties must be set before the
 * call. Typed rows come either from a data reader for a single key or from converting each DataRow
 * of the full list.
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
  public class AlertaDestinatarQuery : Draverix.DataAccess.SQLStatements.Queries.BaseQuery
  {
    public GenericDataTable GetAllAlertaDestinatar()
    {
      AlertaDestinatarQueryMetadata meta = new AlertaDestinatarQueryMetadata();
      GenericDataTable dataTableResponse = null;
      AlertaDestinatarSQLStatement queryStatements = (AlertaDestinatarSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaDestinatarSQLStatement));
      QueryStatement queryGetAllAlertaDestinatar = queryStatements.GetAllAlertaDestinatar;

      // The statement first goes through ApplyOrderByToQueryStatement with the same metadata that
      // later shapes the result table.
      using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(queryGetAllAlertaDestinatar, meta), Filter))
      {
        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }

    public GenericDataTable GetAlertaDestinatarByAlertaId(Int32 alertaID)
    {
      AlertaDestinatarQueryMetadata meta = new AlertaDestinatarQueryMetadata();
      GenericDataTable dataTableResponse = null;
      AlertaDestinatarSQLStatement queryStatements = (AlertaDestinatarSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaDestinatarSQLStatement));
      QueryStatement queryGetAlertaDestinatarByAlertaId = queryStatements.GetAlertaDestinatarByAlertaId;

      using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(queryGetAlertaDestinatarByAlertaId, meta), Filter))
      {
        // The parameter is keyed by the IdAlerta column name from metadata, so the statement text
        // and the metadata must agree on that name.
        runner.SetParameter(meta[AlertaDestinatarQueryMetadata.IdAlerta].ColumnName, alertaID);
        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }

    public AlertaDestinatarQueryDataRow GetAlertaDestinatarById(Int32 alertaID)
    {
      AlertaDestinatarQueryMetadata meta = new AlertaDestinatarQueryMetadata();
      AlertaDestinatarQueryDataRow row = null;
      AlertaDestinatarSQLStatement queryStatements = (AlertaDestinatarSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaDestinatarSQLStatement));
      // No Filter and no ordering are applied, because the lookup is by key only. The cast ties
      // the null to the Filter-typed constructor parameter.
      using (QueryRunner runner = new QueryRunner(queryStatements.GetAlertaDestinatarById, (Filter)null))
      {
        // Although it is named alertaID, the argument is bound to the IdPK column, so this fetches
        // one recipient row by its own key.
        runner.SetParameter(meta[AlertaDestinatarQueryMetadata.IdPK].ColumnName, alertaID);
        IDataReader dataReader = runner.Execute();

        // Ordinals are resolved once from metadata column names before any row is read, and
        // GetOrdinal throws if the result set lacks one of these columns.
        int IdPKOrdinal = dataReader.GetOrdinal(meta[AlertaDestinatarQueryMetadata.IdPK].ColumnName);
        int IdAlertaOrdinal = dataReader.GetOrdinal(meta[AlertaDestinatarQueryMetadata.IdAlerta].ColumnName);
        int IdUserOrGroupOrdinal = dataReader.GetOrdinal(meta[AlertaDestinatarQueryMetadata.IdUserOrGroup].ColumnName);
        int NumeUserOrGroupOrdinal = dataReader.GetOrdinal(meta[AlertaDestinatarQueryMetadata.NumeUserOrGroup].ColumnName);


        // Only the first row is read. If none comes back, DALRecordNotFound is thrown instead of
        // returning null.
        if (dataReader.Read())
        {
          row = new AlertaDestinatarQueryDataRow();
          row.IdPK = dataReader.GetInt32(IdPKOrdinal);
          row.IdAlerta = dataReader.GetInt32(IdAlertaOrdinal);
          row.IdUserOrGroup = dataReader.GetInt32(IdUserOrGroupOrdinal);
          row.NumeUserOrGroup = dataReader.GetString(NumeUserOrGroupOrdinal);
          row.HasFiltru = false;
        }
        else
        {
          throw new Draverix.SystemFrameworks.Exceptions.DAL.DALRecordNotFound("Inregistrarea nu a fost gasita in baza de date, tabela Alerta.");
        }
      }
      return row;
    }
    public AlertaDestinatarQueryDataRow[] GetAlertaDestinatarQueryRowsAll()
    {

      GenericDataTable table = this.GetAllAlertaDestinatar();
      // The array is sized from the row count, so an empty result gives an empty array. The rows
      // keep the Filter and sort order of GetAllAlertaDestinatar.
      AlertaDestinatarQueryDataRow[] rows = new AlertaDestinatarQueryDataRow[table.Rows.Count];
      int i = 0;
      foreach (DataRow row in table.Rows)
      {
        rows[i++] = this.TransformToTypedRow(row);
      }
      return rows;
    }

    /// <summary>
    /// Cells are looked up by the metadata constants, not by ColumnName. Convert.ToInt32 throws on
    /// a DBNull cell, while ToString turns one into an empty string.
    /// </summary>
    private AlertaDestinatarQueryDataRow TransformToTypedRow(DataRow currentRow)
    {
      AlertaDestinatarQueryDataRow row = new AlertaDestinatarQueryDataRow();
      row.IdPK = Convert.ToInt32(currentRow[AlertaDestinatarQueryMetadata.IdPK]);
      row.IdAlerta = Convert.ToInt32(currentRow[AlertaDestinatarQueryMetadata.IdAlerta]);
      row.IdUserOrGroup = Convert.ToInt32(currentRow[AlertaDestinatarQueryMetadata.IdUserOrGroup]);
      row.NumeUserOrGroup = currentRow[AlertaDestinatarQueryMetadata.NumeUserOrGroup].ToString();
      row.HasFiltru = false;
      return row;
    }


    public GenericDataTable GetAllAlertaDestinatarWithPaging()
    {
      AlertaDestinatarQueryMetadata meta = new AlertaDestinatarQueryMetadata();
      GenericDataTable dataTableResponse = null;
      AlertaDestinatarSQLStatement queryStatements = (AlertaDestinatarSQLStatement)SQLStatementFactory.GetSelectStatement(typeof(AlertaDestinatarSQLStatement));
      QueryStatement queryGetAllAlertaDestinatar = queryStatements.GetAllAlertaDestinatar;

      // Uses the same statement and ordering as GetAllAlertaDestinatar, with the inherited
      // StartRecord and NoRecords added so the runner returns only one page of rows.
      using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(queryGetAllAlertaDestinatar, meta), Filter, StartRecord, NoRecords))
      {
        dataTableResponse = runner.Execute(meta);
      }
      return dataTableResponse;
    }


  }
}
