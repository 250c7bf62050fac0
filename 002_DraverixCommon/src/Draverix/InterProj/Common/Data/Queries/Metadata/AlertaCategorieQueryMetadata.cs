using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_AlertaCategorie view (alert categories). They are filled in code; each static
	/// field holds a member name, which is also the column name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class AlertaCategorieQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string Nume = "Nume";
		public static readonly string ViewName = "V_AlertaCategorie";

		public AlertaCategorieQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdAlertaCategorie", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Nume, "sNume", Nume, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
