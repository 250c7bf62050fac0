/*
 * Maps the columns of the V_RaportGenerat view, keyed by IdRaportGenerat, to members named after
 * the static fields. Each call pairs a member name with its view column and a data type; many
 * names match their column, but several drop a type prefix the column has, such as Titlu from
 * sTitlu, Stare from nStare and NumeFisier from sNumeFisier.
 */
using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_RaportGenerat view (generated reports with their report, category, user and
	/// site). They are filled in code; each static field holds a member name, which is also the column
	/// name in the GenericDataTable.
	/// </summary>
	[Serializable]
	public class RaportGeneratQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string IdRaport = "IdRaport";
		public static readonly string IdCategorieRaport = "IdCategorieRaport";
		public static readonly string NumeCategorie = "NumeCategorie";
		public static readonly string NumeRaport = "NumeRaport";
		public static readonly string Description = "Description";
		public static readonly string Titlu = "Titlu";
		public static readonly string IdUser = "IdUser";
		public static readonly string UserName = "UserName";
		public static readonly string IdSite = "IdSite";
		public static readonly string NumeSite = "NumeSite";
		public static readonly string DataStartGenerare = "DataStartGenerare";
		public static readonly string Stare = "Stare";
		public static readonly string Setari = "Setari";
		public static readonly string NumeFisier = "NumeFisier";
		public static readonly string ViewName = "V_RaportGenerat";

		public RaportGeneratQueryMetadata() : base(false)
		{
			// IdPK is the member name only; the view column behind it is IdRaportGenerat.
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdRaportGenerat", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdRaport, "IdRaport", IdRaport, true, DataType.Int, FilterDefinition.NotSupported));
			// These category members use the same member names as RaportQueryMetadata, so code can
			// read IdCategorieRaport and NumeCategorie by one name from either view's rows.
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdCategorieRaport, "IdCategorieRaport", IdCategorieRaport, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeCategorie, "NumeCategorie", NumeCategorie, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeRaport, "NumeRaport", NumeRaport, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Description, "Description", Description, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Titlu, "sTitlu", Titlu, true, DataType.VarWString, FilterDefinition.NotSupported));
			// Each id here, IdUser and IdSite, comes with a name column from the same view,
			// UserName and NumeSite.
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdUser, "IdUser", IdUser, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(UserName, "UserName", UserName, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdSite, "IdSite", IdSite, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeSite, "NumeSite", NumeSite, true, DataType.VarWString, FilterDefinition.NotSupported));
			// DataStartGenerare is the only DateTime member and comes from the prefixed column
			// dDataStartGenerare.
			this.MemberDefinitions.Add(new QueryMemberDefinition(DataStartGenerare, "dDataStartGenerare", DataStartGenerare, true, DataType.DateTime, FilterDefinition.NotSupported));
			// Stare is declared TinyInt, the only member of that type here, while every id is an
			// Int.
			this.MemberDefinitions.Add(new QueryMemberDefinition(Stare, "nStare", Stare, true, DataType.TinyInt, FilterDefinition.NotSupported));
			// Setari is the only Blob member: it holds binary data, not text, and its column keeps
			// the same name.
			this.MemberDefinitions.Add(new QueryMemberDefinition(Setari, "Setari", Setari, true, DataType.Blob, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeFisier, "sNumeFisier", NumeFisier, true, DataType.VarWString, FilterDefinition.NotSupported));
			// The key is looked up by member name after all members are added; a lookup before the
			// IdPK line would find nothing to set.
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
