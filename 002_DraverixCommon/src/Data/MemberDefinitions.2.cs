using System;
using System.Collections.Generic;

namespace Draverix.Common.Data
{
  #region TableMemberDefinition
  /// <summary>
  /// Column mapping of a table member, carrying length, precision and scale in addition to the base
  /// fields.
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
  /// Typed wrapper over a Hashtable. OnValidate rejects keys that are not strings and values that
  /// are not TableMemberDefinition.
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
        // Keys and Values come out in hashtable order, not in insertion order.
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
  /// Ordered list with a parallel name index. Member names must be unique, and the list and the
  /// index must be changed together.
  /// </summary>
  public class TableMemberDefinitionCollection : System.Collections.CollectionBase
  {
    private TableMemberDefinitionDictionary hashMemberDefinition = new TableMemberDefinitionDictionary();
    public int Add  (TableMemberDefinition value)
    {
      // The duplicate check runs before either store is touched, so a rejected add leaves both
      // unchanged.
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
      // Removes from both stores. Setting through the int indexer or calling Clear bypasses the
      // name index.
      hashMemberDefinition.Remove(value.MemberName);
      List.Remove(value);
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

    /// <summary>
    /// Lookup by name throws for unknown names instead of returning null.
    /// </summary>
    public TableMemberDefinition this[string memberName]
    {
      get
      {
        if (!hashMemberDefinition.ContainsKey(memberName))
        {
          throw new ApplicationException("Member does not exist in collection.");
        }

        return hashMemberDefinition[memberName];
      }
    }
  }

}
