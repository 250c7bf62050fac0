using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_AlertaFull view (the alerts as the dispatcher loads them; the V_Alerta members
	/// plus the next run date and the recipients' e-mail addresses). They are filled in code; each
	/// static field holds a member name, which is also the column name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class AlertaFullQueryMetadata : AlertaQueryMetadata
	{
		public static readonly string NextRunDate = "NextRunDate";
		public static readonly string DestinationEmails = "DestinationEmails";
		public new static readonly string ViewName = "V_AlertaFull";
		/// <summary>
		/// The view of the scheduled alerts whose run was missed; it has the columns of ViewName.
		/// </summary>
		public static readonly string MissedAlertsViewName = "V_AlertaMissed";

		public AlertaFullQueryMetadata()
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(NextRunDate, "NextRunDate", NextRunDate, true, DataType.DateTime, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(DestinationEmails, "DestinationEmails", DestinationEmails, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.TableName2 = ViewName;
		}
	}
}
