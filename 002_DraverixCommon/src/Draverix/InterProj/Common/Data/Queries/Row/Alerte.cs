using System;
using System.Data;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// Alerts with their recipients and operations, in the tables V_Alerta, V_AlertaDestinatar and
	/// V_EntityOperation; the tables are made by the data adapter that fills it.
	/// </summary>
	[Serializable]
	public class Alerte : DataSet
	{
	}
}
