/*
 * Declares the queries for fetching every alerta categorie and one by id.
 */
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    public abstract class AlertaCategorieSQLStatement
    {
        public abstract QueryStatement GetAllAlertaCategorie { get; }
        public abstract QueryStatement GetAlertaCategorieById { get; }
    }
}
