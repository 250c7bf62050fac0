/*
 * Binds values to members of entity objects through reflection, and sends entity operations down
 * one of two paths. BindTarget points at one member: a field, a property, or a dynamic indexer
 * keyed by member name. Before writing, it converts the incoming value using the target type's
 * short name. EntityHelper sends subclasses of Entity to the static Entity and TypeCache routines,
 * and builds any other type with Activator, using it through IEntity or IBindedEntity.
 * BrowseGridData carries grid paging, ordering and filter state, and EntityColl is a typed list of
 * Entity.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;

using Draverix.Common.Util;
using Draverix.Common;
using Draverix.Common.Data;
using System.Runtime.Remoting.Messaging;
using Draverix.SystemFrameworks.Exceptions;

namespace Draverix.Common.Data
{
  #region Binding entity
  /// <summary>
  /// Members are tested in the order Field, Property, DynamicProperty, so a non-null Field wins
  /// even when Property is also set. Entity is the object that is read and written.
  /// </summary>
  public class BindTarget
  {
    public string TargetTypeName
    {
      get
      {
        if(Field!=null)
          return Field.FieldType.Name;
        if(Property!=null)
          return Property.PropertyType.Name;

        // When neither Field nor Property is set, the type name comes from DynamicTypeName, which
        // must then be filled for the conversion in SetValue to apply.
        return DynamicTypeName;
      }
    }

    public FieldInfo Field;
    public PropertyInfo Property;
    public QueryMemberDefinition Metadata;
    public PropertyInfo DynamicProperty;
    public string DynamicTypeName;

    public object Entity;


    public object GetValue()
    {
      if(Field!=null)
        return Field.GetValue(Entity);
      if(Property!=null)
        return Property.GetValue(Entity,null);

      // DynamicProperty is an indexed property whose single index is Metadata.MemberName, so both
      // must be set whenever Field and Property are null.
      return DynamicProperty.GetValue(Entity,new object[]{Metadata.MemberName});
    }

    public void SetValue(object valueToSet)
    {
      // Conversion runs before the write, so a value that fails to parse throws and leaves the
      // member unchanged.
      object castVal=CastToType(TargetTypeName,valueToSet);
      if(Field!=null)
        Field.SetValue(Entity,castVal);
      else if(Property!=null)
        Property.SetValue(Entity,castVal,null);
      else
        DynamicProperty.SetValue(Entity,castVal,new object[]{Metadata.MemberName});
    }


    /// <summary>
    /// Picks the case by short type name (Type.Name), such as "Int32" or "NullableInt32", and
    /// parses the value's ToString text, so "42" becomes 42 for "Int32". Parse uses the current
    /// culture, so decimal separators follow the locale. Names not listed, such as "DateTime" or
    /// "Byte", fall through and return the value unchanged.
    /// </summary>
    public static object CastToType(string type,object valueToCast)
    {
      switch (type) 
      {
        // Non-nullable cases call ToString on the value, so a null value throws
        // NullReferenceException; the Nullable cases turn null into an empty Nullable value
        // instead.
        case "Int16":
          return Int16.Parse(valueToCast.ToString());
        case "NullableInt16":
          return valueToCast==null ? new NullableTypes.NullableInt16() : new NullableTypes.NullableInt16(Int16.Parse(valueToCast.ToString()));          
        case "Int32":
          return Int32.Parse(valueToCast.ToString());
        case "NullableInt32":
          return valueToCast==null ? NullableTypes.NullableInt32.Null : new NullableTypes.NullableInt32(Int32.Parse(valueToCast.ToString()));          
        case "Int64":
          return Int64.Parse(valueToCast.ToString());
        case "NullableInt64":
          return valueToCast==null ? NullableTypes.NullableInt64.Null : new NullableTypes.NullableInt64(Int64.Parse(valueToCast.ToString()));                    
        case "Double":
          return Double.Parse(valueToCast.ToString());
        case "NullableDouble":
          return valueToCast==null ? NullableTypes.NullableDouble.Null : new NullableTypes.NullableDouble(Double.Parse(valueToCast.ToString()));                    
        case "String":
          return valueToCast.ToString();
        case "NullableString":
          return valueToCast==null ? NullableTypes.NullableString.Null : new NullableTypes.NullableString(valueToCast.ToString());                              
        case "Decimal":
          return Decimal.Parse(valueToCast.ToString());
        case "NullableDecimal":
          return valueToCast==null ? NullableTypes.NullableDecimal.Null : new NullableTypes.NullableDecimal(Decimal.Parse(valueToCast.ToString()));                                        
        case "Single":
          return (Single.Parse(valueToCast.ToString()));
        case "NullableSingle":
          return valueToCast==null ? NullableTypes.NullableSingle.Null : new NullableTypes.NullableSingle(Single.Parse(valueToCast.ToString()));                                        
        case "Boolean":
          return (Boolean.Parse(valueToCast.ToString()));
        case "NullableBoolean":
          return valueToCast==null ?  NullableTypes.NullableBoolean.Null : new NullableTypes.NullableBoolean(Boolean.Parse(valueToCast.ToString()));                                                  
        case "NullableDateTime":
          return valueToCast==null ?  NullableTypes.NullableDateTime.Null : new NullableTypes.NullableDateTime(DateTime.Parse(valueToCast.ToString()));                                                                    
        case "NullableByte":
          return valueToCast==null ?  NullableTypes.NullableByte.Null : NullableTypes.NullableByte.Parse(valueToCast.ToString());
        case "NullableGuid":
          return valueToCast==null ?  NullableTypes.NullableGuid.Null : NullableTypes.NullableGuid.Parse(valueToCast.ToString());
      }
      return valueToCast;
    }


    /// <summary>
    /// Sets a member of the bound Entity by name through IBindedEntity.GetBindTarget. Entity is
    /// cast to IBindedEntity, so the cast throws InvalidCastException when it does not implement
    /// it.
    /// </summary>
    public void SetPropertyByName(string fieldName,object value)
    {
      Debug.Assert(fieldName != null,"The fieldName wasn't supply.");

      BindTarget target=((IBindedEntity)this.Entity).GetBindTarget(fieldName);
      // GetBindTarget gives null for an unknown name, and that is reported as ApplicationException
      // naming the field.
      if (target==null)
      {
        throw new ApplicationException("Field " + fieldName + " not found.");
      }
      target.SetValue(value);
    }
    
  }
  #endregion

  /// <summary>
  /// Serializable holder of one XML string, fixed at construction.
  /// </summary>
  [Serializable]
  public class FunctionCustomData
  { 
    public readonly string Xml;

    public FunctionCustomData(string xml)
    {
      this.Xml = xml;
    }
  
  }
  #region GridData
  /// <summary>
  /// Serializable grid state: foreign key value, page position and size, record count, order column
  /// and direction, and filter. The properties only store values and check no ranges.
  /// </summary>
  [Serializable]
  public class BrowseGridData
  {
    private object fKValue;
    private int currentPage;
    private int recordCount;
    /// <summary>
    /// The instance initializer reads DefaultRowsNumber, so each new instance starts with whatever
    /// that static holds when it is constructed.
    /// </summary>
    private int pageSize = DefaultRowsNumber;
    
    private string orderColumn;
    private string orderType;
    private Filter filter;

    public BrowseGridData()
    {
    }

    /// <summary>
    /// Read once, when the type is first initialized, from config key GridDefaultRowsNumber with
    /// "5" as default, and parsed with the invariant culture. A non-numeric setting throws during
    /// type initialization, which surfaces as TypeInitializationException.
    /// </summary>
    public static int DefaultRowsNumber = Int32.Parse(Constants.ReadConfigValue("GridDefaultRowsNumber", "5"), System.Globalization.CultureInfo.InvariantCulture);

    public object FKValue
    {
      get { return fKValue; }
      set { fKValue = value; }
    }

    public int CurrentPage
    {
      get { return currentPage; }
      set { currentPage = value; }
    }
    public int RecordCount
    {
      get { return recordCount; }
      set { recordCount = value; }
    }
    public int PageSize
    {
      get { return pageSize; }
      set { pageSize = value; }
    }
    public string OrderColumn
    {
      get { return orderColumn; }
      set { orderColumn = value; }
    }

    public string OrderType
    {
      get { return orderType; }
      set { orderType = value; }
    }

    public Filter Filter
    {
      get { return filter; }
      set { filter = value; }
    }
  }
  #endregion


  #region Entity
  /// <summary>
  /// Static-only helper whose private constructor blocks instances; each method branches on
  /// IsNewEntity.
  /// </summary>
  public class EntityHelper
  {
    private EntityHelper()
    {
    }
    public static bool IsNewEntity(Type businessEntityType )
    {
      // IsSubclassOf excludes the type itself, so Entity returns false and only types deriving
      // from it count as new.
      return businessEntityType.IsSubclassOf(typeof(Entity));
    }

    public static QueryMetadata GetMetadata(Type businessEntityType)
    {
      if (IsNewEntity(businessEntityType))
      {
        return TypeCache.GetMetadata(businessEntityType);        
      }
      else
      {
        // need to instantiate the entity so that the metadata object is instantiated.
        IBindedEntity entity = (IBindedEntity) Activator.CreateInstance(businessEntityType);
        //return for Old Entities
        return entity.QueryMetadataEntity;
      }
    }

    public static void Delete(Type businessEntityType, int entityId) 
    {
      if (IsNewEntity(businessEntityType))
      {
        Entity.Delete(businessEntityType, entityId);
      }
      else
      { 
        // Older types need a public constructor taking the int id, and the created object's own
        // Delete does the removal.
        IEntity entity = (IEntity) Activator.CreateInstance(businessEntityType,new object[]{entityId});
        entity.Delete();
      }
    }

    public static IBindedEntity GetEntityFromDb(Type businessEntityType,int entityId)
    {
      if (IsNewEntity(businessEntityType))
      {
        return Entity.Get(businessEntityType, entityId);
      }
      else
      { 
        // Uses the same id constructor as Delete. A type that does not implement IBindedEntity
        // throws InvalidCastException here.
        return (IBindedEntity)Activator.CreateInstance(businessEntityType,new object[]{entityId});
      }
    }
  }
  #endregion

  /// <summary>
  /// Typed wrapper over CollectionBase that keeps Entity items in its inner List.
  /// </summary>
  public class EntityColl : CollectionBase
  {
    public Entity this[int index]
    {
      get { return (Entity) List[index]; }
      set { List[index] = value; }
    }

    public int Add(Entity value)
    {
      return List.Add(value);
    }

    public int IndexOf(Entity value)
    {
      return List.IndexOf(value);
    }

    public void Insert(int index, Entity value)
    {
      List.Insert(index, value);
    }

    public void Remove(Entity value)
    {
      List.Remove(value);
    }

    public bool Contains(Entity value)
    {
      return List.Contains(value);
    }

    public Entity[] ToArray()
    {
      Entity[] entArr=new Entity[this.Count];
      // Each slot gets the element's Clone result cast to Entity rather than the stored item; an
      // empty collection yields a zero-length array.
      for (int i=0; i<this.Count;i++)
        entArr[i]=(Entity)this[i].Clone();

      return entArr;
    }
  }
}
