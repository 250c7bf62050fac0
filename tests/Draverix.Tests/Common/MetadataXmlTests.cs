/*
 * Checks that query metadata can be read from XML and written back. J24Metadata takes its members
 * from an XML file written under Constants.MetadataDirectory, and an XmlSerializer round trip
 * through Metadatas keeps each member's settings. FilterDefinitionXml writes and reads list and
 * lookup filter definitions and parameters. The member collections must keep lookup by name in
 * step with replace, remove and clear. The metadata file has to exist before J24Metadata is
 * constructed.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Draverix.Common;
using Draverix.Common.Data;
using Draverix.Common.Util;
using Xunit;

namespace Draverix.Tests.Common
{
	/// <summary>
	/// A metadata class without members in code: they come from its file under MetadataDirectory.
	/// </summary>
	public class J24Metadata : QueryMetadata
	{
	}

	/// <summary>
	/// J24: query metadata read from XML, written and read back.
	/// </summary>
	public class MetadataXmlTests
	{
		/// <summary>
		/// Three members: Id is the key and is not nullable, Nume has length 300 and a caption with
		/// a non-ASCII letter, and Extra is Dynamic with a None filter. ViewName becomes
		/// TableName2, and PrimaryKey names the member Id, whose column is IdJ24.
		/// </summary>
		private const string MetadataXml = "<Metadatas><Metadata ViewName=\"V_J24\" TableName=\"J24\" PrimaryKey=\"Id\"><QueryMemberDefinitions>"
			+ "<QueryMemberDefinition Dynamic=\"false\" MemberName=\"Id\" ColumnName=\"IdJ24\" ColumnCaption=\"Cod\" Nullable=\"false\" Visible=\"true\" DataType=\"Int\" LoadFromDataBase=\"true\" Length=\"4\" Precision=\"10\" Scale=\"0\" />"
			+ "<QueryMemberDefinition Dynamic=\"false\" MemberName=\"Nume\" ColumnName=\"sNume\" ColumnCaption=\"Numă\" Nullable=\"true\" Visible=\"true\" DataType=\"VarWString\" LoadFromDataBase=\"true\" Length=\"300\" Precision=\"0\" Scale=\"0\" />"
			+ "<QueryMemberDefinition Dynamic=\"true\" MemberName=\"Extra\" ColumnName=\"sExtra\" ColumnCaption=\"Extra\" Nullable=\"true\" Visible=\"false\" DataType=\"String\" LoadFromDataBase=\"false\" Length=\"20\" Precision=\"0\" Scale=\"0\"><FilterDefinition Type=\"None\" /></QueryMemberDefinition>"
			+ "</QueryMemberDefinitions></Metadata></Metadatas>";

		private static void WriteMetadataFile()
		{
			// The directory is MetadataDirectory followed directly by the class's namespace, and
			// the file is named after the class, which is where J24Metadata is expected to look.
			string directory = Constants.MetadataDirectory + typeof(J24Metadata).Namespace;
			Directory.CreateDirectory(directory);
			File.WriteAllText(Path.Combine(directory, "J24Metadata.xml"), MetadataXml);
		}

		[Fact]
		public void MetadataLoadsFromXmlAndRoundTrips()
		{
			WriteMetadataFile();
			// Construction loads the XML file, so WriteMetadataFile has to run first.
			// HasDynamicFields is true because Extra is Dynamic.
			J24Metadata metadata = new J24Metadata();
			Assert.Equal(3, metadata.MemberDefinitions.Count);
			Assert.Equal("V_J24", metadata.TableName2);
			Assert.Equal("IdJ24", metadata.PrimaryKey.ColumnName);
			Assert.Equal(DataType.VarWString, metadata.MemberDefinitions["Nume"].ColumnType);
			Assert.True(metadata.HasDynamicFields);

			XmlSerializer serializer = new XmlSerializer(typeof(Metadatas));
			StringWriter writer = new StringWriter();
			// GetMetadatas wraps the metadata for the serializer. After reading back,
			// GetQueryMetadata must rebuild a J24Metadata, not a plain QueryMetadata, with length,
			// caption and the Dynamic flags kept.
			serializer.Serialize(writer, Metadatas.GetMetadatas(metadata));
			Metadatas read = (Metadatas)serializer.Deserialize(new StringReader(writer.ToString()));
			QueryMetadata back = QueryMetadata.GetQueryMetadata(read.Metadata[0]);
			Assert.IsType<J24Metadata>(back);
			Assert.Equal(3, back.MemberDefinitions.Count);
			Assert.Equal(300, back.MemberDefinitions["Nume"].Length);
			Assert.Equal("Numă", back.MemberDefinitions["Nume"].ColumnCaption);
			Assert.True(back.MemberDefinitions["Extra"].Dynamic);
			Assert.False(back.MemberDefinitions["Nume"].Dynamic);
		}

		[Fact]
		public void QueryMetadataAndParametersXmlRoundTrip()
		{
			QueryMetadata metadata = new QueryMetadata(false);
			FilterDefinition list = new FilterDefinition(FilterDefinitionType.List);
			list.ListDefinition = new ListDefinition(1, "Deschis", 2, "Închis");
			// The fourth argument is Visible; it is checked as false for Id after the round trip.
			metadata.MemberDefinitions.Add(new QueryMemberDefinition("Id", "IdJ24", "Cod", false, DataType.Int, new FilterDefinition(FilterDefinitionType.None)));
			metadata.MemberDefinitions.Add(new QueryMemberDefinition("Stare", "nStare", "Stare", true, DataType.SmallInt, list));
			FilterDefinition lookup = new FilterDefinition(FilterDefinitionType.Lookup);
			// The last argument is a type name kept as text, and it is compared unchanged after
			// the round trip.
			lookup.LookupDefinition = new LookupDefinition("V_Categorie", "Nume", "IdPK", "Draverix.Exemplu.Common.Data.Metadata.CategorieMetadata, Draverix.Exemplu.Common");
			metadata.MemberDefinitions.Add(new QueryMemberDefinition("Categorie", "IdCategorie", "Categorie", true, DataType.Int, lookup));
			metadata.PrimaryKey = metadata.MemberDefinitions["Id"];
			metadata.TableName2 = "V_J24";

			// The XML round trip must keep the table name, key, column types, visibility and both
			// filter definitions. The list keeps its two entries and is indexed by value, so
			// listBack[2] is the caption for 2.
			QueryMetadata back = FilterDefinitionXml.ReadQueryMetadata(FilterDefinitionXml.GetQueryMetadataXml(metadata));
			Assert.Equal("V_J24", back.TableName2);
			Assert.Equal("IdJ24", back.PrimaryKey.ColumnName);
			Assert.Equal(DataType.SmallInt, back.MemberDefinitions["Stare"].ColumnType);
			Assert.False(back.MemberDefinitions["Id"].Visible);
			ListDefinition listBack = back.MemberDefinitions["Stare"].FilterDefinition.ListDefinition;
			Assert.Equal(2, listBack.Count);
			Assert.Equal("Închis", listBack[2]);
			LookupDefinition lookupBack = back.MemberDefinitions["Categorie"].FilterDefinition.LookupDefinition;
			Assert.Equal("V_Categorie", lookupBack.ScreenName);
			Assert.Equal(lookup.LookupDefinition.QueryMetadata, lookupBack.QueryMetadata);

			XmlDocument parameters = new XmlDocument();
			// A Parameter element carries its filter as a child Filter element with a Type
			// attribute.
			parameters.LoadXml("<Parameters><Parameter MemberName=\"Grup\" ColumnName=\"sGrup\" ColumnCaption=\"Grup\" Visible=\"True\" DataType=\"VarWString\"><Filter Type=\"None\" /></Parameter></Parameters>");
			QueryMemberDefinition parameter = (QueryMemberDefinition)FilterDefinitionXml.GetParametersFromXml(parameters.DocumentElement)[0];
			Assert.Equal("sGrup", parameter.ColumnName);
			Assert.Equal(DataType.VarWString, parameter.ColumnType);
			Assert.Equal(FilterDefinitionType.None, parameter.FilterDefinition.FilterDefinitionType);
		}

		[Fact]
		public void MemberNamesFollowReplaceRemoveAndClear()
		{
			// Replacing by index must update lookup by name: Cod is found and Id is gone. After
			// RemoveAt, adding Cod again must return the new definition, not the old one.
			QueryMemberDefinitionCollection members = new QueryMetadata(false).MemberDefinitions;
			members.Add(new QueryMemberDefinition("Id", "IdJ24", "Cod", false, DataType.Int, FilterDefinition.NotSupported));
			members[0] = new QueryMemberDefinition("Cod", "sCod", "Cod", true, DataType.VarWString, FilterDefinition.NotSupported);
			Assert.Equal("sCod", members["Cod"].ColumnName);
			Assert.False(members.HasMember("Id"));
			members.RemoveAt(0);
			members.Add(new QueryMemberDefinition("Cod", "sCod2", "Cod", true, DataType.VarWString, FilterDefinition.NotSupported));
			Assert.Equal("sCod2", members["Cod"].ColumnName);

			// TableMemberDefinitionCollection is checked the same way, plus Clear, after which the
			// name Cod must map to the newest entry.
			TableMemberDefinitionCollection columns = new TableMemberDefinitionCollection();
			columns.Add(new TableMemberDefinition("Id", "IdJ24", DataType.Int));
			columns[0] = new TableMemberDefinition("Cod", "sCod", DataType.VarWString);
			Assert.Equal("sCod", columns["Cod"].ColumnName);
			columns.RemoveAt(0);
			columns.Add(new TableMemberDefinition("Cod", "sCod2", DataType.VarWString));
			columns.Clear();
			columns.Add(new TableMemberDefinition("Cod", "sCod3", DataType.VarWString));
			Assert.Equal("sCod3", columns["Cod"].ColumnName);
		}
	}
}
