/*
 * Binds BaseQuery to a new CategorieAlertaQueryMetadata and turns each DataRow into a
 * CategorieAlertaQueryRow.
 */
using System;
using System.Data;
using NullableTypes;
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.Exemplu.Common.Data.Queries.Metadata;
using Draverix.Exemplu.Common.Data.Queries.Row;

namespace Draverix.Exemplu.DataAccess.Queries
{
	/// <summary>
	/// Reads the categories of alerts as CategorieAlertaQueryRow rows, for the entity CategorieAlerta.
	/// </summary>
	public class CategorieAlertaQuery : BaseQuery
	{
		public CategorieAlertaQuery() : base(new CategorieAlertaQueryMetadata())
		{
		}

		/// <summary>
		/// Reads columns by member name, IdPK and Nume, not by database column. Convert.ToString
		/// returns an empty string for DBNull, so a null name arrives as an empty NullableString.
		/// </summary>
		protected override QueryRow Transform(DataRow currentRow)
		{
			CategorieAlertaQueryRow row = new CategorieAlertaQueryRow();
			row.IdPK = new NullableInt32(Convert.ToInt32(currentRow[CategorieAlertaQueryMetadata.IdPK]));
			row.Nume = new NullableString(Convert.ToString(currentRow[CategorieAlertaQueryMetadata.Nume]));
			return row;
		}
	}
}
