using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the Raport table. The member names are the field flag names of RaportData, which the
	/// flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class RaportMetadata : TableMetadata
	{
		public RaportMetadata()
		{
			this.TableName = "Raport";
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdRaport", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Nume", "sNume", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("Description", "sDescription", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("Text", "sText", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdCategorieRaport", "IdCategorieRaport", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdRaportParent", "IdRaportParent", DataType.Int));
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
