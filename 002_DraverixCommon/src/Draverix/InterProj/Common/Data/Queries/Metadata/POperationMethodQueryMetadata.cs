using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_EntityOperation view (the method behind each operation, named
	/// "Interface.Method", and whether it can fire alerts). They are filled in code; each static field
	/// holds a member name, which is also the column name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class POperationMethodQueryMetadata : QueryMetadata
	{
		public static readonly string IdPOperation = "IdPOperation";
		public static readonly string Method = "Method";
		public static readonly string Assembly = "Assembly";
		public static readonly string ForAlerts = "ForAlerts";
		public static readonly string ViewName = "V_EntityOperation";

		public POperationMethodQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPOperation, "IdPOperation", IdPOperation, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Method, "sFullMethodName", Method, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Assembly, "sAssembly", Assembly, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(ForAlerts, "bForAlerts", ForAlerts, true, DataType.Boolean, FilterDefinition.NotSupported));
			this.TableName2 = ViewName;
		}
	}
}
