using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_AlertaInstanta view (fired alerts per user (the alert inbox)). They are filled
	/// in code; each static field holds a member name, which is also the column name in the
	/// GenericDataTable. IdPK keys a stored alert for one of its recipients.
	/// </summary>
	[Serializable]
	public class AlertaInstantaQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string IdAlerta = "IdAlerta";
		public static readonly string Nume = "Nume";
		public static readonly string Text = "Text";
		public static readonly string IdUser = "IdUser";
		public static readonly string Data = "Data";
		public static readonly string sData = "sData";
		public static readonly string ViewName = "V_AlertaInstanta";

		public AlertaInstantaQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdAlertaInstantaDestinatar", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdAlerta, "IdAlerta", IdAlerta, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Nume, "sNumeAlerta", Nume, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Text, "sText", Text, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdUser, "IdUser", IdUser, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Data, "dData", Data, true, DataType.DateTime, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(sData, "sData", sData, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
