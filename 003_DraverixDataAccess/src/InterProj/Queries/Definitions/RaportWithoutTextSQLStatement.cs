using Draverix.DataAccess.SQLStatements.Queries;


namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
	/// <summary>
	/// Summary description for RaportWithoutTextSQLStatement.
	/// Sync with: RaportWithoutTextMetadata.
	/// </summary>
	public abstract class RaportWithoutTextSQLStatement
	{
		public RaportWithoutTextSQLStatement()
		{
		}

		///<summary>
		/// GetAllRaportWithoutText 
		/// This statement gets all Raport records from Raport table.
		/// Added string view_RaportWithoutText alias
		/// </summary>
		abstract public QueryStatement GetAllRaportWithoutText 
		{
			get;
		}
        
		///<summary>
		/// GetRaportWithoutTextById 
		/// This statement gets the Raport record with the given id from Raport table.
		/// </summary>
		abstract public QueryStatement GetRaportWithoutTextById
		{
			get;
		}


		///<summary>
		/// GetAllRaportWithoutTextFromCategory
		/// This statement gets all Raport records from Raport table.
		/// Added string view_RaportWithoutText alias
		/// </summary>
		abstract public QueryStatement GetAllRaportWithoutTextFromCategory
		{
			get;
		}


		///<summary>
		/// GetAllRaportWithoutTextWithTextNotNull 
		/// This statement gets all Raport records from Raport table.
		/// </summary>
		abstract public QueryStatement GetAllRaportWithoutTextWithTextNotNull 
		{
			get;
		}

		///<summary>
		/// GetAllRaportWithoutTextWithTextNotNullAvailable 
		/// This statement gets all Raport records from Raport table with not null start and end date.
		/// </summary>
		abstract public QueryStatement GetAllRaportWithoutTextWithTextNotNullAvailable
		{
			get;
		}

	}
}
