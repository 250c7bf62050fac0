using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the CategorieRaport table. The member names are the field flag names of
	/// CategorieRaportData, which the flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class CategorieRaportMetadata : TableMetadata
	{
		public CategorieRaportMetadata()
		{
			this.TableName = "CategorieRaport";
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdCategorieRaport", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("NumeCategorie", "sNumeCategorie", DataType.VarWString));
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
