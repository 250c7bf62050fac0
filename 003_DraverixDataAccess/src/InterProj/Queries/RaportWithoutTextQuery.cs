/*
 * Runs the read queries for the RaportWithoutText data through QueryRunner and returns either
 * whole tables or one typed row. Every method creates a new metadata object and gets the statement
 * set from RaportWithoutTextSQLStatementFactory. It then opens a QueryRunner in a using block, so
 * the runner is disposed even on an early return or an exception, binds any parameter under the
 * column name the metadata gives, and executes. The paged variants first pass the statement
 * through ApplyOrderByToQueryStatement and hand the runner this.Filter, StartRecord and NoRecords,
 * so those inherited values must be set on the instance before the call.
 */
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.InterProj.Common.Data.Queries;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.InterProj.Common.Data;
using Draverix.DataAccess.InterProj.Queries.Definitions;


namespace Draverix.DataAccess.InterProj.Queries
{
    [Transaction(Draverix.DataAccess.Transactions.TransactionOption.Supported)]
    public class RaportWithoutTextQuery : Draverix.DataAccess.SQLStatements.Queries.BaseQuery
    {

        #region Methods
        /// <summary>
        /// Unpaged: the whole result of GetAllRaportWithoutText is turned into a table by
        /// Execute(metadata), with null passed where the paged methods pass this.Filter.
        /// </summary>
        public  Draverix.Common.Data.GenericDataTable GetAllRaportWithoutText()
        {
            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();
            GenericDataTable results = null;

            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();
            using (QueryRunner queryRunner = new QueryRunner(statement.GetAllRaportWithoutText, null))
            {
                results = queryRunner.Execute(metadata);
            }

            return results;
        }

