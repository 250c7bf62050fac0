/*
 * Declares the named query statements that a provider-specific subclass must supply for
 * AlertaInstanta data; callers read one of these properties to get the QueryStatement to run.
 */
using Draverix.DataAccess.SQLStatements.Queries;



namespace Draverix.DataAccess.InterProj.Queries.Definitions 
{
	/// <summary>
	/// Summary description for AlertaInstantaSQLStatement.
	/// </summary>
	public abstract class AlertaInstantaSQLStatement
	{
		public AlertaInstantaSQLStatement()
		{
		}
		/// <summary>
		/// Each getter is abstract, so the concrete subclass fixes the SQL text behind every name.
		/// </summary>
		public abstract QueryStatement GetAllAlertaInstanta
		{
			get;
		}
		public abstract QueryStatement GetAlertaInstantaById
		{
			get;
		}
		public abstract QueryStatement GetAlertaInstantaByUser
		{
			get;
		}
		public abstract QueryStatement GetAlertaInstantaByUserAndDate
		{
			get;
		}
		public abstract QueryStatement GetMaxAlertaInstantaByUser
		{
			get;
		}
		public abstract QueryStatement GetAlertaInstantaByUserGreaterThan
		{
			get;
		}
	}
}
