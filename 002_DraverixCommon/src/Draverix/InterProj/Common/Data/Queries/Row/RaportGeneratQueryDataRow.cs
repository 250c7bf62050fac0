using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// A generated report with its report, category, user and site, as read from V_RaportGenerat.
	/// </summary>
	[Serializable]
	public class RaportGeneratQueryDataRow
	{
		public int IdPK;
		public int IdRaport;
		public int IdCategorieRaport;
		public string NumeCategorie;
		public string NumeRaport;
		public string Description;
		public string Titlu;
		public int IdUser;
		public string UserName;
		public int IdSite;
		public string NumeSite;
		public DateTime DataStartGenerare;
		public byte Stare;
		public byte[] Setari;
		public string NumeFisier;
	}
}
