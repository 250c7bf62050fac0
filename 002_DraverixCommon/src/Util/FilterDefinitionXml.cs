/*
 * Turns query metadata and per-column filter definitions into XML and back. The readers turn XML
 * elements into FilterDefinition, QueryMemberDefinition and QueryMetadata objects, and
 * GetQueryMetadataXml writes the same shape out again, so metadata written here can be read back
 * by ReadQueryMetadata. The public name constants are the shared vocabulary of both directions.
 * Each QueryMember or Parameter element carries its filter as its first child element, and the
 * filter's Type attribute decides which child content is read or written. The class is stateless,
 * so calls can be made in any order.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using Draverix.Common.Data;

namespace Draverix.Common.Util
{
	public class FilterDefinitionXml
	{
		/// <summary>
		/// These names are used by both the readers and the writers, so changing one changes both
		/// the format produced and the format accepted.
		/// </summary>
		public const string RepornetQueryStatementElement	= "QueryStatement";
		public const string RepornetQueryStatementSelectType	= "SelectType";
		public const string RepornetQueryStatementColumnsList	= "ColumnsList";
		public const string RepornetQueryStatementFrom			= "From";
		public const string RepornetQueryStatementWhere			= "Where";
		public const string RepornetQueryStatementOrderBy		= "OrderBy";
		public const string RepornetQueryStatementStoredProcedure = "StoredProcedure";
		public const string RepornetQueryStatementXmlParentNode	= "xml";

		public const string RepornetQueryMetadataElement = "QueryMetadata";
		public const string RepornetQueryMetadataQueryMembersElement = "QueryMembers";
		public const string RepornetQueryMetadataQueryMember = "QueryMember";
		public const string RepornetQueryMetadataMemberName	= "MemberName";
		public const string RepornetQueryMetadataColumnName = "ColumnName";
		public const string RepornetQueryMetadataColumnCaption = "ColumnCaption";
		public const string RepornetQueryMetadataVisible = "Visible";
		public const string RepornetQueryMetadataDataType = "DataType";
		public const string RepornetQueryMetadataPrimaryKey = "PrimaryKey";

		public const string RepornetQueryMetadataFilterElement		= "Filter";
		public const string RepornetQueryMetadataFilterType			= "Type";
		public const string RepornetQueryMetadataFilterScreenName	= "ScreenName";
		public const string RepornetQueryMetadataFilterDisplayMember = "DisplayMember";
		public const string RepornetQueryMetadataFilterValueMember	= "ValueMember";
		public const string RepornetQueryMetadataFilterQueryMetadata = "FilterQueryMetadata";
		public const string RepornetQueryMetadataFilterList					= "List";
		public const string RepornetQueryMetadataFilterListValue			= "ListValue";
		public const string RepornetQueryMetadataFilterListValueValue		= "Value";
		public const string RepornetQueryMetadataFilterListValueKey			= "Key";

		public const string RepornetQueryMetadataViewNameElement = "TableName";
		public const string RepornetQueryMetadataViewName = "Name";

		public const string RepornetParametersElement	= "Parameters";
		public const string RepornetParameterElement	= "Parameter";
		public const string RepornetParameterMemberName	= "MemberName";
		public const string RepornetParameterColumnName	= "ColumnName";
		public const string RepornetParameterColumnCaption = "ColumnCaption";
		public const string RepornetParameterVisible		= "Visible";
		public const string RepornetParameterDataType	= "DataType";
		
		public static FilterDefinition GetFilterFromXmlForQueryMemberDefinition(XmlElement filterElement)
		{
			// Starts as a None filter, which is what gets returned when no element is given or
			// when the parsed type has no case below.
			FilterDefinition filterDefinition = new FilterDefinition(FilterDefinitionType.None);
			if (filterElement != null)
			{
				string filterType = filterElement.GetAttribute(FilterDefinitionXml.RepornetQueryMetadataFilterType);

				if (filterType != null)
				{
					// Enum.Parse is case-sensitive here, so the Type attribute must hold the exact
					// enum name, as GetFilterXmlForQueryMemberDefinition writes it; any other text
					// throws ArgumentException.
					switch ((FilterDefinitionType) Enum.Parse(typeof(FilterDefinitionType), filterType))
					{
						case FilterDefinitionType.List:
							// Keys and values are gathered as two separate node lists and paired
							// by position, so <ListValue Key="1" Value="Active"/> becomes the
							// entry 1 → "Active". The path literals must stay in step with the
							// List, ListValue, Key and Value constants.
							XmlNodeList listKeys	= filterElement.SelectNodes("List/ListValue/@Key");
							XmlNodeList listValues	= filterElement.SelectNodes("List/ListValue/@Value");
							Debug.Assert(listKeys.Count == listValues.Count, "The two collections must have same sizes");

							ListDefinition listDefinition = new ListDefinition();
							// The loop runs over the values list; the Debug.Assert above is
							// checked only in debug builds.
							for (int i = 0; i < listValues.Count; i++)
							{
								XmlNode xmlNodeKey		= listKeys[i];
								XmlNode xmlNodeValue	= listValues[i];
									// Keys must be integer text; a key such as "A" makes int.Parse
									// throw FormatException.
									listDefinition.Add(int.Parse(xmlNodeKey.Value), xmlNodeValue.Value);
							}
							
							filterDefinition.ListDefinition = listDefinition;
							break;
						case FilterDefinitionType.Lookup:
							string screenName			= null;
							string displayMember		= null;
							string valueMember			= null;
							string filterQueryMetadata	=  null;

							// Only direct children are scanned, matched by exact element name.
							// Unknown children are ignored, a missing part stays null, and a
							// repeated part keeps its last value.
							XmlNodeList lowLevelNodes = filterElement.ChildNodes;
							
							for (int i = 0; i < lowLevelNodes.Count; i++)
							{
								switch (lowLevelNodes[i].Name)
								{
									case FilterDefinitionXml.RepornetQueryMetadataFilterScreenName:
										screenName	= lowLevelNodes[i].InnerText;
										break;
									case FilterDefinitionXml.RepornetQueryMetadataFilterDisplayMember:
										displayMember = lowLevelNodes[i].InnerText;
										break;
									case FilterDefinitionXml.RepornetQueryMetadataFilterValueMember:
										valueMember	= lowLevelNodes[i].InnerText;
										break;
									case FilterDefinitionXml.RepornetQueryMetadataFilterQueryMetadata:
										filterQueryMetadata	= lowLevelNodes[i].InnerText;
										break;
								}// switch
							}

							filterDefinition.LookupDefinition = new LookupDefinition(screenName, displayMember, valueMember, filterQueryMetadata);
							break;
						case FilterDefinitionType.NotSupported:
							// Returns the FilterDefinition.NotSupported value in place of the
							// definition built above.
							filterDefinition = FilterDefinition.NotSupported;
							break;
					}// switch
				}// if (filterType != null)
			} // if (filterElement != null)

			return filterDefinition;
		}

		public static ArrayList GetParametersFromXml(XmlElement parametersXml)
		{
			ArrayList retVal = new ArrayList();

			// A bare name in SelectNodes matches only direct Parameter children of parametersXml,
			// not deeper ones.
			XmlNodeList nodeParameterList	= parametersXml.SelectNodes(FilterDefinitionXml.RepornetParameterElement);
			for (int i = 0; i < nodeParameterList.Count; i++)
			{
				XmlElement paramElement = (XmlElement) nodeParameterList[i];
				string memberName	= paramElement.GetAttribute(FilterDefinitionXml.RepornetParameterMemberName);
				string columnName	= paramElement.GetAttribute(FilterDefinitionXml.RepornetParameterColumnName);
				string columnCaption = paramElement.GetAttribute(FilterDefinitionXml.RepornetParameterColumnCaption);

				// bool.Parse accepts "True" or "False" in any case. A missing attribute reaches it
				// as an empty string from GetAttribute and throws FormatException, and the same
				// holds for DataType in Enum.Parse.
				bool visible		= bool.Parse(paramElement.GetAttribute(FilterDefinitionXml.RepornetParameterVisible));
				DataType datatype	= (DataType) Enum.Parse(typeof(DataType), paramElement.GetAttribute(FilterDefinitionXml.RepornetParameterDataType));
				// The filter must be the first child. With no children the value is null and the
				// member gets a None filter; a first child that is not an element, such as a
				// comment, makes the cast throw.
				XmlElement filterXmlElement = (XmlElement)paramElement.FirstChild;
				FilterDefinition filterDefinition = FilterDefinitionXml.GetFilterFromXmlForQueryMemberDefinition(filterXmlElement);

				QueryMemberDefinition queryMemberDefinition = new QueryMemberDefinition(memberName, columnName, columnCaption,
																							visible, datatype, filterDefinition);
				retVal.Add(queryMemberDefinition);
			}

			return retVal;
		}

		public static QueryMetadata ReadQueryMetadata(string queryMetadataXml)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the text is
			// parsed.
			doc.XmlResolver = null;
			doc.LoadXml(queryMetadataXml);
			// Expects a root xml element wrapping QueryMetadata, the shape
			// GetQueryMetadataXml(QueryMetadata) produces.
			QueryMetadata queryMetadata = FilterDefinitionXml.ReadQueryMetadata((XmlElement) doc.SelectSingleNode("/xml/" + FilterDefinitionXml.RepornetQueryMetadataElement));
			// The TableName element is optional; without it TableName2 becomes an empty string.
			queryMetadata.TableName2 = GetTableNameFromXmlQueryMetadata((XmlElement) doc.SelectSingleNode("/xml/" + FilterDefinitionXml.RepornetQueryMetadataElement + "/" + FilterDefinitionXml.RepornetQueryMetadataViewNameElement));

			return queryMetadata;
		}
		
		public static QueryMetadata ReadQueryMetadata(XmlElement queryMetadataXml)
		{
			QueryMetadata queryMetadata = new QueryMetadata();
			XmlNodeList nodeQueryMemberList = queryMetadataXml.SelectNodes( FilterDefinitionXml.RepornetQueryMetadataQueryMembersElement + "/" + FilterDefinitionXml.RepornetQueryMetadataQueryMember);
			
			for (int i = 0; i < nodeQueryMemberList.Count; i++)
			{
				XmlElement queryMemberElement = (XmlElement) nodeQueryMemberList[i];

				string memberName	= queryMemberElement.GetAttribute(FilterDefinitionXml.RepornetQueryMetadataMemberName);
				string columnName	= queryMemberElement.GetAttribute(FilterDefinitionXml.RepornetQueryMetadataColumnName);
				string columnCaption = queryMemberElement.GetAttribute(FilterDefinitionXml.RepornetQueryMetadataColumnCaption);
				DataType columnType	= (DataType) Enum.Parse(typeof(DataType), queryMemberElement.GetAttribute(FilterDefinitionXml.RepornetQueryMetadataDataType));
				bool visible	= bool.Parse( queryMemberElement.GetAttribute(FilterDefinitionXml.RepornetQueryMetadataVisible));

				// The filter starts as null and is filled in further down, after the definition is
				// already in the collection.
				QueryMemberDefinition queryMemberDefinition = new QueryMemberDefinition(memberName, columnName, columnCaption, visible, columnType, null);

				queryMetadata.MemberDefinitions.Add(queryMemberDefinition);

				// Any non-empty PrimaryKey value marks the member, even "False". If several
				// members carry it, the last one wins.
				string isPrimaryKey = queryMemberElement.GetAttribute(FilterDefinitionXml.RepornetQueryMetadataPrimaryKey);
				if ((isPrimaryKey != string.Empty) && (isPrimaryKey != null))
				{
					queryMetadata.PrimaryKey = queryMemberDefinition;
				}

				// Same first-child rule as in GetParametersFromXml.
				XmlElement filterXmlElement = (XmlElement) queryMemberElement.FirstChild;
				queryMemberDefinition.FilterDefinition = FilterDefinitionXml.GetFilterFromXmlForQueryMemberDefinition(filterXmlElement);
			}

			return queryMetadata;
		}

		public static string GetTableNameFromXmlQueryMetadata(XmlNode nodeViewElement)
		{
			if (nodeViewElement == null) return String.Empty;
			// A TableName element that is present must carry a Name attribute, since the
			// attribute's Value is read directly.
			return nodeViewElement.Attributes[FilterDefinitionXml.RepornetQueryMetadataViewName].Value;
		}

		public static string GetQueryMetadataXml(QueryMetadata queryMetadata)
		{
			XmlDocument doc = new XmlDocument();
			
			XmlElement xmlElement = doc.CreateElement(RepornetQueryStatementXmlParentNode);
			
			xmlElement.AppendChild(GetQueryMetadataXml(queryMetadata, doc));
				
			doc.AppendChild(xmlElement);

			// InnerXml has no XML declaration, so the result looks like
			// "<xml><QueryMetadata>…</QueryMetadata></xml>".
			return doc.InnerXml;
		}

		/// <summary>
		/// The returned element is created by doc but not attached to it, so the caller appends it
		/// where needed. Elements can only be appended inside the document that created them, which
		/// is why doc is passed in.
		/// </summary>
		public static XmlElement GetQueryMetadataXml(QueryMetadata queryMetadata, XmlDocument doc)
		{
			XmlElement queryMetadataElement = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataElement);
			
			XmlElement queryMembers = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataQueryMembersElement);
			for (int i = 0; i < queryMetadata.MemberDefinitions.Count; i++)
			{
				XmlElement queryMemberElement = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataQueryMember);
				QueryMemberDefinition qmd = queryMetadata.MemberDefinitions[i];
				queryMemberElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataMemberName, qmd.MemberName);
				queryMemberElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataColumnName, qmd.ColumnName);
				queryMemberElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataColumnCaption, qmd.ColumnCaption);
				// bool.ToString writes "True" or "False", which bool.Parse reads back unchanged.
				queryMemberElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataVisible, qmd.Visible.ToString());
				queryMemberElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataDataType, qmd.ColumnType.ToString());
				
				// This is a reference comparison, so only the exact instance held in PrimaryKey is
				// marked, and it is marked with the text "True".
				if (qmd == queryMetadata.PrimaryKey)
				{
					queryMemberElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataPrimaryKey, true.ToString());
				}

				// The filter is appended as the member's first and only child, which is where the
				// readers look for it with FirstChild.
				queryMemberElement.AppendChild(FilterDefinitionXml.GetFilterXmlForQueryMemberDefinition(qmd, doc));
				queryMembers.AppendChild(queryMemberElement);
			}
			
			queryMetadataElement.AppendChild(queryMembers);

			XmlElement viewElement = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataViewNameElement);
			// TableName is written after QueryMembers. The reader finds it by path, so its
			// position does not matter.
			viewElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataViewName, queryMetadata.TableName2);
			queryMetadataElement.AppendChild(viewElement);

			return queryMetadataElement;
		}

		private static XmlElement GetFilterXmlForQueryMemberDefinition(QueryMemberDefinition qmd, XmlDocument doc)
		{
			XmlElement filterElement = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataFilterElement);
			// qmd.FilterDefinition must not be null. The type is written as its enum name so that
			// Enum.Parse in the reader maps it back.
			filterElement.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataFilterType, qmd.FilterDefinition.FilterDefinitionType.ToString());

			// Types other than List and Lookup, such as None, get only the Type attribute and no
			// children.
			switch (qmd.FilterDefinition.FilterDefinitionType)
			{
				case FilterDefinitionType.List:
					XmlElement list = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataFilterList);
					ListDefinition listDefinition = qmd.FilterDefinition.ListDefinition;
					foreach (DictionaryEntry dictionaryEntry in listDefinition)
					{
						XmlElement listValue = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataFilterListValue);
						// Keys are written with ToString and read back with int.Parse, so only
						// integer keys survive the round trip; key 1 becomes "1" and then 1 again.
						listValue.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataFilterListValueKey, dictionaryEntry.Key.ToString());
						listValue.SetAttribute(FilterDefinitionXml.RepornetQueryMetadataFilterListValueValue, dictionaryEntry.Value.ToString());
						list.AppendChild(listValue);
					}
					filterElement.AppendChild(list);
					break;
				case FilterDefinitionType.Lookup:
					// Each lookup part goes in its own child element holding its text. The reader
					// matches these by name, so their order is free.
					XmlElement lookupScreenName = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataFilterScreenName);
					lookupScreenName.InnerText = qmd.FilterDefinition.LookupDefinition.ScreenName;
					filterElement.AppendChild(lookupScreenName);

					XmlElement lookupDisplayMember = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataFilterDisplayMember);
					lookupDisplayMember.InnerText = qmd.FilterDefinition.LookupDefinition.DisplayMember;
					filterElement.AppendChild(lookupDisplayMember);

					XmlElement lookupValueMember = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataFilterValueMember);
					lookupValueMember.InnerText = qmd.FilterDefinition.LookupDefinition.ValueMember;
					filterElement.AppendChild(lookupValueMember);

					XmlElement lookupQueryMetadata = doc.CreateElement(FilterDefinitionXml.RepornetQueryMetadataFilterQueryMetadata);
					lookupQueryMetadata.InnerText = qmd.FilterDefinition.LookupDefinition.QueryMetadata;
					filterElement.AppendChild(lookupQueryMetadata);

					break;
			}

			return filterElement;
		}
	}
}
