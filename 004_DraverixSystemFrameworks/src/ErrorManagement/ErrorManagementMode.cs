using System;

namespace Draverix.SystemFrameworks.ErrorManagement
{
	/// <summary>
	/// Determines if the exception management block is on or off.
	/// </summary>
	public enum ErrorManagementMode
	{
		/// <summary>
		/// Exception Management is off.  Exceptions are only written to the event log.
		/// </summary>
		Off,
		/// <summary>
		/// Exceptions are logged to the log file.
		/// </summary>
		On
	}
}
