using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// An alert as the alert screens read it from V_Alerta or from the Alerta table.
	/// </summary>
	[Serializable]
	public class AlertaQueryDataRow
	{
		public int IdPK;
		public string Nume;
		public AlertType Tip;
		public int Autor;
		public string Text;
		public int IdPEntity;
		public string NumeEntitate;
		public int IdPOperation;
		public string NumeOperatie;
		public bool HasFiltru;
		public int IdFiltru;
		public string NumeFiltru;
		public string Filtru;
		public int MinutesInterval;
		public DateTime StartDate;
		public string FullAssemblyName;
		public string FullTypeName;
	}
}
