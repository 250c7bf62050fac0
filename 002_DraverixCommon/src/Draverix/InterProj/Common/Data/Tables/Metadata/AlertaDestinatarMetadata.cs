using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the AlertaDestinatar table. The member names are the field flag names of
	/// AlertaDestinatarData, which the flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class AlertaDestinatarMetadata : TableMetadata
	{
		/// <summary>
		/// One bit per field of AlertaDestinatarData, in column order.
		/// </summary>
		[Flags]
		public enum FieldNames
		{
			IdPK = 1,
			IdAlerta = 2,
			IdUserOrGroup = 4
		}

		public AlertaDestinatarMetadata()
		{
			this.TableName = "AlertaDestinatar";
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdAlertaDestinatar", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdAlerta", "IdAlerta", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdUserOrGroup", "IdUserOrGroup", DataType.Int));
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
