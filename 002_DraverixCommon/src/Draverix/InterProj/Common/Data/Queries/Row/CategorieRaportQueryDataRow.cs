using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// A report category, as read from V_CategorieRaport.
	/// </summary>
	[Serializable]
	public class CategorieRaportQueryDataRow
	{
		public int IdPK;
		public string NumeCategorie;
	}
}
