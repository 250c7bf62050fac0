/*
 * Builds the Oracle SELECT statements for generated reports. Each property creates a fresh
 * RaportGeneratQueryMetadata, takes the quoted column list from GetFieldList and the quoted view
 * name, and adds a condition whose bind variables are named after the compared columns. One
 * ParameterDefinition is passed per bind variable, in the order they appear. Values must therefore
 * be bound under exactly those column names.
 */
using System;
using System.Data.OracleClient;

using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.DataAccess.SQLStatements;
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.Oracle
{
	/// <summary>
	/// Oracle definitions of the generated-report queries; every statement reads all the metadata
	/// columns from the generated-report view, and the bind variables are named after their columns.
	/// </summary>
	public class RaportGeneratSQLStatementOracle : RaportGeneratSQLStatement
	{
		public RaportGeneratSQLStatementOracle()
		{
		}

		/// <summary>
		/// Lists every column of the view, each quoted, so the metadata names must match the view's
		/// case exactly.
		/// </summary>
		private static string GetFieldList(RaportGeneratQueryMetadata queryMetadata)
		{
			// There are fifteen placeholders, 0 to 14, one per column. An argument without a
			// placeholder is silently left out, and a placeholder without an argument makes
			// String.Format throw, so the two must change together.
			return String.Format(
				"\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\",\"{11}\",\"{12}\",\"{13}\",\"{14}\"",
				queryMetadata[RaportGeneratQueryMetadata.IdPK].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.IdRaport].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.IdCategorieRaport].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.NumeCategorie].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.NumeRaport].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.Description].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.Titlu].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.IdUser].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.UserName].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.IdSite].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.NumeSite].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.DataStartGenerare].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.Stare].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.Setari].ColumnName,
				queryMetadata[RaportGeneratQueryMetadata.NumeFisier].ColumnName);
		}

		#region QueryStatements
		public override QueryStatement GetAllRaportGenerat
		{
			get
			{
				// There is no condition and no parameter, so every row of the view is returned.
				// The fourth and fifth arguments are both empty.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					GetFieldList(new RaportGeneratQueryMetadata()),
					String.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName),
					String.Empty,
					String.Empty);
			}
		}

		public override QueryStatement GetRaportGeneratById
		{
			get
			{
				RaportGeneratQueryMetadata queryMetadata = new RaportGeneratQueryMetadata();

				// For a column named C the condition reads "C"=:C, quoted on the left and bound on
				// the right. The single ParameterDefinition uses OracleType.Number for the integer
				// id.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					GetFieldList(queryMetadata),
					String.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName),
					String.Format("\"{0}\"=:{0}", queryMetadata[RaportGeneratQueryMetadata.IdPK].ColumnName),
					String.Empty,
					new ParameterDefinition(queryMetadata[RaportGeneratQueryMetadata.IdPK].ColumnName, OracleType.Number));
			}
		}

		public override QueryStatement GetAllRaportGeneratFromCategory
		{
			get
			{
				RaportGeneratQueryMetadata queryMetadata = new RaportGeneratQueryMetadata();

				// Filters on the category id with the same "C"=:C pattern and a Number parameter,
				// so it returns every generated report in that category.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					GetFieldList(queryMetadata),
					String.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName),
					String.Format("\"{0}\"=:{0}", queryMetadata[RaportGeneratQueryMetadata.IdCategorieRaport].ColumnName),
					String.Empty,
					new ParameterDefinition(queryMetadata[RaportGeneratQueryMetadata.IdCategorieRaport].ColumnName, OracleType.Number));
			}
		}

		public override QueryStatement GetRaportGeneratByIdRaportAndDate
		{
			get
			{
				RaportGeneratQueryMetadata queryMetadata = new RaportGeneratQueryMetadata();

				// The two conditions are joined with AND, and the date is compared for equality,
				// so only rows whose start time equals the bound value exactly are returned. The
				// parameters follow the placeholder order: IdRaport as Number, then
				// DataStartGenerare as DateTime.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					GetFieldList(queryMetadata),
					String.Format("\"{0}\"", RaportGeneratQueryMetadata.ViewName),
					String.Format(
					"\"{0}\"=:{0} AND \"{1}\"=:{1}",
					queryMetadata[RaportGeneratQueryMetadata.IdRaport].ColumnName,
					queryMetadata[RaportGeneratQueryMetadata.DataStartGenerare].ColumnName),
					String.Empty,
					new ParameterDefinition(queryMetadata[RaportGeneratQueryMetadata.IdRaport].ColumnName, OracleType.Number),
					new ParameterDefinition(queryMetadata[RaportGeneratQueryMetadata.DataStartGenerare].ColumnName, OracleType.DateTime));
			}
		}
		#endregion
	}
}
