using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_EntityOperation view (the operations of each entity). They are filled in code;
	/// each static field holds a member name, which is also the column name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class POperationQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string Name = "Name";
		public static readonly string IdPEntity = "IdPEntity";
		public static readonly string ViewName = "V_EntityOperation";

		public POperationQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdPOperation", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Name, "sName", Name, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPEntity, "IdPEntity", IdPEntity, true, DataType.Int, FilterDefinition.NotSupported));
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
