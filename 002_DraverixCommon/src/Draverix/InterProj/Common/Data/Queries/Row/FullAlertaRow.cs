using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Row
{
	/// <summary>
	/// An alert as the dispatcher keeps it: its definition, operation, schedule, filter and the
	/// e-mail addresses of its recipients.
	/// </summary>
	[Serializable]
	public class FullAlertaRow
	{
		public int IdPK;
		public string Nume;
		public string Text;
		public AlertType Tip;
		public bool HasParameterXML;
		public string ParameterXML;
		public bool HasIdPOperation;
		public int IdPOperation;
		public string NumeOperatie;
		public int IdPEntity;
		public string NumeEntitate;
		public int MinutesInterval;
		public DateTime StartDate;
		/// <summary>
		/// The next run of a scheduled alert, in UTC.
		/// </summary>
		public DateTime NextRunDate;
		public string FullAssemblyName;
		public string FullTypeName;
		public bool HasFiltru;
		public int IdFiltru;
		public string NumeFiltru;
		/// <summary>
		/// The filter as Filter.Serialize wrote it.
		/// </summary>
		public string Filtru;
		/// <summary>
		/// Set for every alert of an operation when one of them is transactional; such alerts are
		/// sent on the caller's thread.
		/// </summary>
		public bool Transactional;
		/// <summary>
		/// Long-running alerts are sent through the low-priority queue.
		/// </summary>
		public bool LongRunning;

		private string destinationEmails;

		/// <summary>
		/// The recipients' e-mail addresses, as one string.
		/// </summary>
		public string DestinationEmailsString
		{
			get { return this.destinationEmails; }
		}

		public void SetDestinationEmailAsString(string destinationEmails)
		{
			this.destinationEmails = destinationEmails;
		}

		/// <summary>
		/// The alert's filter, read from Filtru on each call; null when the alert has none.
		/// </summary>
		public Filter FilterObject
		{
			get
			{
				if (!this.HasFiltru)
				{
					return null;
				}
				return Filter.Deserialize(this.Filtru);
			}
		}
	}
}
