using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// A report definition with its category, as read from V_Raport.
	/// </summary>
	[Serializable]
	public class RaportQueryDataRow
	{
		public int IdPK;
		public string Nume;
		public string Description;
		public string Text;
		public int IdCategorieRaport;
		public string NumeCategorie;
		public int IdRaportParent;
		public bool Available;
	}
}
