/*
 * Maps the columns of the V_Alerta view to alert members: each call pairs a member name with its
 * view column, such as IdPK with IdAlerta, and gives it a data type. AlertaFullQueryMetadata
 * derives from this class, so its constructor runs after this one and appends NextRunDate and
 * DestinationEmails after every member added here.
 */
using System;
using Draverix.Common.Data;

namespace Draverix.InterProj.Common.Data.Queries.Metadata
{
	/// <summary>
	/// Members of the V_Alerta view (alerts with their operation, entity and filter). They are filled
	/// in code; each static field holds a member name, which is also the column name in the
	/// GenericDataTable.
	/// </summary>
	[Serializable]
	public class AlertaQueryMetadata : QueryMetadata
	{
		public static readonly string IdPK = "IdPK";
		public static readonly string Nume = "Nume";
		/// <summary>
		/// Tip is read from the integer column nTip; AlertaQueryDataRow and FullAlertaRow hold it
		/// as AlertType flags, so a stored 3 means the alert is both saved and e-mailed, and 0
		/// means neither.
		/// </summary>
		public static readonly string Tip = "Tip";
		public static readonly string Autor = "Autor";
		public static readonly string Text = "Text";
		public static readonly string IdPEntity = "IdPEntity";
		public static readonly string NumeEntitate = "NumeEntitate";
		public static readonly string IdPOperation = "IdPOperation";
		public static readonly string NumeOperatie = "NumeOperatie";
		/// <summary>
		/// IdFiltru, NumeFiltru and Filtru describe the alert's filter; Filtru carries the
		/// serialized text that FullAlertaRow.FilterObject turns back into a Filter.
		/// </summary>
		public static readonly string IdFiltru = "IdFiltru";
		public static readonly string NumeFiltru = "NumeFiltru";
		public static readonly string Filtru = "Filtru";
		public static readonly string MinutesInterval = "MinutesInterval";
		public static readonly string StartDate = "StartDate";
		/// <summary>
		/// FullAssemblyName and FullTypeName name the type whose IAlertaEvents hooks
		/// Alerta.SendAlert loads for the alert.
		/// </summary>
		public static readonly string FullAssemblyName = "FullAssemblyName";
		public static readonly string FullTypeName = "FullTypeName";
		/// <summary>
		/// The member is ParametersXML, while the FullAlertaRow field is ParameterXML, so the two
		/// names do not match letter for letter.
		/// </summary>
		public static readonly string ParametersXML = "ParametersXML";
		/// <summary>
		/// AlertaFullQueryMetadata hides this field with its own ViewName, so
		/// AlertaFullQueryMetadata.ViewName gives V_AlertaFull, not V_Alerta.
		/// </summary>
		public static readonly string ViewName = "V_Alerta";

		public AlertaQueryMetadata() : base(false)
		{
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdAlerta", IdPK, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Nume, "sNume", Nume, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Tip, "nTip", Tip, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Autor, "Autor", Autor, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Text, "sText", Text, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPEntity, "IdPEntity", IdPEntity, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeEntitate, "NumeEntitate", NumeEntitate, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdPOperation, "IdPOperation", IdPOperation, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeOperatie, "NumeOperatie", NumeOperatie, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(IdFiltru, "IdFiltru", IdFiltru, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(NumeFiltru, "NumeFiltru", NumeFiltru, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(Filtru, "Filtru", Filtru, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(MinutesInterval, "nMinutesInterval", MinutesInterval, true, DataType.Int, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(StartDate, "dStartDate", StartDate, true, DataType.DateTime, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(FullAssemblyName, "sFullAssemblyName", FullAssemblyName, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(FullTypeName, "sFullTypeName", FullTypeName, true, DataType.VarWString, FilterDefinition.NotSupported));
			this.MemberDefinitions.Add(new QueryMemberDefinition(ParametersXML, "sParametersXML", ParametersXML, true, DataType.VarWString, FilterDefinition.NotSupported));
			// The key is looked up by the member name IdPK, not by the column IdAlerta, and only
			// works after IdPK has been added above.
			this.PrimaryKey = this.MemberDefinitions[IdPK];
			// A derived constructor runs after this line and may set TableName2 again;
			// AlertaFullQueryMetadata does, so its instances read V_AlertaFull.
			this.TableName2 = ViewName;
		}
	}
}
