using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_AlertaDestinatar view (alert recipients). They are filled in code; each static
	/// field holds a member name, which is also the column name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class AlertaDestinatarQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string IdAlerta = "IdAlerta";
		public static readonly string IdUserOrGroup = "IdUserOrGroup";
		public static readonly string NumeUserOrGroup = "NumeUserOrGroup";
		public static readonly string ViewName = "V_AlertaDestinatar";

		public AlertaDestinatarQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdAlertaDestinatar", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdAlerta, "IdAlerta", IdAlerta, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdUserOrGroup, "IdUserOrGroup", IdUserOrGroup, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeUserOrGroup, "NumeUserOrGroup", NumeUserOrGroup, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
