using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// A recipient of an alert, as read from V_AlertaDestinatar.
	/// </summary>
	[Serializable]
	public class AlertaDestinatarQueryDataRow
	{
		public int IdPK;
		public int IdAlerta;
		public int IdUserOrGroup;
		public string NumeUserOrGroup;
		public bool HasFiltru;
	}
}
