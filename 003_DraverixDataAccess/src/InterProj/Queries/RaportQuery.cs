/*
 * Reads report rows through statements taken from RaportSQLStatementFactory.GetSelectStatement and
 * run by QueryRunner. The list methods let the runner fill a GenericDataTable shaped by a metadata
 * object. The paged ones also wrap the statement with ApplyOrderByToQueryStatement and pass the
 * inherited Filter, StartRecord and NoRecords, which must be set on the instance first. The two
 * single-row lookups read an IDataReader themselves, resolving column ordinals from metadata
 * column names and copying the first row into a RaportQueryDataRow. The plain and text-not-null
 * lists blank the Text column afterwards through SetNullToTextField, while the category lists and
 * the lookups keep it.
 */
using System;
using System.Data;

using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.DataAccess.InterProj.Queries.Definitions;

namespace Draverix.DataAccess.InterProj.Queries
{
    [Transaction(TransactionOption.Supported)]
    public class RaportQuery : BaseQuery
    {
        /// <summary>
        /// Runs the GetAllRaport statement with no filter, parameters or paging, then replaces
        /// every Text value with DBNull, so the table carries every other column of each row.
        /// </summary>
        public GenericDataTable GetAllRaport()
        {
            RaportQueryMetadata metadata = new RaportQueryMetadata();

            GenericDataTable dataTable = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            using (QueryRunner runner = new QueryRunner(statement.GetAllRaport, null))
            {
                dataTable = runner.Execute(metadata);
            }
            // Called after the using block, once the runner is disposed; a table with no rows
            // passes through unchanged.
            SetNullToTextField(dataTable);
            return dataTable;

        }

