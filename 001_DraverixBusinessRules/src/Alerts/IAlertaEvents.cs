using System;

using Draverix.InterProj.Common.Data.Queries.Row;

namespace Draverix.BusinessRules.Alerts
{
	/// <summary>
	/// Hooks of one alert, loaded by Alerta.SendAlert from the alert's FullAssemblyName and
	/// FullTypeName.
	/// </summary>
	public interface IAlertaEvents
	{
		/// <summary>
		/// Called before the alert is stored or sent; setting alertInfo.CancelAlert stops it.
		/// </summary>
		void OnAlertaFiring(AlertInfo alertInfo);

		/// <summary>
		/// Called after every enabled step succeeded.
		/// </summary>
		void OnAlertaFired(string text, FullAlertaRow alertRow);

		/// <summary>
		/// Called when a step failed; status tells which steps were already done.
		/// </summary>
		void OnAlertaError(AlertaStatus status, Exception exception);
	}
}
