/*
 * Holds the data-side types built around query metadata. GenericDataTable wraps a one-table
 * DataSet whose columns come from a QueryMetadata's member definitions. It serializes itself by
 * hand: the metadata travels as a type name and the DataSet travels through a DataSetSurrogate,
 * which is turned back into a DataSet when deserialization completes. Filter holds FilterCondition
 * objects; Merge combines filters into a new bracketed list without changing its inputs, and
 * filters are written as SOAP text and read back from SOAP or Base64 binary through a binder that
 * limits the allowed types. The remaining classes wrap DataRow access, describe lookups and turn
 * int/string pairs into a bindable DataTable.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;

namespace Draverix.Common.Data
{
	#region GenericDataTable
	/// <summary>
	/// Instances come from Create, CreateForFill or CreateEmpty. The DataSet holds one table, which
	/// TheDataTable reads as Tables[0].
	/// </summary>
	[ Serializable, DesignerCategory("Code")]
	public class GenericDataTable: ISerializable, IDeserializationCallback
	{
		protected int allRowsCount;
		protected DataSetSurrogate dss;
		protected QueryMetadata qm;
		protected DataSet theDataSet;
		/// <summary>
		/// Static and writable: every later Init, in every instance, names its new table from the
		/// current value.
		/// </summary>
		public static string TableName = "Table1";

		public GenericDataTable()
		{
			Init();
		}

		public GenericDataTable(QueryMetadata qm)
		{
			if (qm == null)
			{
				throw new ArgumentNullException("qm parameter must be not null.");
			}

			this.qm = qm;
			Init();
		}

		private void Init()
		{
			theDataSet = new DataSet();
			DataTable table = new DataTable(TableName);
			theDataSet.Tables.Add(table);
		}

		/// <summary>
		/// Uses MemberName, not ColumnName, as the column name, and SystemType as the column type.
		/// Only hidden columns get the visibility extended property, so a visible column has no
		/// such entry. Two members with the same name make Columns.Add throw
		/// DuplicateNameException.
		/// </summary>
		private void AddMetadataColumns()
		{
			if (qm == null)
			{
				return;
			}

			DataTable table = theDataSet.Tables[0];
			DataColumn dc;
			foreach (QueryMemberDefinition memberDefinition in qm.MemberDefinitions)
			{
				dc = table.Columns.Add(memberDefinition.MemberName, memberDefinition.SystemType);
				// setup caption
				dc.Caption = memberDefinition.ColumnCaption;
				// setup visibility
				if (!memberDefinition.Visible)
				{
					dc.ExtendedProperties.Add(Constants.COLUMN_VISIBILITY, bool.FalseString);
				}
			}
		}

		/// <summary>
		/// With metadata, builds the columns first and then the primary key, because SetPrimaryKey
		/// finds the key column by name. With null metadata the result has no columns and no key.
		/// </summary>
		public static GenericDataTable CreateForFill(QueryMetadata metadata)
		{
			GenericDataTable gdt = Create(metadata);

			if (metadata != null)
			{
				gdt.AddMetadataColumns();
				gdt.SetPrimaryKey();
			}
			
			return gdt;
		}
		public static GenericDataTable CreateEmpty(QueryMetadata metadata)
		{
			GenericDataTable gdt = CreateForFill(metadata);
			if (gdt.qm == null)
			{
				return gdt;
			}
			return gdt;
		}
		
		/// <summary>
		/// Chooses the type from the metadata. Null gives a bare table, metadata without a
		/// PrimaryKey gives GenericDataTableWithoutPk, and anything else gives this class, whose
		/// SetPrimaryKey needs the key.
		/// </summary>
		public static GenericDataTable Create(QueryMetadata metadata)
		{
			if (metadata == null)
			{
				return new GenericDataTable();
			}
			else if (metadata.PrimaryKey == null)
			{
				return new GenericDataTableWithoutPk(metadata);
			}
			else
			{
				return new GenericDataTable(metadata);
			}
		}
		
		public QueryMetadata Metadata { get { return qm; } }
		public DataTable TheDataTable { get { return this.DataSet.Tables[0]; } }

		                // GenericDataTable to DataTable
		                public static implicit operator DataTable(GenericDataTable gdt)
		                {
			                return gdt.TheDataTable;
		                }
		public DataSet DataSet { get { return theDataSet; } }
		public DataColumnCollection Columns { get { return TheDataTable.Columns; } }
		public DataRowCollection Rows {	get { return TheDataTable.Rows;	} }
		
		public DataColumn[] PrimaryKey { get { return this.TheDataTable.PrimaryKey; } set { this.TheDataTable.PrimaryKey = value; } }
		
		public int AllRowsCount { get { return allRowsCount; } set { allRowsCount = value; } }

		/// <summary>
		/// Only hides columns: passing true returns at once and never clears the flag. Hiding
		/// updates both the member definition and the column's extended property, and requires qm
		/// to be set.
		/// </summary>
		public void SetColumnVisibility(string memberName, bool visible)
		{
			if (visible)
			{
				return;
			}

			QueryMemberDefinition memberDefinition = qm.MemberDefinitions[memberName];
			
			memberDefinition.Visible = visible;
			Columns[memberDefinition.MemberName].ExtendedProperties[Constants.COLUMN_VISIBILITY] = bool.FalseString;
		}

		protected virtual void SetPrimaryKey()
		{
			// DataColumnCollection returns null for an unknown name, so a key member that is
			// missing from MemberDefinitions shows up here as an ApplicationException.
			DataColumn primaryKey = Columns[qm.PrimaryKey.MemberName];
			if (primaryKey == null)
			{
				throw new ApplicationException("DataTable primary key must be present in select statement.");
			}
			this.PrimaryKey = new DataColumn[] { primaryKey };
		}

		/// <summary>
		/// Runs first during deserialization. theDataSet stays null until OnDeserialization
		/// converts the surrogate. GetString throws SerializationException when 'qmType' is
		/// missing, since it is written only when qm was set; the exception is published and qm
		/// stays null.
		/// </summary>
		protected GenericDataTable(SerializationInfo info, StreamingContext context)
		{
			Trace.WriteLine("GenericDataTable.SerializationConstructor");
			allRowsCount = info.GetInt32("allRowsCount");
			try
			{
				string qmTypeName = info.GetString("qmType");
				qm = QueryMetadata.GetInstance(Type.GetType(qmTypeName));
			}
			catch(SerializationException e)
			{
				Trace.WriteLine("NO QUERYMETADATA");
				Draverix.SystemFrameworks.ErrorManagement.ErrorManager.Publish(e, "GenericDataTable without QueryMetadata");
			}
			dss = (DataSetSurrogate) info.GetValue("theDataSet", typeof(DataSetSurrogate));
		}

		/// <summary>
		/// Writes 'qmType' only when metadata exists, which is why the reading constructor
		/// tolerates its absence. Each call wraps the DataSet in a new DataSetSurrogate.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			Trace.WriteLine("GenericDataTable.GetObjectData");
			if (qm != null)
			{
				info.AddValue("qmType", qm.GetType().AssemblyQualifiedName);
			}
			else 
			{
				Trace.WriteLine("NO QUERYMETADATA");
			}
			info.AddValue("allRowsCount", allRowsCount);
			dss = new DataSetSurrogate(theDataSet);
			info.AddValue("theDataSet", dss);
		}
		
		/// <summary>
		/// Second half of deserialization: completes the surrogate and rebuilds the DataSet from
		/// it, so TheDataTable works only after this has run.
		/// </summary>
		public void OnDeserialization(Object sender)
		{
			dss.OnDeserialization(sender);
			theDataSet = dss.ConvertToDataSet();
		}
	}
	#endregion
	#region QueryMetadata
	#region Filter
	[ Serializable ]
	public class FilterNew
	{
		public readonly FilterConditionNew[] Conditions;
		private FilterNew() {}
		private string ObjToString(object obj)
		{
			if (obj == null)
			{
				return "";
			}
			else
			{
				return obj.ToString();
			}
		}
		public FilterNew(FilterConditionNew[] conditions)
		{
			Conditions = conditions;
		}
	}

	[ Serializable ]
	public class Filter : ICloneable
	{
		/// <summary>
		/// Merge copies these elements through CloneConditions before it changes bracket counts or
		/// operators, so merging never alters a filter's own conditions.
		/// </summary>
		public readonly FilterCondition[] Conditions;

		private Filter()
		{ 
			this.Conditions = new FilterCondition[0];
		}

		public Filter(QueryMetadata metadata, string columnCaption, string searchValue) : this(metadata.GetByColumnCaption(columnCaption), searchValue)
		{
		}
        
		public Filter(QueryMemberDefinition member, string searchValue) : this(FilterCondition.Get(member, searchValue))
		{
		}

		private string ObjToString(object obj)
		{
			if (obj == null)
			{
				return "";
			}
			else
			{
				return obj.ToString();
			}
		}

		public Filter(FilterCondition[] conditions)	{ this.Conditions = conditions; }

        /// <summary>
        /// Each group with more than one condition gets an extra bracket pair. The last condition
        /// of every group except the final one gets LogicalOperator.And to join it to the next.
        /// Example: this = [a,b] and filters = [[c],[d,e]]. Then a and b get the outer brackets,
        /// b's operator becomes And, c is joined with And, and d and e get brackets, giving (a b)
        /// And c And (d e), with e's operator as cloned. Null and empty filters are skipped, and an
        /// empty array returns a clone.
        /// </summary>
        public Filter Merge(Filter[] filters)
        {
            if (filters.Length == 0)
            {
                return (Filter)Clone();
            }

            FilterCondition[] conditions = CloneConditions();
            FilterCondition last = null;
            if (conditions.Length > 1)
            {
                conditions[0].LeftBracketCount++;
				conditions[conditions.Length - 1].RightBracketCount++;
            }
			if (conditions.Length > 0)
			{
				last = conditions[conditions.Length-1];
			}
            FilterCondition[] otherConditions = null;
            ArrayList list = new ArrayList(conditions);
            foreach (Filter filter in filters)
            {
                if (filter == null) continue;
                otherConditions = filter.CloneConditions();
                if (otherConditions == null || 0 == otherConditions.Length) continue;
                if (otherConditions.Length > 1)
                {
                    otherConditions[0].LeftBracketCount++;
                    otherConditions[otherConditions.Length - 1].RightBracketCount++;
                }
                if (last != null)
                {
                    last.LogicalOperator = LogicalOperator.And;
                }
                last = otherConditions[otherConditions.Length - 1];
                list.AddRange(otherConditions);
            }
            FilterCondition[] mergedConditions = new FilterCondition[list.Count];
            list.CopyTo(mergedConditions);
            return new Filter(mergedConditions);
        }

		/// <summary>
		/// Returns this instance itself, not a copy, when filter is null.
		/// </summary>
		public Filter Merge(Filter filter)
		{
			if (filter == null)
			{
				return this;
			}
			
			return Merge(new Filter[]{filter});
		}

		/// <summary>
		/// Starts from the shared empty filter, so the base adds no brackets and the first
		/// non-empty filter starts the list.
		/// </summary>
		public static Filter MergeStatic(params Filter[] filters)
		{
			return Filter.Empty.Merge(filters);
		}

        /// <summary>
        /// With null Conditions, returns the shared Filter.Empty instance rather than a new object.
        /// </summary>
        public object Clone()
        {
			if (this.Conditions == null)
			{
				return Filter.Empty;
			}

            return new Filter(CloneConditions());
        }

        private FilterCondition[] CloneConditions()
        {
            int len = Conditions.GetLength(0);
            FilterCondition[] filterConditions = new FilterCondition[len];
            for (int i = 0; i < len; i++)
            {
                filterConditions[i] = (FilterCondition)Conditions[i].Clone();
            }
            return filterConditions;
        }

		/// <summary>
		/// Created on first read and shared after that; its Conditions array has length zero.
		/// </summary>
		public static Filter Empty
		{
			get
			{
				if (_emptyFilter == null)
				{
					_emptyFilter = new Filter();
				}
				return _emptyFilter;			
			}
		}

		/// <summary>
		/// GetBuffer can return an array longer than the data, so only the first stream.Length
		/// bytes are copied before decoding. The result is SOAP XML text, which Deserialize
		/// recognizes by its leading '&lt;SOAP-ENV'.
		/// </summary>
		public static string Serialize(Filter filter)
		{
			System.Runtime.Serialization.Formatters.Soap.SoapFormatter formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			formatter.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
			formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize(stream, filter);
				byte[] buff = new byte[stream.Length];
				byte[] streamBuffer = stream.GetBuffer();
				for (int i = 0; i < stream.Length; i++)
				{
					buff[i] = streamBuffer[i];
				}
				return System.Text.Encoding.UTF8.GetString(buff);
			}
		}

		/// <summary>
		/// Picks the formatter from the text itself. A string starting with '&lt;SOAP-ENV' is read
		/// as UTF-8 SOAP. Any other string must be Base64 of BinaryFormatter output, otherwise
		/// FromBase64String throws FormatException. Both paths pass every type through
		/// FilterSerializationBinder.
		/// </summary>
		public static Filter Deserialize(string strToDeserialize)
		{
			if (strToDeserialize.IndexOf("<SOAP-ENV") == 0)
			{
				byte[] buffer = System.Text.Encoding.UTF8.GetBytes(strToDeserialize);
				System.Runtime.Serialization.Formatters.Soap.SoapFormatter formatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
				formatter.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
				formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
				formatter.Binder = new FilterSerializationBinder();
				Filter filter = null;
				using (MemoryStream stream = new MemoryStream(buffer))
				{
					filter = (Filter) formatter.Deserialize(stream);
					stream.Close();
				}
				return filter;
			}
			else
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
				formatter.Binder = new FilterSerializationBinder();
				byte[] buffer = System.Convert.FromBase64String(strToDeserialize);
				using (MemoryStream stream = new MemoryStream(buffer))
				{
					Filter filter = (Filter) formatter.Deserialize(stream);
					stream.Close();

					return filter;
				}
			}
		}

		static Filter _emptyFilter = null;

		/// <summary>
		/// Returning null from BindToType lets the formatter load the type as usual, and throwing
		/// stops deserialization. A type passes only if it is not generic and, after trailing '[]'
		/// pairs are stripped, its assembly's simple name starts with 'Draverix.', or it comes from
		/// mscorlib and is listed in allowedSystemTypes. For example, System.Int32[] from mscorlib
		/// reduces to System.Int32 and passes, while a generic List`1 throws.
		/// </summary>
		private sealed class FilterSerializationBinder : SerializationBinder
		{
			private static readonly string[] allowedSystemTypes = new string[]
			{
				"System.Object", "System.String", "System.Boolean", "System.Byte", "System.SByte", "System.Char",
				"System.Int16", "System.UInt16", "System.Int32", "System.UInt32", "System.Int64", "System.UInt64",
				"System.Single", "System.Double", "System.Decimal", "System.DateTime", "System.TimeSpan",
				"System.Guid", "System.DBNull", "System.UnitySerializationHolder",
				"System.Collections.ArrayList", "System.Collections.Hashtable"
			};

			public override Type BindToType(string assemblyName, string typeName)
			{
				string simpleName = assemblyName == null ? string.Empty : assemblyName;
				int comma = simpleName.IndexOf(',');
				if (comma >= 0)
				{
					simpleName = simpleName.Substring(0, comma);
				}
				simpleName = simpleName.Trim();

				string elementName = typeName == null ? string.Empty : typeName;
				if (elementName.IndexOf('`') < 0 && elementName.IndexOf("[[") < 0)
				{
					while (elementName.EndsWith("[]"))
					{
						elementName = elementName.Substring(0, elementName.Length - 2);
					}
					if (simpleName.StartsWith("Draverix."))
					{
						return null;
					}
					if (simpleName == "mscorlib" && Array.IndexOf(allowedSystemTypes, elementName) >= 0)
					{
						return null;
					}
				}
				throw new SerializationException("Type not allowed in a filter: " + typeName);
			}
		}
	}
	#endregion
	#region DataRowAdapter
	/// <summary>
	/// Exposes a DataRow through IDataRow by column name. DataRow must be assigned before the
	/// indexer is read.
	/// </summary>
	public class DataRowAdapter : IDataRow
	{
		private DataRow dataRow;
		public DataRow DataRow {get {return dataRow;} set {dataRow = value;}}
		public object this[string columnName]
		{
			get
			{
				return dataRow[columnName];
			}
		}
	}
	#endregion
	#region BaseDataRow
	[ Serializable ]
	public class BaseDataRow
	{		
	}
	#endregion
	#region BaseMetadata
	[ Serializable ]
	public abstract class BaseMetadata
	{
		private string tableName;
		protected MemberDefinitionBase primaryKey;

		protected BaseMetadata() {}
		
		public virtual MemberDefinitionBase PrimaryKey
		{
			get { return primaryKey; }
			set { primaryKey = value; }
		}

		public string TableName
		{
			get {return tableName;}
			set {tableName = value;}
		}

		/// <summary>
		/// Returns a member by its name
		/// </summary>
		public abstract MemberDefinitionBase this[string memberName]
		{
			get;
		}

		/// <summary>
		/// True when the metadata has members added at run time
		/// </summary>
		public virtual bool HasDynamicFields
		{
			get { return false; }
		}
	}
	#endregion
	#region LookupDefinition
	[ Serializable ]
	public class LookupDefinition
	{
		public string ScreenName;
		public string DisplayMember;
		public string ValueMember;
		public string Query;

		private string _queryMetadata;
		/// <summary>
		/// When no explicit value is set, a type name is derived from ScreenName on every read and
		/// is not stored. 'V_Orders' gives 'OrdersMetadata' and 'Orders' gives
		/// 'OrdersQueryMetadata', each placed into the fixed namespace and assembly string. In that
		/// case ScreenName must not be null.
		/// </summary>
		public string QueryMetadata
		{
			get
			{
				if (_queryMetadata == null)
				{
					string queryMetadata = ScreenName.StartsWith("V_") ? ScreenName.Substring(2) + "Metadata": ScreenName + "QueryMetadata";
					return string.Format("Draverix.Telnevex.Common.Data.Metadata.{0},Draverix.Telnevex.Common", queryMetadata);
				}
				else
				return _queryMetadata;
			}
			set
			{
				_queryMetadata = value;
			}
		}

		public LookupDefinition(string screenName, string displayMember, string valueMember)
		{
			ScreenName = screenName;
			DisplayMember = displayMember;
			ValueMember = valueMember;
		}

		public LookupDefinition(string screenName, string displayMember, string valueMember, string queryMetadata) : this(screenName, displayMember, valueMember)
		{
			_queryMetadata = queryMetadata;
		}

		public LookupDefinition(string screenName, string displayMember, string valueMember, string queryMetadata, string query) : this(screenName, displayMember, valueMember, queryMetadata)
		{
			Query = query;
		}
	}
	#endregion
	#endregion
	#region ListDefinition
	[ Serializable ]
	public class ListDefinition : Draverix.SystemFrameworks.Collections.IntHashtable
	{
		public static readonly string DisplayMember = "DisplayMember";
		public static readonly string ValueMember = "ValueMember";
		private DataTable table;

		public static readonly DictionaryEntry InvalidEntry = new DictionaryEntry(int.MinValue, string.Empty);
		
		public ListDefinition()
		{
		}

		/// <summary>
		/// Enum.GetNames and Enum.GetValues both return items ordered by value, so names[i] matches
		/// values[i]. The cast to int[] needs an enum whose underlying type is int; other enums
		/// throw InvalidCastException. The Debug.Assert runs only in DEBUG builds.
		/// </summary>
		public ListDefinition(Type enumType)
		{
			Debug.Assert(enumType.IsEnum, "Supplied type must be derived from System.Enum.");
			string[] names = Enum.GetNames( enumType );
			int[] values = ( int[] )Enum.GetValues( enumType );
			
			for (int i = 0; i < values.GetLength(0); i++)
			{
				this.Add(values[i], names[i]);
			}
		}
		public ListDefinition(int valueMember, string displayMember)
		{
			this.Add(valueMember, displayMember);
		}
		public ListDefinition(int valueMember1, string displayMember1, int valueMember2, string displayMember2)
		{
			this.Add(valueMember1, displayMember1);
			this.Add(valueMember2, displayMember2);
		}
		public ListDefinition(int valueMember1, string displayMember1, int valueMember2, string displayMember2, int valueMember3, string displayMember3)
		{
			this.Add(valueMember1, displayMember1);
			this.Add(valueMember2, displayMember2);
			this.Add(valueMember3, displayMember3);
		}
		
		/// <summary>
		/// Built on the first read and then cached, so entries added afterward do not appear in the
		/// returned table.
		/// </summary>
		public DataTable ListValues
		{
			get
			{
				if (table == null)
				{
					CreateDataTable();
				}
				return table;
			}
		}
		private void CreateDataTable()
		{
			table = new DataTable();
			table.Columns.Add(ValueMember, typeof(int));
			table.Columns.Add(DisplayMember, typeof(string));
			foreach (DictionaryEntry entry in this.InnerHashtable)
			{
				table.Rows.Add(new Object[]{entry.Key, entry.Value});
			}
		}
	}
	#endregion
}
