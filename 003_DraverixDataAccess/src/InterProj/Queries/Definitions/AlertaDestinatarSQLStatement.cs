/*
 * Declares the queries for fetching alerta destinatar rows by alerta id, all of them, or one by
 * id.
 */
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
    public abstract class AlertaDestinatarSQLStatement
    {
        public abstract QueryStatement GetAlertaDestinatarByAlertaId { get; }

        public abstract QueryStatement GetAllAlertaDestinatar { get; }
        public abstract QueryStatement GetAlertaDestinatarById { get; }
    }
}
