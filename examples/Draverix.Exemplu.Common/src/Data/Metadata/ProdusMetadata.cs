/*
 * Describes the Produs table for the query and write layers: each member definition pairs a member
 * name with its database column and a data type, and none supports filters. IdPK is the primary
 * key, and TableName and TableName2 both hold Produs, the second through ViewName.
 */
using System;
using Draverix.Common.Data;

namespace Draverix.Exemplu.Common.Data.Metadata
{
	/// <summary>
	/// Columns of the Produs table, which the queries read and GenericDal writes. Each static field
	/// holds a member name, which is also the Produs property and the GenericDataTable column.
	/// </summary>
	[Serializable]
	public class ProdusMetadata : QueryMetadata
	{
		/// <summary>
		/// Each value equals its field's name, so these strings match the FieldNamesMask names that
		/// Produs.GetFlaggedFieldNames returns, such as Nume; Version has no mask bit.
		/// </summary>
		public static readonly string IdPK = "IdPK";
		public static readonly string Version = "Version";
		public static readonly string Nume = "Nume";
		public static readonly string Pret = "Pret";
		public static readonly string DataIntrare = "DataIntrare";
		public static readonly string IdCategorie = "IdCategorie";
		public static readonly string ViewName = "Produs";

		public ProdusMetadata() : base(false)
		{
			this.TableName = "Produs";
			// Member names differ from the database columns, for example IdPK maps to IdProdus and
			// Nume to sNume, and Produs reads its row by member name.
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdProdus", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Version, "nVersion", Version, false, DataType.Int, FilterDefinition.NotSupported));
			// Nume and Pret use the longer overload: 100 is given for the string column, and 18
			// and 2 for the decimal one.
			this.MemberDefinitions.Add(new QueryMemberDefinition(Nume, "sNume", Nume, true, DataType.VarWString, FilterDefinition.NotSupported, false, 100, 0, 0));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Pret, "nPret", Pret, true, DataType.Decimal, FilterDefinition.NotSupported, true, 0, 18, 2));
			this.MemberDefinitions.Add(new QueryMemberDefinition(DataIntrare, "dDataIntrare", DataIntrare, true, DataType.DateTime, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdCategorie, "IdCategorieProdus", IdCategorie, true, DataType.Int, FilterDefinition.NotSupported));
			// The indexer looks up the member name, so this must come after IdPK is added.
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = ViewName;
		}
	}
}
