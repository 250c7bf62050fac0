/*
 * XML shape of metadata files, read and written with XmlSerializer. A Metadatas root holds
 * Metadata elements, each with view, table, type and primary key attributes. Each Metadata element
 * also holds a QueryMemberDefinitions list whose items may contain a FilterDefinition child
 * element. The static helpers turn live QueryMetadata objects into this shape, which
 * QueryMetadata's file loading and GetQueryMetadata read back.
 */
using System;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace Draverix.Common.Data
{
  [XmlRoot(Namespace="", IsNullable=false)]
  public class Metadatas 
  {
    [XmlElement("Metadata")]
    public MetadatasMetadata[] Metadata;


    /// <summary>
    /// A null array throws ArgumentNullException. Otherwise there is one element per argument in
    /// the same order, and a zero-length array for no arguments.
    /// </summary>
    public static Metadatas GetMetadatas(params QueryMetadata[] queryMetadatas)
    {
      if (null == queryMetadatas) throw new ArgumentNullException("queryMetadatas");

      Metadatas toReturn = new Metadatas();
      toReturn.Metadata = new MetadatasMetadata[queryMetadatas.Length];

      for (int i = 0; i < queryMetadatas.Length; i++)
      {
        toReturn.Metadata[i] = MetadatasMetadata.GetMetadata(queryMetadatas[i]);
      }

      return toReturn;
    }
    
  }

  public class MetadatasMetadata 
  {
    [XmlAttribute]
    public string ViewName;

    [XmlAttribute]
    public string TableName;

    [XmlAttribute]
    public string Name;

    [XmlAttribute]
    public string PrimaryKey;

    [XmlArrayItem("QueryMemberDefinition", IsNullable=false)]
    public MetadatasMetadataQueryMemberDefinition[] QueryMemberDefinitions;


    public static MetadatasMetadata GetMetadata(QueryMetadata metadata)
    {
      MetadatasMetadata metadatas = new MetadatasMetadata();
      // Taken from TableName2, which loading fills from this attribute; a null TableName2 writes
      // no ViewName attribute.
      metadatas.ViewName = metadata.TableName2;
      metadatas.TableName = metadata.TableName;
      // Assembly-qualified name without version, e.g. "My.Ns.OrdersMetadata, My.Assembly", which
      // Type.GetType can resolve when the XML is read back.
      metadatas.Name = metadata.GetType().FullName + ", " + metadata.GetType().Assembly.GetName().Name;

      // Written only when a primary key is set; on reading, an empty attribute leaves the key
      // unset.
      if(null!=metadata.PrimaryKey )
        metadatas.PrimaryKey = metadata.PrimaryKey.MemberName;

      // Dynamic members are also in MemberDefinitions, so each member is written once, flagged.
      metadatas.QueryMemberDefinitions = new MetadatasMetadataQueryMemberDefinition[
        metadata.MemberDefinitions.Count];

      int i;
      // Index i keeps collection order, so members load back in the order they were written.
      for (i = 0; i < metadata.MemberDefinitions.Count; i++)
      {
        metadatas.QueryMemberDefinitions[i] = MetadatasMetadataQueryMemberDefinition.GetMetadatasQueryMemberDefinition(metadata.MemberDefinitions[i],metadata.MemberDefinitions[i].Dynamic);
      }


      return metadatas;
    }
  }

  public class MetadatasMetadataQueryMemberDefinition 
  {
    #region Constructors
    public MetadatasMetadataQueryMemberDefinition()
    {
    }
    /// <summary>
    /// Parameter names equal the field names, so each assignment needs this. to reach the field.
    /// </summary>
    public MetadatasMetadataQueryMemberDefinition(bool Dynamic, string MemberName, string ColumnName, 
      string ColumnCaption, bool Nullable, bool Visible, string DataType, bool LoadFromDataBase, int Length, byte Precision, byte Scale)
    {
      this.ColumnCaption = ColumnCaption;
      this.ColumnName = ColumnName;
      this.DataType = DataType;
      this.Dynamic = Dynamic;
      this.Length = Length;
      this.LoadFromDataBase = LoadFromDataBase;
      this.MemberName = MemberName;
      this.Nullable = Nullable;
      this.Precision = Precision;
      this.Scale = Scale;
      this.Visible = Visible;
    }

    #endregion

    [XmlAttribute]
    public bool Dynamic;

    [XmlAttribute]
    public string MemberName;

    [XmlAttribute]
    public string ColumnName;

    [XmlAttribute]
    public string ColumnCaption;

    [XmlAttribute]
    public bool Nullable;

    [XmlAttribute]
    public bool Visible;

    /// <summary>
    /// Enum name of the member's column type, written with ToString and parsed back
    /// case-insensitively.
    /// </summary>
    [XmlAttribute]
    public string DataType;

    [XmlAttribute]
    public bool LoadFromDataBase;

    [XmlAttribute]
    public int Length;

    [XmlAttribute]
    public byte Precision;

    [XmlAttribute]
    public byte Scale;

    /// <summary>
    /// Has no XmlAttribute, so XmlSerializer writes it as a child element, and null leaves it out.
    /// </summary>
    public MetadatasMetadataQueryMemberDefinitionFilterDefinition FilterDefinition;

    /// <summary>
    /// The @ prefix lets the parameter be named dynamic; the caller passes the member's own Dynamic
    /// flag.
    /// </summary>
    internal static MetadatasMetadataQueryMemberDefinition GetMetadatasQueryMemberDefinition(QueryMemberDefinition queryMemberDefinition, bool @dynamic)
    {
      MetadatasMetadataQueryMemberDefinition memberDefinition= new MetadatasMetadataQueryMemberDefinition(@dynamic, 
        queryMemberDefinition.MemberName, queryMemberDefinition.ColumnName,
        queryMemberDefinition.ColumnCaption, queryMemberDefinition.Nullable, queryMemberDefinition.Visible,
        queryMemberDefinition.ColumnType.ToString(), queryMemberDefinition.LoadFromDatabase, queryMemberDefinition.Length,
        queryMemberDefinition.Precision, queryMemberDefinition.Scale);
      memberDefinition.FilterDefinition = MetadatasMetadataQueryMemberDefinitionFilterDefinition.GetDefinition(queryMemberDefinition.FilterDefinition);
      return memberDefinition;
    }    
  }

  public class MetadatasMetadataQueryMemberDefinitionFilterDefinition 
  {
    [XmlAttribute]
    public string Type;

    [XmlAttribute]
    public string ViewName;

    [XmlAttribute]
    public string Display;

    [XmlAttribute]
    public string Value;

    #region Constructors
    public MetadatasMetadataQueryMemberDefinitionFilterDefinition()
    {
    }
    public MetadatasMetadataQueryMemberDefinitionFilterDefinition(string Type, string ViewName, string Display,
      string Value)
    {
      this.Display = Display;
      this.Type = Type;
      this.Value = Value;
      this.ViewName = ViewName;
    }

    #endregion

    /// <summary>
    /// A null filter gives null, which reads back as NotSupported. Type holds the enum name. Only
    /// Lookup fills Display, Value and ViewName, from the lookup's display member, value member and
    /// screen name. Other types leave them null, so those attributes are not written.
    /// </summary>
    internal static MetadatasMetadataQueryMemberDefinitionFilterDefinition GetDefinition(FilterDefinition filter)
    {

      if (null == filter) return null;
      
      MetadatasMetadataQueryMemberDefinitionFilterDefinition definition
        = new MetadatasMetadataQueryMemberDefinitionFilterDefinition();
      definition.Type = filter.FilterDefinitionType.ToString();
      //lookupdefn
      if (filter.FilterDefinitionType == FilterDefinitionType.Lookup)
      {
        definition.Display = filter.LookupDefinition.DisplayMember;
        definition.Value = filter.LookupDefinition.ValueMember;
        definition.ViewName = filter.LookupDefinition.ScreenName;
      }
      return definition;

    }

  }
}
#pragma warning restore 1591
