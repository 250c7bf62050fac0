using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// A fired alert in a user's alert inbox, as read from V_AlertaInstanta.
	/// </summary>
	[Serializable]
	public class AlertaInstantaQueryDataRow
	{
		public int IdPK;
		public int IdAlerta;
		public string Nume;
		public string Text;
		public int IdUser;
		public DateTime Data;
		public string sData;
		public bool HasFiltru;
	}
}
