using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// The method behind an operation: Method is "Interface.Method", and ForAlerts tells whether the
	/// operation can fire alerts.
	/// </summary>
	[Serializable]
	public class POperationMethodQueryRow
	{
		public int IdOperation;
		public string Method;
		public string Assembly;
		public bool ForAlerts;
	}
}
