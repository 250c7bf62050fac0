/*
 * Builds Oracle QueryStatements for the report-category view, each selecting the id and
 * category-name columns with double-quoted identifiers. Every property read creates a fresh
 * CategorieRaportQueryMetadata and returns a new statement. The two filtered queries add a named
 * bind parameter that matches the column they compare.
 */
using System.Data.OracleClient;
using Draverix.DataAccess.SQLStatements;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.InterProj.Common.Data.Queries.Metadata;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.Oracle
{
    public class CategorieRaportSQLStatementOracle : CategorieRaportSQLStatement
    {

        public CategorieRaportSQLStatementOracle() { }

        public override QueryStatement GetAllCategorieRaport
        {
            get
            {
                // The metadata indexer, keyed by the class's constants, supplies the real column
                // names used in the select list and conditions.
                CategorieRaportQueryMetadata metadata = new CategorieRaportQueryMetadata();

                // Empty strings sit where the other properties pass a condition, and no
                // ParameterDefinition is given, so this statement carries no filter.
                return new QueryStatement(QueryStatement.SelectType.Select
                    , string.Format("\"{0}\",\"{1}\""
                    , metadata[CategorieRaportQueryMetadata.IdPK].ColumnName
                    , metadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName)
                    , string.Format("\"{0}\"", CategorieRaportQueryMetadata.ViewName)
                    , string.Empty
                    , string.Empty);
            }
        }

        public override QueryStatement GetCategorieRaportById
        {
            get
            {
                CategorieRaportQueryMetadata metadata = new CategorieRaportQueryMetadata();

                // The condition quotes the column and binds an Oracle named parameter of the same
                // name, so a column named ID gives "ID"=:ID. The ParameterDefinition declares that
                // parameter as Number.
                return new QueryStatement(QueryStatement.SelectType.Select
                    , string.Format("\"{0}\",\"{1}\""
                    , metadata[CategorieRaportQueryMetadata.IdPK].ColumnName
                    , metadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName)
                    , string.Format("\"{0}\"", CategorieRaportQueryMetadata.ViewName)
                    , string.Format("\"{0}\"=:{0}", metadata[CategorieRaportQueryMetadata.IdPK].ColumnName)
                    , string.Empty
                    , new ParameterDefinition(metadata[CategorieRaportQueryMetadata.IdPK].ColumnName, OracleType.Number)
                    );
            }
        }

        public override QueryStatement GetCategorieRaportByNumeCategorie
        {
            get
            {
                CategorieRaportQueryMetadata metadata = new CategorieRaportQueryMetadata();

                // This has the same shape as the id lookup, but it compares the category-name
                // column for equality and types the parameter as NVarChar.
                return new QueryStatement(QueryStatement.SelectType.Select
                    , string.Format("\"{0}\",\"{1}\""
                    , metadata[CategorieRaportQueryMetadata.IdPK].ColumnName
                    , metadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName)
                    , string.Format("\"{0}\"", CategorieRaportQueryMetadata.ViewName)
                    , string.Format("\"{0}\"=:{0}", metadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName)
                    , string.Empty
                    , new ParameterDefinition(metadata[CategorieRaportQueryMetadata.NumeCategorie].ColumnName, OracleType.NVarChar)
                    );
            }
        }
    }
}
