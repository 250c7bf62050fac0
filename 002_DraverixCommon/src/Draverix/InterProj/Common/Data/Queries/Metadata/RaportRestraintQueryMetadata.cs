using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_Raport view (report names per category, for the check that a name is not used
	/// twice in one category). They are filled in code; each static field holds a member name, which is
	/// also the column name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class RaportRestraintQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string Nume = "Nume";
		public static readonly string IdCategorieRaport = "IdCategorieRaport";
		public static readonly string NumeCategorie = "NumeCategorie";
		public static readonly string ViewName = "V_Raport";

		public RaportRestraintQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdRaport", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Nume, "sNume", Nume, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdCategorieRaport, "IdCategorieRaport", IdCategorieRaport, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeCategorie, "NumeCategorie", NumeCategorie, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
