using System;
using System.Data;
using System.Data.SqlTypes;
using Draverix.Common.Data;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.InterProj.Queries.Definitions;

namespace Draverix.DataAccess.InterProj.Queries
{
	/// <summary>
	/// Query class for retrieving and searching records
	/// in CategorieRaport table
	/// </summary>
	[Transaction(TransactionOption.Supported)]
	public class CategorieRaportQuery : BaseQuery
	{		
		/// <summary>
		/// Retrieves all records in the CategorieRaport table.
		/// </summary>
		/// <returns>Returns a GenericDataTable object with result</returns>
		public GenericDataTable GetAllCategorieRaport ()
		{
			CategorieRaportQueryMetadata qmd = new CategorieRaportQueryMetadata();
			GenericDataTable result = null;
			CategorieRaportSQLStatement sqlStatement = 
				CategorieRaportSQLStatementFactory.GetSelectStatement();
			QueryStatement query = sqlStatement.GetAllCategorieRaport;
			
			// No filter or paging; the ordering comes from the metadata.
			using (QueryRunner queryRunner = 
				new QueryRunner(ApplyOrderByToQueryStatement(query, qmd), null))
			{
				result = queryRunner.Execute(qmd);
			}
			return result;
		}
		/// <summary>
		/// Retrieves all records in the CategorieRaport table and
		/// applies paging with previous configuration of qUnit.
		/// </summary>
		/// <returns>Returns a GenericDataTable object with result</returns>
		public GenericDataTable GetAllCategorieRaportWithPaging()
		{
			CategorieRaportQueryMetadata qmd = new CategorieRaportQueryMetadata();
			GenericDataTable result = null;
			CategorieRaportSQLStatement sqlStatement = 
				CategorieRaportSQLStatementFactory.GetSelectStatement();
			QueryStatement query = sqlStatement.GetAllCategorieRaport;
			
			// Paging uses the filter and StartRecord and NoRecords configured on the base query
			// beforehand.
			using (QueryRunner queryRunner = 
				   new QueryRunner(ApplyOrderByToQueryStatement(query, qmd),									
									base.Filter,
									this.StartRecord,
									this.NoRecords))
			{
				result = queryRunner.Execute(qmd);
			}
			return result;
		}


		/// <summary>
		/// Retrieves the row with PK = categorieRaportID
		/// </summary>
		/// <param name="categorieRaportID">the PK value for searching</param>
		/// <returns>Returns a CategorieRaportQueryDataRow object with result</returns>
		public CategorieRaportQueryDataRow GetCategorieRaportById (Int32 categorieRaportID)
		{
			CategorieRaportQueryMetadata qmd = new CategorieRaportQueryMetadata();			
			CategorieRaportQueryDataRow dataRow = null;
			CategorieRaportSQLStatement sqlStatement = 
				CategorieRaportSQLStatementFactory.GetSelectStatement();
			QueryRunner queryRunner = 
				new QueryRunner(sqlStatement.GetCategorieRaportById, null);
			IDataReader dataReader = null;
			try
			{
				queryRunner.SetParameter(
					qmd[CategorieRaportQueryMetadata.IdPK].ColumnName, categorieRaportID);
				dataReader = queryRunner.Execute();
				// Ordinals are resolved before Read, so a missing column fails even when there are
				// no rows.
				int indexIdPK = dataReader.GetOrdinal(
					qmd[CategorieRaportQueryMetadata.IdPK].ColumnName);
				int indexNumeCategorie = dataReader.GetOrdinal(
					qmd[CategorieRaportQueryMetadata.NumeCategorie].ColumnName);
				if (dataReader.Read())
				{
					dataRow = new CategorieRaportQueryDataRow();
					dataRow.IdPK = dataReader.GetInt32(indexIdPK);
					dataRow.NumeCategorie = dataReader.GetString(indexNumeCategorie);
				}
				else 
				{
					// An absent id raises DALRecordNotFound instead of returning null.
					throw new DALRecordNotFound(
						"Inregistrarea nu a fost gasita in baza de date, tabela CategorieRaport.");						
				}
			}
			finally
			{					
				if (queryRunner != null)
					queryRunner.Dispose();
			}
			return dataRow;
		}
		/// <summary>
		/// Retrieves the row from CategorieRaport table with unique column value = numeCategorie
		/// </summary>
		/// <param name="numeCategorie">the uniquie column value of the row</param>
		/// <returns>Returns a CategorieRaportQueryDataRow object with result</returns>
		public CategorieRaportQueryDataRow GetCategorieRaportByNumeCategorie (String numeCategorie)
		{
			CategorieRaportQueryMetadata qmd = new CategorieRaportQueryMetadata();			
			CategorieRaportQueryDataRow dataRow = null;
			CategorieRaportSQLStatement sqlStatement = 
				CategorieRaportSQLStatementFactory.GetSelectStatement();
			QueryRunner queryRunner = 
				new QueryRunner(sqlStatement.GetCategorieRaportByNumeCategorie, null);
			IDataReader dataReader = null;
			try
			{
				queryRunner.SetParameter(
					qmd[CategorieRaportQueryMetadata.NumeCategorie].ColumnName, numeCategorie);
				dataReader = queryRunner.Execute();
				int indexIdPK = dataReader.GetOrdinal(
					qmd[CategorieRaportQueryMetadata.IdPK].ColumnName);
				int indexNumeCategorie = dataReader.GetOrdinal(
					qmd[CategorieRaportQueryMetadata.NumeCategorie].ColumnName);
				if (dataReader.Read())
				{
					dataRow = new CategorieRaportQueryDataRow();
					dataRow.IdPK = dataReader.GetInt32(indexIdPK);
					dataRow.NumeCategorie = dataReader.GetString(indexNumeCategorie);
				}
				else
				{
					// A missing name is reported as not found, the same way as a missing id.
					throw new DALRecordNotFound(
						"Inregistrarea nu a fost gasita in baza de date, tabela CategorieRaport.");						
				}
			}
			finally
			{					
				if (queryRunner != null)
					queryRunner.Dispose();
			}
			return dataRow;
		}
		
	}
}
