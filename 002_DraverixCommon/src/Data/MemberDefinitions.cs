/*
 * Describes how object members map to database columns and keeps them in collections that can be
 * read both by position and by member name. MemberDefinitionBase holds the column facts that
 * query-side and table-side definitions share, and QueryMemberDefinition adds caption, visibility,
 * filter and loading flags. Each collection class keeps its CollectionBase list in step with a
 * private dictionary keyed by MemberName. The public Add and Insert methods write the dictionary
 * first, and the OnSet, OnRemove and OnClear hooks update it when the list changes by any other
 * path. The dictionaries accept only string keys and values of their own definition type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Draverix.Common.Data
{
	#region MemberDefinitionBase
	/// <summary>
	/// Column facts shared by query and table definitions. Length, Precision and Scale stay 0
	/// unless a caller or a derived constructor sets them, because no constructor here takes them.
	/// </summary>
	[Serializable]
	public abstract class MemberDefinitionBase
	{
		private string memberName;
		private string columnName;
		private DataType columnType;
		private bool nullable;
		private int length;
		private byte precision;
		private byte scale;
		
		protected MemberDefinitionBase() {}
		/// <summary>
		/// The shorter constructors chain to the four-argument one, so an untyped column gets
		/// DataType.None and a column not stated otherwise is nullable.
		/// </summary>
		public MemberDefinitionBase(string memberName, string columnName) : this(memberName, columnName, DataType.None) {}
		public MemberDefinitionBase(string memberName, string columnName, DataType columnType) : this(memberName, columnName, columnType, true) {}
		public MemberDefinitionBase(string memberName, string columnName, DataType columnType, bool nullable)
		{
			this.memberName = memberName;
			this.columnName = columnName;
			this.nullable = nullable;
			this.columnType = columnType;
		}

		public string MemberName
		{
			get { return memberName; }
			set { memberName = value; }
		}
		public string ColumnName {
			get {return columnName;}
			set {columnName = value;}
		}
		public DataType ColumnType
		{
			get {return columnType;}
			set {columnType = value;}
		}
		public bool Nullable
		{
			get {return nullable;}
			set {nullable = value;}
		}

		public int Length { get { return length; } set { length = value; } }
		public byte Precision { get { return precision; } set { precision = value; } }
		public byte Scale { get { return scale; } set {scale = value;} }

		/// <summary>
		/// Not stored: each read asks DataTypeMap for the CLR type of the current ColumnType, so
		/// changing ColumnType changes this too. GenericDataTable uses it as the DataColumn type.
		/// </summary>
		public System.Type SystemType
		{
			get { return DataTypeMap.GetSystemType(ColumnType); }
		}
	}
	#endregion
	#region QueryMemberDefinition
	/// <summary>
	/// loadFromDatabase starts true and dynamic starts false, and only the twelve-argument
	/// constructor sets Dynamic.
	/// </summary>
	[Serializable]
	public class QueryMemberDefinition : MemberDefinitionBase
	{
		private string columnCaption;
		private bool visible;
		private FilterDefinition filterDefinition;
		protected bool loadFromDatabase = true;
		protected bool dynamic = false;
		
		private QueryMemberDefinition() {}
		/// <summary>
		/// Chains to the six-argument form with DataType.None, which chains to the ten-argument
		/// form with nullable true and length, precision and scale all 0.
		/// </summary>
		public QueryMemberDefinition(string memberName, string columnName, string columnCaption, bool visible, FilterDefinition filterDefinition) : this(memberName, columnName, columnCaption, visible, DataType.None, filterDefinition) {}
		public QueryMemberDefinition(string memberName, string columnName, string columnCaption, bool visible, DataType columnType, FilterDefinition filterDefinition) : this(memberName, columnName, columnCaption, visible, columnType, filterDefinition, true, 0, 0, 0){}
		/// <summary>
		/// Passes nullable true and zero sizes to the eleven-argument form, keeping the caller's
		/// loadFromDatabase.
		/// </summary>
		public QueryMemberDefinition(string memberName, string columnName, string columnCaption, bool visible, DataType columnType, FilterDefinition filterDefinition, bool loadFromDatabase) : this(memberName, columnName, columnCaption, visible, columnType, filterDefinition, true, 0, 0, 0, loadFromDatabase){}
		public QueryMemberDefinition(string memberName, string columnName, string columnCaption, bool visible, DataType columnType, FilterDefinition filterDefinition, bool nullable, int length, byte precision, byte scale) : base(memberName, columnName, columnType, nullable)
		{
			ColumnCaption = columnCaption;
			Visible = visible;
			FilterDefinition = filterDefinition;
			Length = length;
			Scale = scale;
			Precision = precision;
		}
		public QueryMemberDefinition(string memberName, string columnName, string columnCaption, bool visible, DataType columnType, FilterDefinition filterDefinition, bool nullable, int length, byte precision, byte scale, bool loadFromDatabase, bool dynamic) : base(memberName, columnName, columnType, nullable)
		{
			ColumnCaption = columnCaption;
			Visible = visible;
			FilterDefinition = filterDefinition;
			Length = length;
			Scale = scale;
			Precision = precision;
			this.loadFromDatabase = loadFromDatabase;
			Dynamic = dynamic;
		}
		public QueryMemberDefinition(string memberName, string columnName, string columnCaption, bool visible, DataType columnType, FilterDefinition filterDefinition, bool nullable, int length, byte precision, byte scale, bool loadFromDatabase) : base(memberName, columnName, columnType, nullable)
		{
			ColumnCaption = columnCaption;
			Visible = visible;
			FilterDefinition = filterDefinition;
			Length = length;
			Scale = scale;
			Precision = precision;
			this.loadFromDatabase = loadFromDatabase;
		}
		public string ColumnCaption
		{
			get {return columnCaption;}
			set {columnCaption = value;}
		}
		public bool Visible
		{
			get {return visible;}
			set {visible = value;}
		}
		public FilterDefinition FilterDefinition
		{
			get {return filterDefinition;}
			set {filterDefinition = value;}
		}
		public bool LoadFromDatabase
		{
			get {return loadFromDatabase;}
			set {loadFromDatabase = value;}
		}
		public bool Dynamic
		{
			get {return dynamic;}
			set {dynamic = value;}
		}
	}
	#endregion
	#region QueryMemberDefinitionDictionary
	/// <summary>
	/// Name index used by QueryMemberDefinitionCollection. The indexer returns null for an unknown
	/// key because the underlying Hashtable does, and Add throws ArgumentException for a key that
	/// is already present.
	/// </summary>
	[Serializable]
	public class QueryMemberDefinitionDictionary : DictionaryBase
	{
		/// <summary>
		/// Adds the specified value to the dictionary.
		/// </summary>
		/// <param name="key">The key of the value in the dictionary.</param>
		/// <param name="md">The <see cref="QueryMemberDefinition"/> to add.</param> 
		public void Add(string key, QueryMemberDefinition md)
		{
			Dictionary.Add(key, md);
		}

		/// <summary>
		/// Removes an element from the dictionary.
		/// </summary>
		/// <param name="key">The key of the element to remove.</param> 
		public void Remove(string key)
		{
			// DictionaryBase does nothing when the key is absent, so the collection can remove the
			// same name twice without error.
			Dictionary.Remove(key);
		}

		/// <summary>
		/// Gets or sets an element of the dictionary.
		/// </summary>
		public QueryMemberDefinition this[string key]
		{
			get
			{
				return ((QueryMemberDefinition)(Dictionary[key]));
			}
			set
			{
				Dictionary[key] = value;
			}
		}

		/// <summary>
		/// Checks to see whether the dictionary contains a given key.
		/// </summary>
		/// <param name="key">The key to find.</param>
		/// <returns><b>true</b> if the <see cref="QueryMemberDefinitionDictionary"/> contains an element with the specified key; otherwise, <b>false</b>.</returns> 
		public bool Contains(string key)
		{
			return Dictionary.Contains(key);
		}
		/// <summary>
		/// Checks to see whether the dictionary contains a given key.
		/// </summary>
		/// <param name="key">The key to find.</param>
		/// <returns><b>true</b> if the <see cref="QueryMemberDefinitionDictionary"/> contains an element with the specified key; otherwise, <b>false</b>.</returns> 
		public bool ContainsKey(string key)
		{
			// Gives the same answer as Contains, but reads InnerHashtable directly instead of
			// going through the IDictionary wrapper.
			return this.InnerHashtable.ContainsKey(key);
		}
		/// <summary>
		/// Checks to see whether the dictionary contains a given <see cref="QueryMemberDefinition">QueryMemberDefinition</see>
		/// </summary>
		/// <param name="md">The <see cref="QueryMemberDefinition"/> to find.</param>
		public bool ContainsValue(QueryMemberDefinition md)
		{
			return this.InnerHashtable.ContainsValue(md);
		}

		/// <summary>
		/// Returns all the keys of the dictionary as array.
		/// </summary>
		public string[] Keys
		{
			get
			{
				// Builds a new array sized to Count on each read, so callers may change it without
				// affecting the dictionary.
				string[] array = new string[Count];
				InnerHashtable.Keys.CopyTo(array, 0);
				return array;
			}
		}

		/// <summary>
		/// Returns all <see cref="QueryMemberDefinition">QueryMemberDefinitions</see> of the dictionary as array.
		/// </summary>
		public QueryMemberDefinition[] Values
		{
			get
			{
				QueryMemberDefinition[] array = new QueryMemberDefinition[Count];
				InnerHashtable.Values.CopyTo(array, 0);
				return array;
			}
		}
		
		/// <summary>
		/// Runs before each Add and indexer set made through Dictionary, and before removing an
		/// existing key, so a wrong value type or a non-string key throws before the table changes.
		/// A null value fails the is test and is rejected too.
		/// </summary>
		protected override void OnValidate(Object key, Object value)
		{
			if (!(value is QueryMemberDefinition))
				throw new ArgumentException("Invalid value type. Expected 'QueryMemberDefinition' type.");

			if (key.GetType() != typeof(string))
				throw new ArgumentException("Invalid non-string key.");
		}
	}
	#endregion
	#region QueryMemberDefinitionCollection
	/// <summary>
	/// Ordered member list with lookup by MemberName. The index is keyed by the name a member had
	/// when it entered the list. If a member is later renamed through its MemberName property, the
	/// old key stays, and Get and the string indexer find the member only under that old name.
	/// </summary>
	[Serializable]
	public class QueryMemberDefinitionCollection : CollectionBase
	{
		private QueryMemberDefinitionDictionary hashMemberDefinition = new QueryMemberDefinitionDictionary();
		
		public QueryMemberDefinitionCollection() {}

		/// <summary>
		/// Runs before the list is emptied, so Clear empties the list and the name index together.
		/// </summary>
		protected override void OnClear()
		{
			base.OnClear();
			this.hashMemberDefinition.Clear();
		}
		/// <summary>
		/// Reached from RemoveAt and from List.Remove. In the List.Remove case, Remove has already
		/// dropped the name, so this second removal changes nothing.
		/// </summary>
		protected override void OnRemove(int index, Object value)
		{
			base.OnRemove(index, value);
			this.hashMemberDefinition.Remove(((QueryMemberDefinition)value).MemberName);
		}
		/// <summary>
		/// Runs from the int indexer setter before the list slot is replaced. When the name
		/// changes, the new key is added before the old one is dropped, so a clash throws while the
		/// old entry is still present.
		/// </summary>
		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
			base.OnSet(index, oldValue, newValue);
			QueryMemberDefinition newMember = (QueryMemberDefinition)newValue;
			if (((QueryMemberDefinition)oldValue).MemberName != newMember.MemberName)
			{
				// A name that another member holds throws here, as in Add, before the list changes.
				this.hashMemberDefinition.Add(newMember.MemberName, newMember);
				this.hashMemberDefinition.Remove(((QueryMemberDefinition)oldValue).MemberName);
			}
			else
			{
				// When the name is unchanged, the existing key is pointed at the new object. For
				// example, swapping in an edited copy of member 'Id' leaves key 'Id' referring to
				// the copy.
				this.hashMemberDefinition[newMember.MemberName] = newMember;
			}
		}
		public int Add(QueryMemberDefinition value)
		{
			// Writing the index first makes a duplicate MemberName throw ArgumentException from
			// the dictionary before the list grows, so no two listed members share a name.
			this.hashMemberDefinition.Add(value.MemberName, value);
			return this.List.Add(value);
		}
		public void Insert(int index , QueryMemberDefinition value)
		{
			this.hashMemberDefinition.Add(value.MemberName, value);
			this.List.Insert(index, value);
		}
		public void Remove(QueryMemberDefinition value)
		{
			// List.Remove then triggers OnRemove for the same name, which finds nothing left to
			// remove.
			this.hashMemberDefinition.Remove(value.MemberName);
			this.List.Remove(value);
		}
		public bool Contains(QueryMemberDefinition value)
		{
			// List lookups use Equals, which QueryMemberDefinition does not override, so only the
			// same instance matches, not a copy with equal fields.
			return List.Contains(value);
		}
		public int IndexOf(QueryMemberDefinition value)
		{
			return List.IndexOf(value);
		}
		public void CopyTo(QueryMemberDefinition[] array, int index)
		{
			List.CopyTo(array, index);
		}
		public QueryMemberDefinition this[int index]
		{
			get  
			{
				return ((QueryMemberDefinition)List[index]);
			}
			set 
			{  
				List[index] = value;
			}
		}

		/// <summary>
		/// Returns null for an unknown name, unlike the string indexer below, which throws.
		/// </summary>
		public QueryMemberDefinition Get(string memberName)
		{
			return this.hashMemberDefinition[memberName];
		}
		
		public QueryMemberDefinition this[string memberName]
		{
			get
			{
				QueryMemberDefinition member = this.hashMemberDefinition[memberName];
				if (member == null)
				{
					throw new ApplicationException("Member \"" + memberName + "\" does not exist in collection.");
				}
				return member;
			}
		}

		public bool HasMember(string memberName)
		{
			return hashMemberDefinition.ContainsKey(memberName);
		}

		protected override void OnValidate(Object value)
		{
			if (!(value is QueryMemberDefinition))
				throw new ArgumentException("Invalid value type. Expected 'QueryMemberDefinition' type.");
		}
	}
	#endregion
  #region TableMemberDefinition
  /// <summary>
  /// A column description for a table rather than a query, with no caption, visibility or filter.
  /// The three-argument constructor leaves the column nullable and the sizes at 0.
  /// </summary>
  [Serializable]
  public class TableMemberDefinition : MemberDefinitionBase
  {
    private TableMemberDefinition() { }

    public TableMemberDefinition(string memberName, string columnName, DataType columnType)
      : base(memberName, columnName, columnType) { }

    public TableMemberDefinition(string memberName, string columnName, DataType columnType, bool nullable, int length, byte precision, byte scale)
      : base(memberName, columnName, columnType, nullable)
    {
      this.Length = length;
      this.Scale = scale;
      this.Precision = precision;
    }
  }
  #endregion
  
  #region TableMemberDefinitionDictionary

  /// <summary>
  /// Name index for TableMemberDefinitionCollection. It takes only string keys and
  /// TableMemberDefinition values, and its indexer returns null for an unknown key.
  /// </summary>
  public class TableMemberDefinitionDictionary : System.Collections.DictionaryBase
  {

    public void Add(string key, TableMemberDefinition md)
    {
      Dictionary.Add(key, md);
    }


    public void Remove(string key)
    {
      Dictionary.Remove(key);
    }


    public TableMemberDefinition this[string key]
    {
      get
      {
        return (TableMemberDefinition)Dictionary[key];
      }
      set
      {
        Dictionary[key] = value;
      }
    }

    public bool Contains(string key)
    {
      return (Dictionary.Contains(key));
    }

    public bool ContainsKey(string key)
    {
      return (InnerHashtable.ContainsKey(key));
    }

    public bool ContainsValue(TableMemberDefinition md)
    {
      return (InnerHashtable.ContainsValue(md));
    }

    public String[] Keys
    {
      get
      {
        String[] keysArray = new String[Count];
        InnerHashtable.Keys.CopyTo(keysArray, 0);
        return keysArray;
      }
    }

    public TableMemberDefinition[] Values
    {
      get
      {
        TableMemberDefinition[] itemsArray = new TableMemberDefinition[Count];
        InnerHashtable.Values.CopyTo(itemsArray, 0);
        return itemsArray;
      }
    }

    protected override void OnValidate(Object key, Object value)
    {
      if (!(value is Draverix.Common.Data.TableMemberDefinition))
      {
        throw new ArgumentException("Invalid value type. Expected 'TableMemberDefinition' type.");
      }
      // check if the type of the key is a string
      if (key.GetType() != typeof(string))
      {
        throw new ArgumentException("Invalid non-string key.");
      }
    }
  }

  #endregion

  /// <summary>
  /// Uses the same list-plus-name-index scheme as QueryMemberDefinitionCollection. Add, Insert and
  /// OnSet test for a taken name first and throw ApplicationException("Member already added."),
  /// instead of letting the dictionary throw ArgumentException.
  /// </summary>
  public class TableMemberDefinitionCollection : System.Collections.CollectionBase
  {
    private TableMemberDefinitionDictionary hashMemberDefinition = new TableMemberDefinitionDictionary();
    public int Add  (TableMemberDefinition value)
    {
      if (hashMemberDefinition.ContainsKey(value.MemberName))
      {
        throw new ApplicationException("Member already added.");
      }
        
      hashMemberDefinition.Add(value.MemberName, value);
      return(List.Add(value));
    }    
    public int IndexOf(TableMemberDefinition value)
    {      
      return(List.IndexOf(value));
    }
    public void Insert (int index, TableMemberDefinition value)
    {
      if (hashMemberDefinition.ContainsKey(value.MemberName))
      {
        throw new ApplicationException("Member already added.");
      }
      hashMemberDefinition.Add(value.MemberName, value);
      List.Insert(index, value);
    }
    public void Remove (TableMemberDefinition value)
    {
      // Removes from both stores; RemoveAt, Clear and the int indexer keep the name index through
      // OnRemove, OnClear and OnSet.
      hashMemberDefinition.Remove(value.MemberName);
      List.Remove(value);
    }
    protected override void OnClear()
    {
      base.OnClear();
      hashMemberDefinition.Clear();
    }
    protected override void OnRemove(int index, Object value)
    {
      base.OnRemove(index, value);
      hashMemberDefinition.Remove(((TableMemberDefinition)value).MemberName);
    }
    protected override void OnSet(int index, Object oldValue, Object newValue)
    {
      base.OnSet(index, oldValue, newValue);
      TableMemberDefinition newMember = (TableMemberDefinition)newValue;
      if (((TableMemberDefinition)oldValue).MemberName != newMember.MemberName)
      {
        // A name that another member holds throws here, as in Add, before the list changes.
        if (hashMemberDefinition.ContainsKey(newMember.MemberName))
        {
          throw new ApplicationException("Member already added.");
        }
        hashMemberDefinition.Remove(((TableMemberDefinition)oldValue).MemberName);
      }
      // One assignment covers both cases: for a new name the indexer adds the key, and for an
      // unchanged name it replaces the stored object.
      hashMemberDefinition[newMember.MemberName] = newMember;
    }
    public bool Contains (TableMemberDefinition value)
    {
      return(List.Contains(value));
    }
    protected override void OnValidate (Object value)
    {
      if (!(value is Draverix.Common.Data.TableMemberDefinition))
        throw new ArgumentException ("Invalid value type. Expected 'TableMemberDefinition' type.");
    }
    public void CopyTo (TableMemberDefinition[] array, int index) 
    {
      List.CopyTo(array, index); 
    }
    public TableMemberDefinition this[int index]  
    {
      get  
      { 
        return (TableMemberDefinition)List[index]; 
      }
      set  
      { 
        List[index] = value;  
      }
    }

    public TableMemberDefinition this[string memberName]
    {
      get
      {
        // Checked explicitly because the dictionary indexer would return null for a missing name,
        // so callers always get a member or an exception.
        if (!hashMemberDefinition.ContainsKey(memberName))
        {
          throw new ApplicationException("Member does not exist in collection.");
        }

        return hashMemberDefinition[memberName];
      }
    }
  }

}
