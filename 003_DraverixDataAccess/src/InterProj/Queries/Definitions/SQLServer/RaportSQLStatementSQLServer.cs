/*
 * Supplies the SQL Server select statements for reports as properties, each building a new
 * QueryStatement from RaportQueryMetadata or RaportRestraintQueryMetadata on every get. Most write
 * out the same eight bracketed column names by hand and read from the double-quoted view named by
 * the metadata, varying only the filter, a TOP 1 prefix with an order, or an aggregate. Filters
 * name parameters after their columns, so the caller binds parameters whose names match the
 * metadata column names.
 */
using System.Data;

using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.DataAccess.Transactions;

using Draverix.InterProj.Common.Data.Queries.Metadata;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    public class RaportSQLStatementSQLServer:RaportSQLStatement
    {
        public RaportSQLStatementSQLServer()
        { }
        
        /// <summary>
        /// No filter and no ordering: returns every row of the report view with the eight listed
        /// columns.
        /// </summary>
        public override QueryStatement GetAllRaport
        {
            get
            {
                RaportQueryMetadata meta = new RaportQueryMetadata();
                // The column list is written out by hand, so adding a column to the metadata does
                // not add it here; the five queries that share this list must be changed together.
                return new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}],[{6}],[{7}]",
                    meta[RaportQueryMetadata.IdPK].ColumnName,
                    meta[RaportQueryMetadata.Nume].ColumnName,
                    meta[RaportQueryMetadata.Description].ColumnName,
                    meta[RaportQueryMetadata.Text].ColumnName,
                    meta[RaportQueryMetadata.IdCategorieRaport].ColumnName,
                    meta[RaportQueryMetadata.NumeCategorie].ColumnName,
                    meta[RaportQueryMetadata.IdRaportParent].ColumnName,
                    meta[RaportQueryMetadata.Available].ColumnName
                    ),string.Format("\"{0}\"", RaportQueryMetadata.ViewName), string.Empty, string.Empty);
            }
        }

        public override QueryStatement GetRaportById
        {
            get
            {
                RaportQueryMetadata meta = new RaportQueryMetadata();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}],[{6}],[{7}]",
                    meta[RaportQueryMetadata.IdPK].ColumnName,
                    meta[RaportQueryMetadata.Nume].ColumnName,
                    meta[RaportQueryMetadata.Description].ColumnName,
                    meta[RaportQueryMetadata.Text].ColumnName,
                    meta[RaportQueryMetadata.IdCategorieRaport].ColumnName,
                    meta[RaportQueryMetadata.NumeCategorie].ColumnName,
                    meta[RaportQueryMetadata.IdRaportParent].ColumnName,
                    meta[RaportQueryMetadata.Available].ColumnName
                    ),
                    string.Format("\"{0}\"", RaportQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0}", meta[RaportQueryMetadata.IdPK].ColumnName), string.Empty);
            }
        }
            
        /// <summary>
        /// Returns one row at most: among rows whose parent column equals the parameter, TOP 1 with
        /// the descending IdRaport order picks the one with the largest IdRaport.
        /// </summary>
        public override QueryStatement GetRaportByIdParent
        {
            get
            {
                RaportQueryMetadata meta = new RaportQueryMetadata();
                // TOP 1 is put at the front of the field list so it precedes the columns in the
                // select list; the order clause names IdRaport literally, not through the
                // metadata, so renaming that column needs an edit here too.
                return new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("TOP 1 [{0}],[{1}],[{2}],[{3}],[{4}],[{5}],[{6}],[{7}]",
                    meta[RaportQueryMetadata.IdPK].ColumnName,
                    meta[RaportQueryMetadata.Nume].ColumnName,
                    meta[RaportQueryMetadata.Description].ColumnName,
                    meta[RaportQueryMetadata.Text].ColumnName,
                    meta[RaportQueryMetadata.IdCategorieRaport].ColumnName,
                    meta[RaportQueryMetadata.NumeCategorie].ColumnName,
                    meta[RaportQueryMetadata.IdRaportParent].ColumnName,
                    meta[RaportQueryMetadata.Available].ColumnName
                    ),
                    string.Format("\"{0}\"", RaportQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0}", meta[RaportQueryMetadata.IdRaportParent].ColumnName), "IdRaport DESC");
            }
        }

        /// <summary>
        /// Lists the reports in one category by matching the category id column against a parameter
        /// named after it.
        /// </summary>
        public override QueryStatement GetAllRaportFromCategory
        {
            get
            {
                RaportQueryMetadata meta = new RaportQueryMetadata();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}],[{6}],[{7}]",
                    meta[RaportQueryMetadata.IdPK].ColumnName,
                    meta[RaportQueryMetadata.Nume].ColumnName,
                    meta[RaportQueryMetadata.Description].ColumnName,
                    meta[RaportQueryMetadata.Text].ColumnName,
                    meta[RaportQueryMetadata.IdCategorieRaport].ColumnName,
                    meta[RaportQueryMetadata.NumeCategorie].ColumnName,
                    meta[RaportQueryMetadata.IdRaportParent].ColumnName,
                    meta[RaportQueryMetadata.Available].ColumnName
                    ),
                    string.Format("\"{0}\"", RaportQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0}", meta[RaportQueryMetadata.IdCategorieRaport].ColumnName), string.Empty);
            }
        }

        public override QueryStatement GetAllRaportFromNumeRaportAndCategory
        {
            get
            {
                RaportRestraintQueryMetadata meta = new RaportRestraintQueryMetadata();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("[{0}],[{1}],[{2}],[{3}]",
                    meta[RaportRestraintQueryMetadata.IdPK].ColumnName,
                    meta[RaportRestraintQueryMetadata.Nume].ColumnName,
                    meta[RaportRestraintQueryMetadata.IdCategorieRaport].ColumnName,
                    meta[RaportRestraintQueryMetadata.NumeCategorie].ColumnName
                    ),
                    string.Format("\"{0}\"", RaportRestraintQueryMetadata.ViewName),
                    string.Format("\"{0}\"=@{0} AND \"{1}\"=@{1}", meta[RaportRestraintQueryMetadata.Nume].ColumnName, meta[RaportRestraintQueryMetadata.IdCategorieRaport].ColumnName), string.Empty);
            }
        }

        /// <summary>
        /// Takes no parameters and keeps only rows whose Text column is not NULL, so rows holding
        /// an empty string still appear.
        /// </summary>
        public override QueryStatement GetAllRaportWithTextNotNull
        {
            get
            {
                RaportQueryMetadata meta = new RaportQueryMetadata();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}],[{6}],[{7}]",
                    meta[RaportQueryMetadata.IdPK].ColumnName,
                    meta[RaportQueryMetadata.Nume].ColumnName,
                    meta[RaportQueryMetadata.Description].ColumnName,
                    meta[RaportQueryMetadata.Text].ColumnName,
                    meta[RaportQueryMetadata.IdCategorieRaport].ColumnName,
                    meta[RaportQueryMetadata.NumeCategorie].ColumnName,
                    meta[RaportQueryMetadata.IdRaportParent].ColumnName,
                    meta[RaportQueryMetadata.Available].ColumnName
                    ),
                    string.Format("\"{0}\"", RaportQueryMetadata.ViewName),
                    string.Format("\"{0}\" IS NOT NULL", meta[RaportQueryMetadata.Text].ColumnName), string.Empty);
            }
        }        

        /// <summary>
        /// Selects a single aggregate, the largest IdPK in the view; over an empty view MAX yields
        /// one row holding NULL rather than no rows, so callers must handle a null result.
        /// </summary>
        public override QueryStatement GetMaxId
        {
            get
            {
                RaportQueryMetadata meta = new RaportQueryMetadata();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    string.Format("MAX ([{0}])",
                    meta[RaportQueryMetadata.IdPK].ColumnName
                    ),
                    string.Format("\"{0}\"", RaportQueryMetadata.ViewName), string.Empty, string.Empty);
            }
        }       
    }
}
