/*
 * Builds SQL Server select statements for report-category rows, each reading the category view
 * named in the metadata. The select list is written by hand as two bracket-quoted columns, the
 * primary key and the category name, instead of coming from a metadata builder. Any other column
 * added to the metadata is therefore not returned. Each property creates its own metadata
 * instance. The two lookups bind a parameter named @ plus the filtered column name.
 */
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.InterProj.Common.Data.Queries;
using Draverix.InterProj.Common.Data.Queries.Metadata;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
    /// <summary>
    /// Each override passes an empty string as the ordering argument, so none of these statements
    /// asks for a sort order.
    /// </summary>
    public class CategorieRaportSQLStatementSQLServer : CategorieRaportSQLStatement
    {
        public override QueryStatement GetAllCategorieRaport
        {
            get
            {
                var categorieRaportQueryMetadata = new CategorieRaportQueryMetadata();
                return new QueryStatement(QueryStatement.SelectType.Select,
                    $"[{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.IdPK].ColumnName}],[{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName}]",
                    $"\"{CategorieRaportQueryMetadata.ViewName}\"",
                    string.Empty,
                    string.Empty);
            }
        }
        public override QueryStatement GetCategorieRaportById
        {
            get
            {
                var categorieRaportQueryMetadata = new CategorieRaportQueryMetadata();
                // Looks up one row by primary key through the IdPK metadata entry.
                return new QueryStatement(QueryStatement.SelectType.Select,
                    $"[{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.IdPK].ColumnName}],[{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName}]",
                    $"\"{CategorieRaportQueryMetadata.ViewName}\"",
                    $"\"{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.IdPK].ColumnName}\"=@{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.IdPK].ColumnName}",
                    string.Empty);
            }
        }

        public override QueryStatement GetCategorieRaportByNumeCategorie
        {
            get
            {
                var categorieRaportQueryMetadata = new CategorieRaportQueryMetadata();
                // Matches the category name by equality. If several rows share a name, all of them
                // are returned.
                return new QueryStatement(QueryStatement.SelectType.Select,
                    $"[{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.IdPK].ColumnName}],[{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName}]",
                    $"\"{CategorieRaportQueryMetadata.ViewName}\"",
                    $"\"{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName}\"=@{categorieRaportQueryMetadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName}",
                    string.Empty);
            }
        }

      
    }
}
