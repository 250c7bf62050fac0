/*
 * Maps the two members of an alert category to columns: IdPK to IdAlertaCategorie, which is the
 * primary key, and Nume to sNume, with 100 given for the string column. TableName holds the table
 * name AlertaCategorie and TableName2 the view V_AlertaCategorie.
 */
using System;
using Draverix.Common.Data;

namespace Draverix.Exemplu.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Columns of the view V_AlertaCategorie (the categories of alerts), which CategorieAlertaQuery
	/// reads.
	/// </summary>
	[Serializable]
	public class CategorieAlertaQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string Nume = "Nume";

		public CategorieAlertaQueryMetadata() : base(false)
		{
			this.TableName = "AlertaCategorie";
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdAlertaCategorie", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Nume, "sNume", Nume, true, DataType.VarWString, FilterDefinition.NotSupported, false, 100, 0, 0));
			// The indexer lookup finds IdPK only because it was added above.
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			this.TableName2 = "V_AlertaCategorie";
		}
	}
}
