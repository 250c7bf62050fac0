using Draverix.DataAccess.SQLStatements.Queries;


namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
	/// <summary>
	/// Summary description for RaportSQLStatement.
	/// Sync with: RaportMetadata.
	/// </summary>
	public abstract class RaportSQLStatement
	{
		public RaportSQLStatement()
		{
		}

		///<summary>
		/// GetAllRaport 
		/// This statement gets all Raport records from Raport table.
		/// Added string view_Raport alias
		/// </summary>
		abstract public QueryStatement GetAllRaport 
		{
			get;
		}
        
		///<summary>
		/// GetRaportById 
		/// This statement gets all Raport records from Raport table.
		/// Added strings view_Raport and alias_Raport for the inner select.
		/// Added param being the id in table_Raport I want to get
		/// </summary>
		abstract public QueryStatement GetRaportById
		{
			get;
		}

		///<summary>
		/// GetRaportByIdParent 
		/// same logic like the one without text
		/// </summary>
		abstract public QueryStatement GetRaportByIdParent
		{
			get;
		}

		///<summary>
		/// GetAllRaportFromCategory
		/// This statement gets all Raport records from Raport table.
		/// Added string view_Raport alias
		/// </summary>
		abstract public QueryStatement GetAllRaportFromCategory
		{
			get;
		}

		///<summary>
		/// GetAllRaportFromNumeRaportAndCategory
		/// This statement gets all Raport records from Raport table.
		/// Added string view_Raport alias
		/// </summary>
		abstract public QueryStatement GetAllRaportFromNumeRaportAndCategory
		{
			get;
		}

		///<summary>
		/// GetAllRaportWithTextNotNull 
		/// This statement gets all Raport records from Raport table.
		/// </summary>
		abstract public QueryStatement GetAllRaportWithTextNotNull 
		{
			get;
		}

		///<summary>
		/// GetMaxId 
		/// </summary>
		abstract public QueryStatement GetMaxId 
		{
			get;
		}
	}
}
