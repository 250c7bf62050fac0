/*
 * Describes the RaportGenerat table: the constructor registers ten member definitions, each tying
 * a member name to its column and data type, and then takes IdPK as the primary key.
 */
using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Tables.Metadata
{
	/// <summary>
	/// Columns of the RaportGenerat table. The member names are the field flag names of
	/// RaportGeneratData, which the flags parser and the commands look up.
	/// </summary>
	[Serializable]
	public class RaportGeneratMetadata : TableMetadata
	{
		public RaportGeneratMetadata()
		{
			this.TableName = "RaportGenerat";
			this.MemberDefinitions.Add(new TableMemberDefinition("IdPK", "IdRaportGenerat", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdRaport", "IdRaport", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("Titlu", "sTitlu", DataType.VarWString));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdUser", "IdUser", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("IdSite", "IdSite", DataType.Int));
			this.MemberDefinitions.Add(new TableMemberDefinition("DataStartGenerare", "dDataStartGenerare", DataType.DateTime));
			// Stare is stored as TinyInt, matching the byte Stare field of
			// RaportGeneratQueryDataRow.
			this.MemberDefinitions.Add(new TableMemberDefinition("Stare", "nStare", DataType.TinyInt));
			this.MemberDefinitions.Add(new TableMemberDefinition("NumeFisier", "sNumeFisier", DataType.VarWString));
			// Setari is a Blob, held as a byte array in the query row. RuntimeXML, the next
			// column, has no field in that row.
			this.MemberDefinitions.Add(new TableMemberDefinition("Setari", "Setari", DataType.Blob));
			this.MemberDefinitions.Add(new TableMemberDefinition("RuntimeXML", "sRuntimeXML", DataType.VarWString));
			// The key is looked up by member name, so IdPK must already be registered.
			this.PrimaryKey = this.MemberDefinitions["IdPK"];
		}
	}
}
