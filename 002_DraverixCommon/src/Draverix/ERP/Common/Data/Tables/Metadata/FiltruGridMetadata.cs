using System;
using Draverix.Common.Data;

namespace Draverix.ERP.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the FiltruGrid table. The member names are the field flag names of FiltruGridData,
	/// which the flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class FiltruGridMetadata : TableMetadata
	{
		public FiltruGridMetadata()
		{
			this.TableName = "FiltruGrid";
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdFiltruGrid", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("NumeGrid", "sNumeGrid", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("NumeFiltru", "sNumeFiltru", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("Tip", "nTip", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Filtru", "sFiltru", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdUser", "IdUser", DataType.Int));
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
