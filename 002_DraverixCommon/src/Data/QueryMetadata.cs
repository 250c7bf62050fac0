/*
 * Describes a query's members (columns, captions, types, filters, primary key) and fills that
 * description from XML. The public constructor looks for a file named after the runtime subclass
 * and loads the first Metadata element when it deserializes. GetQueryMetadata loads from an
 * element that is already deserialized, reusing a type's shared Instance when the element names
 * one. Both routes call FillMemberDefinitionFromMetadataXml, which adds every member to
 * MemberDefinitions, and dynamic ones also to dymamicMembers. It returns the view name, which ends
 * up in TableName2.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Permissions;

using Draverix.SystemFrameworks.Exceptions;

namespace Draverix.Common.Data
{
  #region QueryMetadata
  [Serializable]
  public class QueryMetadata : BaseMetadata
  {
    /// <summary>
    /// FlattenHierarchy makes the public static ViewName and Instance fields visible even when a
    /// base class declares them.
    /// </summary>
    public const BindingFlags StaticFieldBindingFlags = BindingFlags.Static | BindingFlags.Public
      | BindingFlags.FlattenHierarchy | BindingFlags.GetField;

    private string viewName;
    /// <summary>
    /// Holds the view name after loading. It stays null when nothing was loaded, until
    /// FixTableName2 fills it.
    /// </summary>
    public string TableName2;

    private bool _loadedFromMetadata;

    #region Proprietati
    protected string _viewName
    {
      get { return this.viewName; }
    }

    public QueryMemberDefinitionCollection MemberDefinitions
    {
      get
      {
        return memberDefinitions;
      }
    }

    public override MemberDefinitionBase PrimaryKey
    {
      get
      {
        return primaryKey;
      }
      set
      {
        primaryKey = value;
      }
    }

    /// <summary>
    /// Returns a member by its name
    /// </summary>
    public override MemberDefinitionBase this[string memberName]
    {
      get
      {
        return memberDefinitions[memberName];
      }
    }
    #endregion

    public override bool HasDynamicFields
    {
      get { return this.dymamicMembers.Count > 0; }
    }

    public bool HasMember(string memberName)
    {
      return memberDefinitions.HasMember(memberName);
    }

    protected bool loadedFromMetadata
    {
      get { return this._loadedFromMetadata; }
    }

    protected QueryMemberDefinitionCollection memberDefinitions = new QueryMemberDefinitionCollection();

    /// <summary>
    /// Keyed by MemberName; holds the same QueryMemberDefinition objects as MemberDefinitions, for
    /// the members flagged Dynamic.
    /// </summary>
    public Dictionary<string, QueryMemberDefinition> dymamicMembers = new Dictionary<string, QueryMemberDefinition>();

    /// <summary>
    /// With false nothing is loaded and TableName2 stays null. With true, a missing, unreadable or
    /// empty file leaves loadedFromMetadata false, and TableName2 null because viewName was never
    /// set.
    /// </summary>
    public QueryMetadata(bool loadFromMetadata)
    {
      if (loadFromMetadata)
      {
        Metadatas metadata = this.ReadMetadataFromFile();

        if (metadata != null && metadata.Metadata != null && metadata.Metadata.Length > 0)
        {
          // Only the first Metadata element is used; further elements in the file are ignored.
          viewName = this.FillMemberDefinitionFromMetadataXml(metadata.Metadata[0]);
          this._loadedFromMetadata = true;
        }
        else
        {
          this._loadedFromMetadata = false;
        }
        this.TableName2 = this._viewName;
      }
    }

    public QueryMetadata() : this(true) { }

    /// <summary>
    /// Rebuilds TableName2
    /// </summary>
    public void FixTableName2()
    {
      // Keeps an existing value; otherwise it reads the public static ViewName field of the
      // runtime type, where the instance argument is ignored because the field is static.
      if (null != this.TableName2) return;

      FieldInfo fld=this.GetType().GetField("ViewName",StaticFieldBindingFlags);
      this.TableName2 = (string)fld.GetValue(this);
    }

    /// <summary>
    /// Prefers the public static Instance field, so callers share one object per type. Without that
    /// field a new instance is built, and the parameterless constructor reads the type's XML file.
    /// </summary>
    public static QueryMetadata GetInstance(System.Type metadataType)
    {
      FieldInfo fld=metadataType.GetField("Instance",StaticFieldBindingFlags);
      if(fld!=null)
        return (QueryMetadata)fld.GetValue(null);
      else
        return (QueryMetadata)Activator.CreateInstance(metadataType);
    }

    public QueryMemberDefinition GetByColumnCaption(string columnCaption)
    {
      // Returns the first member in collection order whose caption matches exactly (ordinal,
      // case-sensitive); with no match it throws BaseApplicationException.
      foreach (QueryMemberDefinition mbr in this.MemberDefinitions)
      {
        if (mbr.ColumnCaption == columnCaption)
        {
          return mbr;
        }
      }
      throw new BaseApplicationException("Nu s-a gasit coloana " + columnCaption);
    }

    private Metadatas ReadMetadataFromFile()
    {
      Type type = this.GetType();
      // Path is <MetadataDirectory><Namespace><separator><TypeName>.xml, e.g.
      // Meta/My.Ns/Orders.xml: one folder per namespace.
      string fileName = string.Format("{0}{2}{1}{3}.xml", Constants.MetadataDirectory, Path.DirectorySeparatorChar, type.Namespace, type.Name);

      // A missing file is only traced, and the constructor treats null as not loaded.
      if (!File.Exists(fileName))
      {
        Trace.WriteLine("Nu exista fisier xml pentru entitatea:" + type.FullName);
        return null;
      }

      // Any read or deserialize failure, including the InvalidOperationException from
      // ReadMetadata, is swallowed and returned as null, the same as a missing file.
      try
      {
        return ReadMetadata(fileName);
      }
      catch (Exception)
      {
        return null;
      }
    }


    private string FillMemberDefinitionFromMetadataXml(MetadatasMetadata metadata)
    {
      // Sets the inherited TableName; the ViewName returned at the end goes to TableName2 through
      // the caller.
      this.TableName = metadata.TableName;
      foreach (MetadatasMetadataQueryMemberDefinition queryMember in metadata.QueryMemberDefinitions)
      {
        QueryMemberDefinition member= new QueryMemberDefinition(queryMember.MemberName,queryMember.ColumnName,queryMember.ColumnCaption,
        queryMember.Visible,this.GetColummnType(queryMember.DataType),
        this.GetFilterDefinition(queryMember.FilterDefinition),queryMember.Nullable,
        queryMember.Length,queryMember.Precision,queryMember.Scale,queryMember.LoadFromDataBase,queryMember.Dynamic);

        memberDefinitions.Add(member);

        if(queryMember.Dynamic)
        {
          // Dictionary.Add throws ArgumentException on a repeated MemberName, which is why
          // GetQueryMetadata clears this before reloading.
          this.dymamicMembers.Add(queryMember.MemberName,
            member);
        }
      }

      if (!string.IsNullOrEmpty(metadata.PrimaryKey))
      {
        // The attribute holds a member name and is looked up in the collection just filled, so it
        // must match one of the MemberName values.
        this.PrimaryKey = this.memberDefinitions[metadata.PrimaryKey];
      }

      return metadata.ViewName;
    }

    /// <summary>
    /// Does not chain to this(true), so no file is read and the members come only from the given
    /// element.
    /// </summary>
    private QueryMetadata(MetadatasMetadata metadata)
    {
      this.LoadFrom(metadata);
    }

    private void LoadFrom(MetadatasMetadata metadata)
    {
      viewName = FillMemberDefinitionFromMetadataXml(metadata);
      this.TableName2 = _viewName;

      this._loadedFromMetadata = true;
    }


    [ReflectionPermission(SecurityAction.Demand, Flags = ReflectionPermissionFlag.AllFlags) ]
    public static QueryMetadata GetQueryMetadata(MetadatasMetadata metadata)
    {
      if (null == metadata) throw new ArgumentNullException("metadata");

      // Without a Name, the element goes into a fresh instance. A Name is resolved by
      // Type.GetType, which accepts the "FullName, AssemblyName" form written by
      // MetadatasMetadata.GetMetadata. An unresolved name falls back to a plain QueryMetadata.
      if (string.IsNullOrEmpty(metadata.Name)) return new QueryMetadata(metadata);

      Type type = Type.GetType(metadata.Name);
      QueryMetadata toReturn;
      if (null != type)
      {
        // Reuses the shared Instance of the named type, else a new one. The collections are cleared
        // first, because LoadFrom appends and would throw on duplicate names.
        toReturn = GetInstance(type);
        //LessonLearned: be carefull to clear the existing member definitions and dynamic fields
        toReturn.dymamicMembers.Clear();
        toReturn.memberDefinitions.Clear();
      }
      else
        toReturn = new QueryMetadata();
      
      // LoadFrom also sets TableName2 and marks the instance as loaded from metadata.
      toReturn.LoadFrom(metadata);
      return toReturn;
    }

    private DataType GetColummnType(string dataType)
    {

      // Case-insensitive, so the XML may use any casing of a DataType name; an unknown name throws
      // ArgumentException.
      return (DataType)Enum.Parse(typeof(DataType),dataType,true);
    }


    /// <summary>
    /// Creates a table mapping for a DataAdapter based on MemberDefinitions
    /// </summary>
    public ITableMapping GetTableMappings()
    {
      // Both the source table and the dataset table use GenericDataTable.TableName.
      ITableMapping tableMapping = null;

      // in case of fixed entities
      tableMapping = new DataTableMapping(GenericDataTable.TableName, GenericDataTable.TableName);

      // Each member maps its database ColumnName to its MemberName, so filled columns take member
      // names, e.g. source column ORDER_ID becomes OrderId.
      foreach (QueryMemberDefinition memberDefinition in MemberDefinitions)
        tableMapping.ColumnMappings.Add(memberDefinition.ColumnName, memberDefinition.MemberName);

      return tableMapping;
    }

    private FilterDefinition GetFilterDefinition(MetadatasMetadataQueryMemberDefinitionFilterDefinition filterDef)
    {
      // A missing filter element or Type "NotSupported" gives the shared NotSupported definition.
      // Other values are parsed case-sensitively, so a wrong casing throws ArgumentException.
      if (filterDef == null || filterDef.Type == FilterDefinitionType.NotSupported.ToString())
      {
        return FilterDefinition.NotSupported;
      }
      else
      {
        return new FilterDefinition((FilterDefinitionType)Enum.Parse(typeof(FilterDefinitionType), filterDef.Type, false));
      }
    }

    private static Metadatas ReadMetadata(string fileName)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(Metadatas));

      using (StreamReader reader = new StreamReader(fileName))
      {
        using (XmlTextReader xr = new XmlTextReader(reader))
        {
          // A null XmlResolver stops the reader from fetching external DTDs or entities named in
          // the file.
          xr.XmlResolver = null;

          // CanDeserialize checks that the root element matches Metadatas before deserializing.
          if (!serializer.CanDeserialize(xr))
          {
            throw new InvalidOperationException(String.Format("Xml metadata file '{0}' could not be deserialized", fileName));
          }

          return (Metadatas) serializer.Deserialize(xr);
        }
      }
    }
  }
  #endregion

}
