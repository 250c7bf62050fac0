/*
 * Defines the contract for a provider-specific source of three report-category queries: all rows,
 * one row by id, and rows matching a category name. Each query is exposed as a read-only
 * QueryStatement property.
 */
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    public abstract class CategorieRaportSQLStatement
    {
        public abstract QueryStatement GetAllCategorieRaport
        {
            get;
        }

        public abstract QueryStatement GetCategorieRaportById
        {
            get;
        }

        public abstract QueryStatement GetCategorieRaportByNumeCategorie
        {
            get;
        }
    }
}
