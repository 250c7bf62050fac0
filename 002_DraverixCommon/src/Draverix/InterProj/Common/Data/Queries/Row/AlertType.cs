using System;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// What firing an alert does; the bits are independent, so both may be set, or neither.
	/// </summary>
	[Flags]
	public enum AlertType
	{
		/// <summary>
		/// Stores the alert in the alert inbox.
		/// </summary>
		SaveInDB = 1,
		/// <summary>
		/// E-mails the alert to its recipients.
		/// </summary>
		SendEmail = 2
	}
}
