using Draverix.Common.Data;
using Draverix.InterProj.Common.Data.Queries.Row;

namespace Draverix.BusinessRules.Alerts
{
	/// <summary>
	/// One alert about to be sent: its definition, the text to send and, for alerts bound to an
	/// operation, the call that fired it.
	/// </summary>
	public class AlertInfo
	{
		private string text;
		private FullAlertaRow row;
		private MethodInfo methodInfo;
		private Entity entity;
		private int entityId;
		private bool cancelAlert;

		public AlertInfo(string text, FullAlertaRow row)
			: this(text, row, null)
		{
		}

		public AlertInfo(string text, FullAlertaRow row, MethodInfo methodInfo)
			: this(text, row, methodInfo, null, 0)
		{
		}

		public AlertInfo(string text, FullAlertaRow row, MethodInfo methodInfo, Entity entity, int entityId)
		{
			this.text = text;
			this.row = row;
			this.methodInfo = methodInfo;
			this.entity = entity;
			this.entityId = entityId;
		}

		/// <summary>
		/// The alert definition.
		/// </summary>
		public FullAlertaRow Row
		{
			get
			{
				return this.row;
			}
		}

		/// <summary>
		/// The text that is stored and e-mailed.
		/// </summary>
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		/// <summary>
		/// The call that fired the alert; null for timed alerts.
		/// </summary>
		public MethodInfo MethodInfo
		{
			get
			{
				return this.methodInfo;
			}
		}

		/// <summary>
		/// The entity sent with the call, if any.
		/// </summary>
		public Entity Entity
		{
			get
			{
				return this.entity;
			}
		}

		/// <summary>
		/// The entity id sent with the call; 0 when none.
		/// </summary>
		public int EntityId
		{
			get
			{
				return this.entityId;
			}
		}

		/// <summary>
		/// Set by IAlertaEvents.OnAlertaFiring to stop the alert from being stored or sent.
		/// </summary>
		public bool CancelAlert
		{
			get
			{
				return this.cancelAlert;
			}
			set
			{
				this.cancelAlert = value;
			}
		}
	}
}
