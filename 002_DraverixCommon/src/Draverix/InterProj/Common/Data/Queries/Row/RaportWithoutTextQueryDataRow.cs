using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// A report definition with its category, without the report text.
	/// </summary>
	[Serializable]
	public class RaportWithoutTextQueryDataRow
	{
		public int IdPK;
		public string Nume;
		public string Description;
		public int IdCategorieRaport;
		public string NumeCategorie;
		public int IdRaportParent;
	}
}
