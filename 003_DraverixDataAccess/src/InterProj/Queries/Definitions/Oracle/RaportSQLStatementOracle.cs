/*
 * Supplies the Oracle form of each RaportSQLStatement query as a QueryStatement. Every getter
 * creates a fresh metadata object, reads column names from it by key, and wraps each name and the
 * view name in double quotes, which makes Oracle match them exactly as spelled. Filters use Oracle
 * bind placeholders of the form :name, where the name equals the column name. Each placeholder is
 * paired with a ParameterDefinition of that name and an OracleType. Nothing is cached, so every
 * read of a property builds and returns a new statement.
 */
using System;

using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.DataAccess.SQLStatements;
using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.InterProj.Queries.Definitions.Oracle
{
	public class RaportSQLStatementOracle : RaportSQLStatement
	{
		public RaportSQLStatementOracle()
		{
		}

		#region QueryStatements
		public override QueryStatement GetAllRaport
		{
			get
			{
				RaportQueryMetadata queryMetadata = new RaportQueryMetadata();

				// Arguments run as select type, quoted column list, quoted view, filter, ordering
				// and then parameter definitions; here both filter and ordering are empty, so no
				// bind parameters are passed.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					String.Format(
					"\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName,
					queryMetadata[RaportQueryMetadata.Nume].ColumnName,
					queryMetadata[RaportQueryMetadata.Description].ColumnName,
					queryMetadata[RaportQueryMetadata.Text].ColumnName,
					queryMetadata[RaportQueryMetadata.IdCategorieRaport].ColumnName,
					queryMetadata[RaportQueryMetadata.NumeCategorie].ColumnName,
					queryMetadata[RaportQueryMetadata.IdRaportParent].ColumnName),
					String.Format(
					"\"{0}\"",
					RaportQueryMetadata.ViewName),
					String.Empty,
					String.Empty);
			}
		}

		public override QueryStatement GetRaportById
		{
			get
			{
				RaportQueryMetadata queryMetadata = new RaportQueryMetadata();

				// The filter format repeats {0}, so a key column named X yields "X"=:X, a quoted
				// column compared with a bind variable of the same name; the ParameterDefinition
				// carries that same name so the value binds to it, typed as Number.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					String.Format(
					"\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName,
					queryMetadata[RaportQueryMetadata.Nume].ColumnName,
					queryMetadata[RaportQueryMetadata.Description].ColumnName,
					queryMetadata[RaportQueryMetadata.Text].ColumnName,
					queryMetadata[RaportQueryMetadata.IdCategorieRaport].ColumnName,
					queryMetadata[RaportQueryMetadata.NumeCategorie].ColumnName,
					queryMetadata[RaportQueryMetadata.IdRaportParent].ColumnName),
					String.Format(
					"\"{0}\"",
					RaportQueryMetadata.ViewName),
					String.Format(
					"\"{0}\"=:{0}",
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName),
					String.Empty,
					new ParameterDefinition(
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName,
					System.Data.OracleClient.OracleType.Number));
			}
		}

		/// <summary>
		/// Filters by parent id and orders by IdRaport descending, so the highest id comes first;
		/// NoRecords 1 makes the helper keep only that first row through ROWNUM.
		/// </summary>
		public override QueryStatement GetRaportByIdParent
		{
			get
			{
				RaportQueryMetadata queryMetadata = new RaportQueryMetadata();

				// The ordering column is a fixed literal rather than a metadata lookup, so
				// renaming the key column in metadata leaves this text unchanged.
				QueryStatement statement = new QueryStatement(
					QueryStatement.SelectType.Select,
					String.Format(
					"\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName,
					queryMetadata[RaportQueryMetadata.Nume].ColumnName,
					queryMetadata[RaportQueryMetadata.Description].ColumnName,
					queryMetadata[RaportQueryMetadata.Text].ColumnName,
					queryMetadata[RaportQueryMetadata.IdCategorieRaport].ColumnName,
					queryMetadata[RaportQueryMetadata.NumeCategorie].ColumnName,
					queryMetadata[RaportQueryMetadata.IdRaportParent].ColumnName),
					String.Format(
					"\"{0}\"",
					RaportQueryMetadata.ViewName),
					String.Format(
					"\"{0}\"=:{0}",
					queryMetadata[RaportQueryMetadata.IdRaportParent].ColumnName),
					"IdRaport DESC",
					new ParameterDefinition(
					queryMetadata[RaportQueryMetadata.IdRaportParent].ColumnName,
					System.Data.OracleClient.OracleType.Number));
				// Set on the fresh object this getter returns, so the one-row limit applies only
				// to this statement and not to any other.
				statement.NoRecords = 1;
				return statement;
			}
		}

		public override QueryStatement GetAllRaportFromCategory
		{
			get
			{
				RaportQueryMetadata queryMetadata = new RaportQueryMetadata();

				// Same shape as GetRaportById, but the filter and its Number parameter use the
				// category id column, so the statement can return many rows.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					String.Format(
					"\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName,
					queryMetadata[RaportQueryMetadata.Nume].ColumnName,
					queryMetadata[RaportQueryMetadata.Description].ColumnName,
					queryMetadata[RaportQueryMetadata.Text].ColumnName,
					queryMetadata[RaportQueryMetadata.IdCategorieRaport].ColumnName,
					queryMetadata[RaportQueryMetadata.NumeCategorie].ColumnName,
					queryMetadata[RaportQueryMetadata.IdRaportParent].ColumnName),
					String.Format(
					"\"{0}\"",
					RaportQueryMetadata.ViewName),
					String.Format(
					"\"{0}\"=:{0}",
					queryMetadata[RaportQueryMetadata.IdCategorieRaport].ColumnName),
					String.Empty,
					new ParameterDefinition(
					queryMetadata[RaportQueryMetadata.IdCategorieRaport].ColumnName,
					System.Data.OracleClient.OracleType.Number));
			}
		}

		public override QueryStatement GetAllRaportFromNumeRaportAndCategory
		{
			get
			{
				// Uses a separate metadata class with its own view and only four columns, not the
				// seven read by the other queries.
				RaportRestraintQueryMetadata queryMetadata = new RaportRestraintQueryMetadata();
				// With name column N and category column C the filter is "N"=:N AND "C"=:C, so
				// both must match; the definitions follow that placeholder order, binding the name
				// as NVarChar and the category id as Number.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					string.Format(
					"\"{0}\",\"{1}\",\"{2}\",\"{3}\"",
					queryMetadata[RaportRestraintQueryMetadata.IdPK].ColumnName,
					queryMetadata[RaportRestraintQueryMetadata.Nume].ColumnName,
					queryMetadata[RaportRestraintQueryMetadata.IdCategorieRaport].ColumnName,
					queryMetadata[RaportRestraintQueryMetadata.NumeCategorie].ColumnName),
					String.Format(
					"\"{0}\"",
					RaportRestraintQueryMetadata.ViewName),
					string.Format(
					"\"{0}\"=:{0} AND \"{1}\"=:{1}",
					queryMetadata[RaportRestraintQueryMetadata.Nume].ColumnName,
					queryMetadata[RaportRestraintQueryMetadata.IdCategorieRaport].ColumnName),
					string.Empty,
					new ParameterDefinition(queryMetadata[RaportRestraintQueryMetadata.Nume].ColumnName, System.Data.OracleClient.OracleType.NVarChar),
					new ParameterDefinition(queryMetadata[RaportRestraintQueryMetadata.IdCategorieRaport].ColumnName, System.Data.OracleClient.OracleType.Number));
			}
		}

		public override QueryStatement GetAllRaportWithTextNotNull
		{
			get
			{
				RaportQueryMetadata queryMetadata = new RaportQueryMetadata();
				// IS NOT NULL needs no bind value, so no ParameterDefinition follows the empty
				// ordering argument.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					String.Format(
					"\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName,
					queryMetadata[RaportQueryMetadata.Nume].ColumnName,
					queryMetadata[RaportQueryMetadata.Description].ColumnName,
					queryMetadata[RaportQueryMetadata.Text].ColumnName,
					queryMetadata[RaportQueryMetadata.IdCategorieRaport].ColumnName,
					queryMetadata[RaportQueryMetadata.NumeCategorie].ColumnName,
					queryMetadata[RaportQueryMetadata.IdRaportParent].ColumnName),
					String.Format(
					"\"{0}\"",
					RaportQueryMetadata.ViewName),
					String.Format(
					"\"{0}\" IS NOT NULL",
					queryMetadata[RaportQueryMetadata.Text].ColumnName),
					String.Empty);
			}
		}

		public override QueryStatement GetMaxId
		{
			get
			{
				RaportQueryMetadata queryMetadata= new RaportQueryMetadata();
				// The select list is the aggregate MAX over the key column, so the query returns
				// one row with one value, which is NULL when the view has no rows.
				return new QueryStatement(
					QueryStatement.SelectType.Select,
					String.Format(
					"MAX (\"{0}\")",
					queryMetadata[RaportQueryMetadata.IdPK].ColumnName),
					String.Format(
					"\"{0}\"",
					RaportQueryMetadata.ViewName),
					String.Empty,
					String.Empty);
			}
		}
		#endregion
	}
}
