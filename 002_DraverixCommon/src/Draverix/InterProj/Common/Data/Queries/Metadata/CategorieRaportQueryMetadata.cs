using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_CategorieRaport view (report categories). They are filled in code; each static
	/// field holds a member name, which is also the column name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class CategorieRaportQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string NumeCategorie = "NumeCategorie";
		public static readonly string ViewName = "V_CategorieRaport";

		public CategorieRaportQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdCategorieRaport", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeCategorie, "sNumeCategorie", NumeCategorie, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
