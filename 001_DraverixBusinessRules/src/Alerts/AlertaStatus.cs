using System;

namespace Draverix.BusinessRules.Alerts
{
	/// <summary>
	/// The steps of sending an alert that have succeeded; Alerta.SendAlert starts from Error and
	/// OR-s on Saved and Sent as each step is done.
	/// </summary>
	[Flags]
	public enum AlertaStatus
	{
		/// <summary>
		/// No step has succeeded yet.
		/// </summary>
		Error = 0,
		/// <summary>
		/// The alert instance was stored in the database.
		/// </summary>
		Saved = 1,
		/// <summary>
		/// The alert was e-mailed.
		/// </summary>
		Sent = 2
	}
}