        /// <summary>
        /// Returns the same rows as GetAllRaport, but ordered by ApplyOrderByToQueryStatement and
        /// limited by the instance's Filter, StartRecord and NoRecords, which are read at call
        /// time.
        /// </summary>
        public GenericDataTable GetAllRaportWithPaging()
        {
            RaportQueryMetadata metadata = new RaportQueryMetadata();

            GenericDataTable dataTable = null;
            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(statement.GetAllRaport, metadata), Filter, StartRecord, NoRecords))
            {
                dataTable = runner.Execute(metadata);
            }
            SetNullToTextField(dataTable);
            return dataTable;
        }

        /// <summary>
        /// Returns the report whose key equals raportID, or null when the statement yields no row;
        /// the runner is disposed in finally on both paths.
        /// </summary>
        public RaportQueryDataRow GetRaportById(int raportID)
        {
            RaportQueryMetadata metadata = new RaportQueryMetadata();

            RaportQueryDataRow dataRow = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            QueryRunner runner = new QueryRunner(statement.GetRaportById, null);

            try
            {
                // The parameter is named after the IdPK column name from metadata, so the
                // statement text must use that same name.
                runner.SetParameter(metadata[RaportQueryMetadata.IdPK].ColumnName, raportID);
                IDataReader dataReader = runner.Execute();

                // Ordinals are looked up once by metadata column name before reading; a column
                // missing from the result makes GetOrdinal throw rather than yield a default.
                int columnIdPK = dataReader.GetOrdinal(metadata[RaportQueryMetadata.IdPK].ColumnName);
                int columnNumeIndex = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Nume].ColumnName);
                int columnDescription = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Description].ColumnName);
                int columnText = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Text].ColumnName);
                int columnIdCategorieRaport = dataReader.GetOrdinal(metadata[RaportQueryMetadata.IdCategorieRaport].ColumnName);
                int columnNumeCategorie = dataReader.GetOrdinal(metadata[RaportQueryMetadata.NumeCategorie].ColumnName);
                int columnIdRaportParent = dataReader.GetOrdinal(metadata[RaportQueryMetadata.IdRaportParent].ColumnName);
                int columnAvailableIndex = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Available].ColumnName);

                // Only the first row is read; any further rows from the statement are ignored.
                if (dataReader.Read())
                {
                    dataRow = new RaportQueryDataRow();

                    dataRow.IdPK = dataReader.GetInt32(columnIdPK);
                    dataRow.Nume = dataReader.GetString(columnNumeIndex);
                    dataRow.Description = dataReader.GetString(columnDescription);

                    // Text and IdRaportParent are the only columns checked for DBNull and are left
                    // unset when null; Nume, Description, NumeCategorie, IdCategorieRaport and
                    // Available are read directly, and a null in any of them throws.
                    if (!dataReader.IsDBNull(columnText))
                    {
                        dataRow.Text = dataReader.GetString(columnText);
                    }
                    dataRow.IdCategorieRaport = dataReader.GetInt32(columnIdCategorieRaport);
                    dataRow.Available = dataReader.GetBoolean(columnAvailableIndex);
                    dataRow.NumeCategorie = dataReader.GetString(columnNumeCategorie);
                    if (!dataReader.IsDBNull(columnIdRaportParent))
                    {
                        dataRow.IdRaportParent = dataReader.GetInt32(columnIdRaportParent);
                    }
                }
                else
                {
                    // Returning here still runs the finally block, so the runner is disposed on
                    // this path too.
                    return null;
                }
            }
            finally
            {
                if (runner != null)
                    runner.Dispose();
            }
            return dataRow;

        }

        /// <summary>
        /// Looks up a report by its parent: raportID is bound under the IdRaportParent column name,
        /// and only the first matching row is mapped, or null is returned when none match.
        /// </summary>
        public RaportQueryDataRow GetRaportByIdParent(int raportID)
        {
            RaportQueryMetadata metadata = new RaportQueryMetadata();

            RaportQueryDataRow dataRow = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            QueryRunner runner = new QueryRunner(statement.GetRaportByIdParent, null);

            try
            {
                runner.SetParameter(metadata[RaportQueryMetadata.IdRaportParent].ColumnName, raportID);
                IDataReader dataReader = runner.Execute();

                int columnIdPK = dataReader.GetOrdinal(metadata[RaportQueryMetadata.IdPK].ColumnName);
                int columnNumeIndex = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Nume].ColumnName);
                int columnDescription = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Description].ColumnName);
                int columnText = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Text].ColumnName);
                int columnIdCategorieRaport = dataReader.GetOrdinal(metadata[RaportQueryMetadata.IdCategorieRaport].ColumnName);
                int columnNumeCategorie = dataReader.GetOrdinal(metadata[RaportQueryMetadata.NumeCategorie].ColumnName);
                int columnIdRaportParent = dataReader.GetOrdinal(metadata[RaportQueryMetadata.IdRaportParent].ColumnName);
                int columnAvailableIndex = dataReader.GetOrdinal(metadata[RaportQueryMetadata.Available].ColumnName);

                if (dataReader.Read())
                {
                    dataRow = new RaportQueryDataRow();

                    dataRow.IdPK = dataReader.GetInt32(columnIdPK);
                    dataRow.Nume = dataReader.GetString(columnNumeIndex);
                    dataRow.Description = dataReader.GetString(columnDescription);

                    if (!dataReader.IsDBNull(columnText))
                    {
                        dataRow.Text = dataReader.GetString(columnText);
                    }
                    dataRow.Available = dataReader.GetBoolean(columnAvailableIndex);

                    dataRow.IdCategorieRaport = dataReader.GetInt32(columnIdCategorieRaport);
                    dataRow.NumeCategorie = dataReader.GetString(columnNumeCategorie);
                    if (!dataReader.IsDBNull(columnIdRaportParent))
                    {
                        dataRow.IdRaportParent = dataReader.GetInt32(columnIdRaportParent);
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                if (runner != null)
                    runner.Dispose();
            }
            return dataRow;

        }

        /// <summary>
        /// Lists the reports of one category, with the id bound under the IdCategorieRaport column
        /// name; unlike GetAllRaport, Text values are returned as read.
        /// </summary>
        public GenericDataTable GetAllRaportFromCategorie(int categorieRaportID)
        {

            RaportQueryMetadata metadata = new RaportQueryMetadata();

            GenericDataTable dataTable = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            using (QueryRunner runner = new QueryRunner(statement.GetAllRaportFromCategory, null))
            {
                runner.SetParameter(metadata[RaportQueryMetadata.IdCategorieRaport].ColumnName, categorieRaportID);
                dataTable = runner.Execute(metadata);
            }
            return dataTable;
        }

        /// <summary>
        /// Paged form of GetAllRaportFromCategorie: StartRecord and NoRecords limit the rows, and
        /// Text is kept.
        /// </summary>
        public GenericDataTable GetAllRaportFromCategorieWithPaging(int categorieRaportID)
        {

            RaportQueryMetadata metadata = new RaportQueryMetadata();

            GenericDataTable dataTable = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            // Passes StartRecord and NoRecords with the ordering but no filter, unlike the other
            // paging methods.
            using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(statement.GetAllRaportFromCategory, metadata), null, StartRecord, NoRecords))
            {
                runner.SetParameter(metadata[RaportQueryMetadata.IdCategorieRaport].ColumnName, categorieRaportID);
                dataTable = runner.Execute(metadata);
            }
            return dataTable;
        }

        /// <summary>
        /// RaportRestraintQueryMetadata supplies both parameter names and the metadata the result
        /// is built from, instead of RaportQueryMetadata; Text is not cleared.
        /// </summary>
        public GenericDataTable GetAllRaportFromNumeRaportAndCategory(int categorieRaportID, string numeRaport)
        {

            RaportRestraintQueryMetadata metadata = new RaportRestraintQueryMetadata();

            GenericDataTable dataTable = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            using (QueryRunner runner = new QueryRunner(statement.GetAllRaportFromNumeRaportAndCategory, null))
            {
                runner.SetParameter(metadata[RaportRestraintQueryMetadata.IdCategorieRaport].ColumnName, categorieRaportID);
                runner.SetParameter(metadata[RaportRestraintQueryMetadata.Nume].ColumnName, numeRaport);

                dataTable = runner.Execute(metadata);
            }
            return dataTable;
        }

        /// <summary>
        /// Rows come from the GetAllRaportWithTextNotNull statement, yet their Text values are then
        /// replaced with DBNull, the same as in GetAllRaport.
        /// </summary>
        public GenericDataTable GetAllRaportWithTextNotNull()
        {
            RaportQueryMetadata metadata = new RaportQueryMetadata();

            GenericDataTable dataTable = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            using (QueryRunner runner = new QueryRunner(statement.GetAllRaportWithTextNotNull, null))
            {
                dataTable = runner.Execute(metadata);
            }
            SetNullToTextField(dataTable);
            return dataTable;

        }

        /// <summary>
        /// Paged and filtered form of GetAllRaportWithTextNotNull, which also clears Text.
        /// </summary>
        public GenericDataTable GetAllRaportWithTextNotNullWithPaging()
        {
            RaportQueryMetadata metadata = new RaportQueryMetadata();

            GenericDataTable dataTable = null;

            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            using (QueryRunner runner = new QueryRunner(ApplyOrderByToQueryStatement(statement.GetAllRaportWithTextNotNull, metadata), this.Filter, StartRecord, NoRecords))
            {
                dataTable = runner.Execute(metadata);
            }
            SetNullToTextField(dataTable);
            return dataTable;
        }

        /// <summary>
        /// Indexes the column by the Text member's MemberName, whereas parameters are bound by
        /// ColumnName; the table must contain a column of that name, and a null table throws.
        /// </summary>
        private void SetNullToTextField(System.Data.DataTable dataTable)
        {

            RaportQueryMetadata metadata = new RaportQueryMetadata();

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                dataTable.Rows[i][metadata[RaportQueryMetadata.Text].MemberName] = System.DBNull.Value;
            }

        }

        /// <summary>
        /// Returns the largest id + 1, or 1 when the table is empty. Two callers running at the same
        /// time can get the same id.
        /// </summary>
        public int GetNextAvailableId()
        {
            RaportSQLStatement statement = RaportSQLStatementFactory.GetSelectStatement();
            QueryStatement query = statement.GetMaxId;
            int result = 0;
            using (QueryRunner runner = new QueryRunner(query))
            {
                object maxId = runner.ExecuteScalar();
                if (maxId != DBNull.Value)
                {
                    // The unboxing cast requires the scalar to be an int; with a maximum of 41 the
                    // method returns 42.
                    result = (int)maxId;
                }
            }
            return result + 1;
        }
    }
}
