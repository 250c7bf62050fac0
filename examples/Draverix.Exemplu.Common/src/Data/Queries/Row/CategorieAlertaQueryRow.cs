using System;
using NullableTypes;
using Draverix.Common.Data;

namespace Draverix.Exemplu.Common.Data.Queries.Row
{
	/// <summary>
	/// One row of the view V_AlertaCategorie, as the entity CategorieAlerta holds it; the field names
	/// are the member names of CategorieAlertaQueryMetadata.
	/// </summary>
	[Serializable]
	public class CategorieAlertaQueryRow : QueryRow
	{
		public NullableString Nume;
	}
}
