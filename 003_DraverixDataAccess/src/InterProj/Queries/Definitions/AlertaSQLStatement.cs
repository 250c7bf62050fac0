/*
 * Declares the alert query statements that each database provider supplies as read-only abstract
 * properties; the SQL Server subclass builds a new statement on every get.
 */
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
	public abstract class AlertaSQLStatement
	{
		public abstract QueryStatement GetIdAlertaByOperationAndEntity
		{
			get;
		}

		public abstract QueryStatement GetAllAlerta
		{
			get;
		}

		public abstract QueryStatement GetAlertaById
		{
			get;
		}

		public abstract QueryStatement GetAlertaByIdFromTable
		{
			get;
		}

		public abstract QueryStatement GetDestinatarByAlertaId
		{
			get;
		}

	}
}
