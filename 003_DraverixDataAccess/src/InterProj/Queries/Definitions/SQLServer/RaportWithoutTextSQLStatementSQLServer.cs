/*
 * Builds SQL Server select statements over one report view. All five getters use the same
 * six-column list and differ only in the filter string passed to QueryStatement, where an empty
 * string means no filter. Each getter creates a new metadata object, wraps the column names in
 * square brackets and the view name in double quotes, and returns a new statement; nothing is
 * cached. Filters that use a parameter name it after the matching column, so callers must bind a
 * parameter of that name before running the query.
 */
namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    using Draverix.DataAccess.SQLStatements.Queries;
    using Draverix.InterProj.Common.Data.Queries.Metadata;

    /// <summary>
    /// RaportWithoutTextSQLStatementSQLServer
    /// </summary>
    public class RaportWithoutTextSQLStatementSQLServer : RaportWithoutTextSQLStatement
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RaportWithoutTextSQLStatementSQLServer()
            : base()
        {
        }

        /// <summary>
        /// Query statement - Select all RaportWithoutText
        /// </summary>
        public override QueryStatement GetAllRaportWithoutText
        {
            get
            {
                RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();
                // The six columns are id, Nume, Description, category id, category name and parent
                // id. All five getters repeat this list in the same order. A column added here has
                // to be added to the other four to keep the result shapes the same. The filter is
                // empty, so every row of the view is returned.
                return new QueryStatement(QueryStatement.SelectType.Select, string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}]",
                    metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName,
                    metadata[RaportWithoutTextQueryMetadata.Nume].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.Description].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.NumeCategorie].ColumnName,
                          metadata[RaportWithoutTextQueryMetadata.IdRaportParent].ColumnName), string.Format("\"{0}\"", RaportWithoutTextQueryMetadata.ViewName), string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Query statement - Select RaportWithoutText by Id
        /// </summary>
        public override QueryStatement GetRaportWithoutTextById
        {
            get
            {
                // A new metadata object is created on each access, so column names are looked up
                // again every time this property is read.
                RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();
                // The filter matches on the primary key column: for a key column named C it reads
                // "C"=@C. The caller binds @C to the report id.
                return new QueryStatement(QueryStatement.SelectType.Select, string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}]",
                    metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName,
                    metadata[RaportWithoutTextQueryMetadata.Nume].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.Description].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.NumeCategorie].ColumnName,
                          metadata[RaportWithoutTextQueryMetadata.IdRaportParent].ColumnName), string.Format("\"{0}\"", RaportWithoutTextQueryMetadata.ViewName), string.Format("\"{0}\"=@{0}",
                          metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName), string.Empty);
            }
        }

        /// <summary>
        /// Query statement - Select all RaportWithoutText
        /// </summary>
        public override QueryStatement GetAllRaportWithoutTextFromCategory
        {
            get
            {
                RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();
                // The filter is on the report category id column instead of the key. Its parameter
                // takes that column's name, so callers bind the category id under that name.
                return new QueryStatement(QueryStatement.SelectType.Select, string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}]",
                    metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName,
                    metadata[RaportWithoutTextQueryMetadata.Nume].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.Description].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.NumeCategorie].ColumnName,
                          metadata[RaportWithoutTextQueryMetadata.IdRaportParent].ColumnName), string.Format("\"{0}\"", RaportWithoutTextQueryMetadata.ViewName), string.Format("\"{0}\"=@{0}",
metadata[RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName), string.Empty);
            }
        }

        /// <summary>
        /// Query statement - Select all RaportWithoutText
        /// </summary>
        public override QueryStatement GetAllRaportWithoutTextWithTextNotNull
        {
            get
            {
                RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();
                // No parameter is needed here; the filter keeps only rows whose Text column is not
                // null. Text is not in the selected column list, so it restricts which rows come
                // back but its value is never returned.
                return new QueryStatement(QueryStatement.SelectType.Select, string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}]",
                    metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName,
                    metadata[RaportWithoutTextQueryMetadata.Nume].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.Description].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.NumeCategorie].ColumnName,
                          metadata[RaportWithoutTextQueryMetadata.IdRaportParent].ColumnName), string.Format("\"{0}\"", RaportWithoutTextQueryMetadata.ViewName), string.Format("\"{0}\" IS NOT NULL",
metadata[RaportWithoutTextQueryMetadata.Text].ColumnName), string.Empty);
            }
        }

        /// <summary>
        /// Query statement - Select all RaportWithoutText
        /// </summary>
        public override QueryStatement GetAllRaportWithoutTextWithTextNotNullAvailable
        {
            get
            {
                RaportWithoutTextQueryMetadata metadata = new RaportWithoutTextQueryMetadata();
                // This combines the not-null check from the previous getter with an equality test
                // on the Available column. For a Text column T and an Available column A, the
                // filter reads "T" IS NOT NULL AND [A] = @A. Only @A has to be bound by the
                // caller.
                return new QueryStatement(QueryStatement.SelectType.Select, string.Format("[{0}],[{1}],[{2}],[{3}],[{4}],[{5}]",
                    metadata[RaportWithoutTextQueryMetadata.IdPK].ColumnName,
                    metadata[RaportWithoutTextQueryMetadata.Nume].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.Description].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.IdCategorieRaport].ColumnName,
                                    metadata[RaportWithoutTextQueryMetadata.NumeCategorie].ColumnName,
                          metadata[RaportWithoutTextQueryMetadata.IdRaportParent].ColumnName), string.Format("\"{0}\"", RaportWithoutTextQueryMetadata.ViewName), string.Format("\"{0}\" IS NOT NULL AND [{1}] = @{1}",
metadata[RaportWithoutTextQueryMetadata.Text].ColumnName, metadata[RaportWithoutTextQueryMetadata.Available].ColumnName), string.Empty);
            }
        }
    }
}
