using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the AlertaInstanta table. The member names are the field flag names of
	/// AlertaInstantaData, which the flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class AlertaInstantaMetadata : TableMetadata
	{
		public AlertaInstantaMetadata()
		{
			this.TableName = "AlertaInstanta";
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdAlertaInstanta", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdAlerta", "IdAlerta", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Text", "sText", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("Data", "dData", DataType.DateTime));
			this.MemberDefinitions.Add(new TableMemberDefinition("NumeAlerta", "sNumeAlerta", DataType.VarWString));
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
