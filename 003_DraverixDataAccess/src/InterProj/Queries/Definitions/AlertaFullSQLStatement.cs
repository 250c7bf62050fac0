/*
 * Declares the three alert-view query statements that a database provider must supply, each as a
 * read-only abstract property.
 */
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
	public abstract class AlertaFullSQLStatement
	{
		public abstract QueryStatement GetAllMissedAlerts
		{
			get;
		}

		public abstract QueryStatement GetAllAlertaFull
		{
			get;
		}

        public abstract QueryStatement GetAlertaFullById
        {
			get;
        }

	}
}
