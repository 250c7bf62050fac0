using System;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Text;

using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements.Queries;

using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.DataAccess.InterProj.Queries.Definitions;


  namespace Draverix.DataAccess.InterProj.Queries
  {
  /// <summary>
  /// follows the Data Services design pattern for datasets, and the Convention over Configuration for datatables
  /// </summary>
	[Transaction(TransactionOption.Supported)]    
  // the query has a default transaction of supported, that can also be changed in the code generation settings. This transactionality will be used if
  //        the method is not explicitly attributed 
	public class RaportGeneratQuery : BaseQuery
	{
    #region DataSet / DataTable versions
    /// <summary>
    /// Returns all RaportGenerat records without any paging or filtering or sorting supplementary logic.
    /// </summary>
    /// <returns>Just the rows for the RaportGenerat entity.</returns>
		public GenericDataTable GetAllRaportGenerat ()
		{				
			RaportGeneratQueryMetadata metadata = new RaportGeneratQueryMetadata();			
			GenericDataTable dataTable = null;                           

		    // get the underlying sql statement 
		    RaportGeneratSQLStatement statement        = RaportGeneratSQLStatementFactory.GetSelectStatement();

			using(QueryRunner qr = new QueryRunner(statement.GetAllRaportGenerat, null))
			{
				// execute the call and  get back data
				dataTable = qr.Execute(metadata);
			}//using 

			return dataTable;
		}//GetAllRaportGenerat


    /// <summary>
    /// Returns RaportGenerat with paging from the relevant database + any filtering and sorting additional query text.
    /// </summary>
    /// <returns>Just the rows for the RaportGenerat entity with paging</returns>
		public GenericDataTable GetAllRaportGeneratWithPaging()
		{		
			RaportGeneratQueryMetadata metadata = new RaportGeneratQueryMetadata();			
			GenericDataTable dataTable = null;               
			
      // get the underlying sql statement 
      RaportGeneratSQLStatement statement        = RaportGeneratSQLStatementFactory.GetSelectStatement();
      
      // The ordering is applied to the statement text before the runner is built. Filter,
      // StartRecord and NoRecords then limit the rows to one page.
      using(QueryRunner qr = new QueryRunner(ApplyOrderByToQueryStatement(statement.GetAllRaportGenerat, metadata), 
                                              base.Filter, StartRecord, NoRecords))
			{
				// execute the call and get back data
				dataTable = qr.Execute(metadata);
			}//using 

			return dataTable;
		}//GetAllRaportGeneratWithPaging


    /// <summary>
    /// Returns detailed RaportGenerat from the relevant database.
    /// </summary>
    /// <returns>Just the rows for the specified RaportGenerat id.</returns>
		public RaportGeneratQueryDataRow GetRaportGeneratById(int  raportGeneratID )
		{		
			RaportGeneratQueryMetadata metadata = new RaportGeneratQueryMetadata();			
			RaportGeneratQueryDataRow dataRow = null;                           

      // get the underlying sql statement 
      RaportGeneratSQLStatement statement        = RaportGeneratSQLStatementFactory.GetSelectStatement();

		  QueryRunner qr = new QueryRunner(statement.GetRaportGeneratById, null);
    
		  using(qr)      
		  {
        // FYI: the Param already know their DbType & Size
        qr.SetParameter(metadata[RaportGeneratQueryMetadata.IdPK].ColumnName, raportGeneratID);
		    // execute the call and  get back data
        System.Data.IDataReader reader = qr.Execute();
      
        // Ordinals are looked up once before reading. GetOrdinal throws if the statement does not
        // return one of these columns.
        int idRaportGeneratIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.IdPK].ColumnName);
        int idRaportIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.IdRaport].ColumnName);
        int idCategorieRaportIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.IdCategorieRaport].ColumnName);
        int numeCategorieIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.NumeCategorie].ColumnName);
        int numeRaportIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.NumeRaport].ColumnName);
        int descriptionIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.Description].ColumnName);
        int titluIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.Titlu].ColumnName);
        int idUserIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.IdUser].ColumnName);
        int userNameIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.UserName].ColumnName);
        int idSiteIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.IdSite].ColumnName);
        int numeSiteIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.NumeSite].ColumnName);
        int dataStartGenerareIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.DataStartGenerare].ColumnName);
        int stareIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.Stare].ColumnName);
        int setariIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.Setari].ColumnName);
        int numeFisierIndex = reader.GetOrdinal(metadata[RaportGeneratQueryMetadata.NumeFisier].ColumnName);
      
			  // Only the first row is read. Further rows are ignored, and no row returns null.
			  if(reader.Read())
			  {					
				  // populate the typed data row
				  dataRow = new RaportGeneratQueryDataRow ();
                
				  dataRow.IdPK = reader.GetInt32(idRaportGeneratIndex);
				  dataRow.IdRaport = reader.GetInt32(idRaportIndex);
				  dataRow.IdCategorieRaport = reader.GetInt32(idCategorieRaportIndex);
				  // These Get calls throw on DBNull. Only Titlu and NumeFisier are checked for
				  // null.
				  dataRow.NumeCategorie = reader.GetString(numeCategorieIndex);
				  dataRow.NumeRaport = reader.GetString(numeRaportIndex);
				  dataRow.Description = reader.GetString(descriptionIndex);
				  if(!reader.IsDBNull(titluIndex))
                  {
				  dataRow.Titlu = reader.GetString(titluIndex);
                  }
				  dataRow.IdUser = reader.GetInt32(idUserIndex);
				  dataRow.UserName = reader.GetString(userNameIndex);
				  dataRow.IdSite = reader.GetInt32(idSiteIndex);
				  dataRow.NumeSite = reader.GetString(numeSiteIndex);
				  dataRow.DataStartGenerare = reader.GetDateTime(dataStartGenerareIndex);
				  // Stare is read with GetByte, so the column must come back as a byte-sized
				  // value.
				  dataRow.Stare = reader.GetByte(stareIndex);
				  // Setari is taken as a raw byte array. A DBNull value here would make the cast
				  // throw.
				  dataRow.Setari = (byte[])reader.GetValue(setariIndex);
				  if(!reader.IsDBNull(numeFisierIndex))
                  {
				  dataRow.NumeFisier = reader.GetString(numeFisierIndex);
                  }
			  }
			  else 
			  {
			    //not found
			    return null;
			  }
		  }//using

		  return dataRow;
		}//GetRaportGeneratById


    /// <summary>
  	/// Returns generic query with all records from the relevant database with filtering by IdCategorieRaport property
  	/// <param name="categorieRaportID">The value that filters the database search</param>
    /// </summary>
    /// <returns>Just the rows for the RaportGenerat entity and the IdCategorieRaport</returns>
		public GenericDataTable GetAllRaportGeneratFromCategory (int categorieRaportID)
		{		
			RaportGeneratQueryMetadata metadata = new RaportGeneratQueryMetadata();				
			GenericDataTable dataTable = null;                           

      // get the underlying sql statement 
      RaportGeneratSQLStatement statement        = RaportGeneratSQLStatementFactory.GetSelectStatement();
  
      using(QueryRunner qr = new QueryRunner(statement.GetAllRaportGeneratFromCategory, null))
			{
        qr.SetParameter(metadata[RaportGeneratQueryMetadata.IdCategorieRaport].ColumnName, categorieRaportID);
				// execute the call and  get back data
				dataTable = qr.Execute(metadata);
			}//using 

			return dataTable;
		}//GetAllRaportGeneratFromCategory


    /// <summary>
  	/// Returns generic query with all records from the relevant database with filtering by IdCategorieRaport property with  paging
  	/// <param name="categorieRaportID">The value that filters the database search</param>
    /// </summary>
    /// <returns>Just the rows for the RaportGenerat entity and the IdCategorieRaport</returns>
		public GenericDataTable GetAllRaportGeneratFromCategoryWithPaging(int categorieRaportID)
		{		
			RaportGeneratQueryMetadata metadata = new RaportGeneratQueryMetadata();			
			GenericDataTable dataTable = null;               

      // get the underlying sql statement 
      RaportGeneratSQLStatement statement        = RaportGeneratSQLStatementFactory.GetSelectStatement();

      // As in the paging method above, the ordering is applied before Filter, StartRecord and
      // NoRecords limit the rows to one page.
      using(QueryRunner qr = new QueryRunner(ApplyOrderByToQueryStatement(statement.GetAllRaportGeneratFromCategory, metadata), base.Filter, StartRecord, NoRecords))
			{
        qr.SetParameter(metadata[RaportGeneratQueryMetadata.IdCategorieRaport].ColumnName, categorieRaportID);
				// execute the call and  get back data
				dataTable = qr.Execute(metadata);
			}//using 

			return dataTable;
		}//GetAllRaportGeneratFromCategoryWithPaging

    /// <summary>
    /// Returns RaportGenerat corresponding to the arguments given.
    /// </summary>
    /// <returns>Just the rows for the RaportGenerat entity</returns>
    public GenericDataTable GetAllByIdRaportAndGeneratedDate(int idRaport, DateTime date)
    {
      RaportGeneratQueryMetadata metadata = new RaportGeneratQueryMetadata();
      GenericDataTable dataTable = null;

      // get the underlying sql statement 
      RaportGeneratSQLStatement statement = RaportGeneratSQLStatementFactory.GetSelectStatement();

      // No filter or paging is given, so every row matching both parameters is returned.
      using (QueryRunner qr = new QueryRunner(statement.GetRaportGeneratByIdRaportAndDate))
      {
        qr.SetParameter(metadata[RaportGeneratQueryMetadata.IdRaport].ColumnName, idRaport);
        // Binds the given date to the DataStartGenerare parameter exactly as passed, so whether
        // the time of day matters depends on the statement text.
        qr.SetParameter(metadata[RaportGeneratQueryMetadata.DataStartGenerare].ColumnName, date);
        dataTable = qr.Execute(metadata);
      }//using 

      return dataTable;
    }//GetAllByIdRaportAndGeneratedDate

    #endregion
	}//RaportGeneratQuery	
}//namespace
