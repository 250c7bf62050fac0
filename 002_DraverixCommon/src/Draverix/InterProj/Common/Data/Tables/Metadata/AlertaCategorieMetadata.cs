using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the AlertaCategorie table. The member names are the field flag names of
	/// AlertaCategorieData, which the flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class AlertaCategorieMetadata : TableMetadata
	{
		public AlertaCategorieMetadata()
		{
			this.TableName = "AlertaCategorie";
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdAlertaCategorie", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Nume", "sNume", DataType.VarWString));
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
