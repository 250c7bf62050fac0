/*
 * Describes the Alerta table to the generic data layer. The constructor names the table and
 * registers thirteen definitions, each tying a member name to its database column and data type,
 * then picks the primary key from those definitions. A data class's field flags are matched to the
 * member names, while the column name is what goes into SQL. Several columns differ from their
 * member names, so SQL must be built from the column name.
 */
using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the Alerta table. The member names are the field flag names of AlertaData, which the
	/// flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class AlertaMetadata : TableMetadata
	{
		public AlertaMetadata()
		{
			this.TableName = "Alerta";
			// Member IdPK maps to column IdAlerta, the same column name that the AlertaDestinatar
			// and AlertaInstanta definitions use for their alert reference.
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdAlerta", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Nume", "sNume", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("Tip", "nTip", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Autor", "Autor", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Text", "sText", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPOperation", "IdPOperation", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdFiltru", "IdFiltru", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("MinutesInterval", "nMinutesInterval", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("StartDate", "dStartDate", DataType.DateTime));
			this.MemberDefinitions.Add(new TableMemberDefinition("FullTypeName", "sFullTypeName", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("FullAssemblyName", "sFullAssemblyName", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("ParametersXML", "sParametersXML", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdAlertaCategorie", "IdAlertaCategorie", DataType.Int));
			// The key is looked up by member name, so this line only works after IdPK has been
			// added above.
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