        public Draverix.Common.Data.GenericDataTable GetAllRaportWithoutTextWithPaging()
        {
            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();

            GenericDataTable results = null;

            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();

            // Ordering is applied before the runner is created, so the page window taken from
            // StartRecord and NoRecords lies over a defined order; those values are read from this
            // instance at call time.
            using (QueryRunner queryRunner = new QueryRunner(ApplyOrderByToQueryStatement(statement.GetAllRaportWithoutText, metadata), this.Filter, StartRecord, NoRecords))
            {
                results = queryRunner.Execute(metadata);
            }

            return results;
        }
        /// <summary>
        /// Returns a filled row for the given id, or null when the query yields no row; it reads
        /// the raw data reader and maps each column by hand to a typed property.
        /// </summary>
        public Draverix.InterProj.Common.Data.Queries.Row.RaportWithoutTextQueryDataRow GetRaportWithoutTextById(int raportID)
        {

            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();

            Draverix.InterProj.Common.Data.Queries.Row.RaportWithoutTextQueryDataRow results = null;

            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();
            using (QueryRunner queryRunner = new QueryRunner(statement.GetRaportWithoutTextById, null))
            {
                // The parameter is named after the IdPK column from the metadata, so it must match
                // the parameter name used in the statement's WHERE clause.
                queryRunner.SetParameter(metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName, raportID);
                System.Data.IDataReader reader = queryRunner.Execute();
                // Ordinals are resolved once by column name before reading; a column missing from
                // the result makes GetOrdinal throw before any row is read.
                int idPKOrdinal = reader.GetOrdinal(metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName);
                int numeOrdinal = reader.GetOrdinal(metadata[RaportWithoutTextQueryMetadata.Nume].ColumnName);
                int descriptionOrdinal = reader.GetOrdinal(metadata[RaportWithoutTextQueryMetadata.Description].ColumnName);
                int idCategorieRaportOrdinal = reader.GetOrdinal(metadata[RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName);
                int numeCategorieOrdinal = reader.GetOrdinal(metadata[RaportWithoutTextQueryMetadata.NumeCategorie].ColumnName);
                int idRaportParentOrdinal = reader.GetOrdinal(metadata[RaportWithoutTextQueryMetadata.IdRaportParent].ColumnName);
                // Only the first row is used; any further rows are ignored.
                if (reader.Read())
                {
                    results = new Draverix.InterProj.Common.Data.Queries.Row.RaportWithoutTextQueryDataRow();
                    // Nume, Description and NumeCategorie are read without a DBNull check, so a
                    // NULL in any of them makes GetString throw; the two Int32 columns likewise
                    // must not be NULL.
                    results.IdPK = reader.GetInt32(idPKOrdinal);
                    results.Nume = reader.GetString(numeOrdinal);
                    results.Description = reader.GetString(descriptionOrdinal);
                    results.IdCategorieRaport = reader.GetInt32(idCategorieRaportOrdinal);
                    results.NumeCategorie = reader.GetString(numeCategorieOrdinal);
                    // IdRaportParent is the only column checked for NULL; when it is NULL the
                    // property is left at whatever the new row object holds.
                    if (!reader.IsDBNull(idRaportParentOrdinal))
                    {
                        results.IdRaportParent = reader.GetInt32(idRaportParentOrdinal);
                    }
                }
                else
                {
                    // Returning from inside the using block still disposes the runner.
                    return null;
                }
            }
            return results;
        }

        /// <summary>
        /// Unpaged list for one category: the id is bound to the parameter named after the
        /// IdCategorieRaport column.
        /// </summary>
        public Draverix.Common.Data.GenericDataTable GetAllRaportWithoutTextFromCategorie(int categorieRaportWithoutTextID)
        {
            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();

            Draverix.Common.Data.GenericDataTable results = null;

            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();
            using (QueryRunner queryRunner = new QueryRunner(statement.GetAllRaportWithoutTextFromCategory, null))
            {
                queryRunner.SetParameter(metadata[Draverix.InterProj.Common.Data.Queries.Metadata.RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName, categorieRaportWithoutTextID);
                results = queryRunner.Execute(metadata);
            }

            return results;
        }

        public Draverix.Common.Data.GenericDataTable GetAllRaportWithoutTextFromCategorieWithPaging(int categorieRaportWithoutTextID)
        {
            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();

            Draverix.Common.Data.GenericDataTable results = null;

            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();
            using (QueryRunner queryRunner = new QueryRunner(ApplyOrderByToQueryStatement(statement.GetAllRaportWithoutTextFromCategory, metadata), this.Filter, StartRecord, NoRecords))
            {
                 // Same binding as in the unpaged category query; the parameter is set after the
                 // ordered, paged runner is built and before Execute.
                 queryRunner.SetParameter(metadata[Draverix.InterProj.Common.Data.Queries.Metadata.RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName, categorieRaportWithoutTextID);
                 results = queryRunner.Execute(metadata);
            }

            return results;
        }


        /// <summary>
        /// Unpaged counterpart of the method below: no ordering is applied and no filter is passed.
        /// </summary>
        public Draverix.Common.Data.GenericDataTable GetAllRaportWithoutTextWithTextNotNull()
        {
            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();
            GenericDataTable results = null;

            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();
            using (QueryRunner queryRunner = new QueryRunner(statement.GetAllRaportWithoutTextWithTextNotNull, null))
            {
                results = queryRunner.Execute(metadata);
            }

            return results;

        }

        /// <summary>
        /// The ordering from the metadata is applied before paging, as in the other paged methods,
        /// so page boundaries follow a defined order.
        /// </summary>
        public Draverix.Common.Data.GenericDataTable GetAllRaportWithoutTextWithTextNotNullWithPaging()
        {
            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();

            GenericDataTable results = null;
            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();
            QueryStatement query = statement.GetAllRaportWithoutTextWithTextNotNull;
            using (QueryRunner queryRunner = new QueryRunner(ApplyOrderByToQueryStatement(query, metadata), this.Filter, StartRecord, NoRecords))
            {
                results = queryRunner.Execute(metadata);
            }

            return results;
        }

        /// <summary>
        /// Paged like GetAllRaportWithoutTextWithTextNotNullWithPaging, but runs the statement's
        /// Available variant and binds onlyAvailable as its parameter.
        /// </summary>
        public Draverix.Common.Data.GenericDataTable GetAllRaportWithoutTextWithTextNotNullWithPagingAvailable(bool onlyAvailable)
        {
            // declare a RaportWithoutTextQueryMetadata
            RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();

            GenericDataTable results = null;
            RaportWithoutTextSQLStatement statement = RaportWithoutTextSQLStatementFactory.GetSelectStatement();
            QueryStatement query = statement.GetAllRaportWithoutTextWithTextNotNullAvailable;
            using (QueryRunner queryRunner = new QueryRunner(ApplyOrderByToQueryStatement(query, metadata), this.Filter, StartRecord, NoRecords))
            {
                // The bool is bound as is under the Available column's name; how it maps to a
                // database value is left to QueryRunner.
                queryRunner.SetParameter(metadata[Draverix.InterProj.Common.Data.Queries.Metadata.RaportWithoutTextQueryMetadata.Available].ColumnName, onlyAvailable);
                results = queryRunner.Execute(metadata);
            }

            return results;
        }
     
        #endregion


    }

}
