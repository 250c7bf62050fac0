/*
 * Serves translated strings by key from database tables, loading every language and text row at
 * construction unless the EnableLanguage setting is "False". BuildLanguageTree links each language
 * to its parent and gives each language name an empty dictionary in langMsg. BuildLanguageKeys
 * then fills those dictionaries, so it must run second. GetString searches the requested language,
 * then each ancestor in turn. It returns the key itself when the feature is off or no language on
 * the chain holds a non-null text.
 */
#define DEBUG

using System;
using System.Globalization;

using Draverix.Common;
using Draverix.Common.Data;
using Draverix.Common.Interface;
using Draverix.DataAccess.SQLStatements.Queries;

using DbLanguageTextTable = Draverix.DataAccess.DbLanguageProvider.LanguageTextQueryMetadata;

namespace Draverix.DataAccess
{
	internal class DbLanguageProvider : ILanguageProvider
	{
		/// <summary>
		/// Maps language name to node; GetString consults it only after a direct lookup misses, to
		/// pick the next language to try.
		/// </summary>
		private FallBackTree tree = new FallBackTree();

		/// <summary>
		/// Maps language name to a StringDictionary of key to text. StringDictionary keys are
		/// case-insensitive, so lookups ignore the key's case.
		/// </summary>
		private System.Collections.Hashtable langMsg = new System.Collections.Hashtable();

		private class FallBackTreeNode
		{
			public string Language;
			public FallBackTreeNode Parent = null;
		}

		private class FallBackTree
		{
			private System.Collections.Specialized.ListDictionary tree = new System.Collections.Specialized.ListDictionary();

			/// <summary>
			/// Returns the parent node, or null for a root language. A name never added throws
			/// ApplicationException, so GetString throws for an unknown language, and after
			/// Initialize ran with the setting off, when the tree is empty.
			/// </summary>
			public FallBackTreeNode GetFallBackNode(string languageId)
			{
				if(!tree.Contains(languageId))
				{
					throw new ApplicationException("Language not supported.!");
				}
				return ((FallBackTreeNode)tree[languageId]).Parent;
			}

			public void ClearTree()
			{
				tree.Clear();
			}
			public void AddNode(FallBackTreeNode node)
			{
				// ListDictionary.Add throws on a duplicate name, so two language rows with the
				// same name fail the build.
				tree.Add(node.Language, node);
			}
		}

		#region Db Tables
		[Serializable]
		private class LanguageQueryMetadata : QueryMetadata
		{
			#region Constructors
			public LanguageQueryMetadata() : base()
			{
				//metadata member definition (manual edit)
				FillMemberDefinition();

				// Must follow FillMemberDefinition, since the key is looked up among the
				// definitions it adds; the same order holds in the other metadata classes.
				this.PrimaryKey = MemberDefinitions[IdPK];

				//alias
				TableName2 = ViewName;

				//source info
				TableName = "Language";
			}
			#endregion

			#region Private Methods
			private void FillMemberDefinition()
			{
				//metadata member definition (manual edit)
				MemberDefinitions.Add(new QueryMemberDefinition(
					IdPK, 
					"IdLanguage", 
					"IdLanguage", 
					false, 
					DataType.Int32,
					FilterDefinition.NotSupported,
					false, 
					4, 
					10, 
					0));

				MemberDefinitions.Add(new QueryMemberDefinition(
					Name, 
					"sName", 
					"Name", 
					true, 
					DataType.String,
					FilterDefinition.NotSupported, 
					false, 
					50, 
					50, 
					0));

				// The parent member's lookup filter resolves ids against the language view itself,
				// so a language refers to another language.
				FilterDefinition filter1 = new FilterDefinition(FilterDefinitionType.Lookup);
				filter1.LookupDefinition = new LookupDefinition("V_Language", Name, IdPK);

				MemberDefinitions.Add(new QueryMemberDefinition(
					IdParent, 
					"IdParent", 
					"IdParent", 
					false,
					DataType.Int32,
					filter1, 
					true, 
					4, 
					10, 
					0));

				MemberDefinitions.Add(new QueryMemberDefinition(
					ParentName, 
					"ParentName", 
					"ParentName", 
					true,
					DataType.String,
					FilterDefinition.NotSupported,
					true, 
					50, 
					50, 
					0));
			}
			#endregion

			#region Public Fields
			public static readonly string IdPK = "IdPK";
			public static readonly string Name = "Name";
			public static readonly string IdParent = "IdParent";
			public static readonly string ParentName = "ParentName";
			public static readonly string ViewName = "V_Language";
			#endregion
		}

		[Serializable]
		private class LanguageKeyQueryMetadata : QueryMetadata
		{
			#region Constructors
			public LanguageKeyQueryMetadata() : base()
			{
				//metadata member definition (manual edit)
				FillMemberDefinition();

				this.PrimaryKey = MemberDefinitions[IdPK];

				//alias
				TableName2 = ViewName;

				//source info
				TableName = "LanguageKey";
			}
			#endregion

			#region Private Methods
			private void FillMemberDefinition()
			{
				//metadata member definition (manual edit)
				MemberDefinitions.Add(new QueryMemberDefinition(
					IdPK, 
					"IdLanguageKey", 
					"IdLanguageKey", 
					false, 
					DataType.Int32,
					FilterDefinition.NotSupported, 
					false, 
					4, 
					10, 
					0));

				MemberDefinitions.Add(new QueryMemberDefinition(
					Key, 
					"sKey", 
					"Key", 
					true,
					DataType.String,
					FilterDefinition.NotSupported, 
					false, 
					255, 
					255, 
					0));

				MemberDefinitions.Add(new QueryMemberDefinition(
					Description, 
					"sDescription", 
					"Description", 
					true,
					DataType.String,
					FilterDefinition.NotSupported, 
					true, 
					50, 
					50, 
					0));
			}
			#endregion

			#region Public Fields
			public static readonly string IdPK = "IdPK";
			public static readonly string Key = "Key";
			public static readonly string Description = "Description";
			public static readonly string ViewName = "V_LanguageKey";
			#endregion
		}

		/// <summary>
		/// Public and aliased as DbLanguageTextTable at the top of the file; BuildLanguageKeys
		/// reads its LanguageName, LanguageKeyKey and Text columns.
		/// </summary>
		[Serializable]
		public class LanguageTextQueryMetadata : QueryMetadata
		{
			#region Constructors
			public LanguageTextQueryMetadata() : base()
			{
				//metadata member definition (manual edit)
				FillMemberDefinition();

				this.PrimaryKey = MemberDefinitions[IdPK];

				//alias
				TableName2 = ViewName;

				//source info
				TableName = "LanguageText";
			}
			#endregion

			#region Private Methods
			private void FillMemberDefinition()
			{
				//metadata member definition (manual edit)
				MemberDefinitions.Add(new QueryMemberDefinition(
					IdPK, 
					"IdLanguageText", 
					"IdLanguageText", 
					false, 
					DataType.Int32,
					FilterDefinition.NotSupported, 
					false, 
					4, 
					10, 
					0));

				MemberDefinitions.Add(new QueryMemberDefinition(
					Text, 
					"sText", 
					"Text", 
					true,
					DataType.String,
					FilterDefinition.NotSupported, 
					true, 
					255, 
					255, 
					0));

				FilterDefinition filter1 = new FilterDefinition(FilterDefinitionType.Lookup);
				filter1.LookupDefinition = new LookupDefinition(LanguageQueryMetadata.ViewName, LanguageQueryMetadata.Name, LanguageQueryMetadata.IdPK);

				MemberDefinitions.Add(new QueryMemberDefinition(
					IdLanguage, 
					"IdLanguage", 
					"IdLanguage", 
					false,
					DataType.Int32,
					filter1, 
					false, 
					4, 
					10, 
					0));

				MemberDefinitions.Add(new QueryMemberDefinition(
					LanguageName, 
					"LanguageName", 
					"LanguageName", 
					true,
					DataType.String,
					FilterDefinition.NotSupported,
					true, 
					50, 
					50, 
					0));

				FilterDefinition filter2 = new FilterDefinition(FilterDefinitionType.Lookup);
				filter2.LookupDefinition = new LookupDefinition(LanguageKeyQueryMetadata.ViewName, LanguageKeyQueryMetadata.Key, LanguageKeyQueryMetadata.IdPK);

				MemberDefinitions.Add(new QueryMemberDefinition(
					IdLanguageKey, 
					"IdLanguageKey", 
					"IdLanguageKey", 
					false,
					DataType.Int32,
					filter2, 
					false, 
					4, 
					10, 
					0));

				MemberDefinitions.Add(new QueryMemberDefinition(
					LanguageKeyKey, 
					"LanguageKeyKey", 
					"LanguageKeyKey", 
					true,
					DataType.String,
					FilterDefinition.NotSupported, 
					true, 
					255, 
					255, 
					0));
			}
			#endregion

			#region Public Fields
			public static readonly string IdPK = "IdPK";
			public static readonly string Text = "Text";
			public static readonly string IdLanguage = "IdLanguage";
			public static readonly string LanguageName = "LanguageName";
			public static readonly string IdLanguageKey = "IdLanguageKey";
			public static readonly string LanguageKeyKey = "LanguageKeyKey";
			public static readonly string ViewName = "V_LanguageText";
			#endregion
		}
		#endregion


		#region ILanguageProvider Members

		/// <summary>
		/// Loads all data at once, so constructing the provider queries the database unless the
		/// setting is off.
		/// </summary>
		public DbLanguageProvider()
		{
			Initialize();
		}

		public void Initialize()
		{
			// Only the exact, case-sensitive string "False" disables loading; any other value
			// enables it.
			if(Constants.ReadConfigValue("EnableLanguage", "False") == "False")
				return;

			BuildLanguageTree();
			BuildLanguageKeys();
		}

		public string GetString(string key)
		{
			return GetString(key, (CultureInfo)null);
		}

		public string GetString(string key, CultureInfo cultureInfo)
		{			
			return GetString(key, GetLanguageId(cultureInfo));
		}

		/// <summary>
		/// Ignores the culture and returns "RO", so culture-based calls and a null langId search
		/// from the language named RO.
		/// </summary>
		private string GetLanguageId(CultureInfo cultureInfo)
		{
			return "RO";
		}

		/// <summary>
		/// Example: with B whose parent is A, GetString("k", "B") misses in B's dictionary.
		/// GetFallBackNode("B") yields A and the loop retries with "A". If A also lacks "k", its
		/// null parent empties langId and "k" is returned. The parent chain must be acyclic or the
		/// loop never ends.
		/// </summary>
		public string GetString(string key, string langId)
		{
			string resString;
			FallBackTreeNode searchNode;
			System.Collections.Specialized.StringDictionary strDict;

			// check language support
			if(Constants.ReadConfigValue("EnableLanguage", "False") == "False")
				return key;

			// check input argument
			if(langId == null)
			{
				langId = GetLanguageId(null);
			}

			// search for specific language 
			while (langId != string.Empty)
			{
				// search in hashTable (and validate)
				strDict = (System.Collections.Specialized.StringDictionary)langMsg[langId];
				// A stored null text counts as missing, so the search moves on to the parent
				// language.
				if(strDict != null && (resString = strDict[key]) != null)
				{
					return resString;
				}

				// retrieve fall back tree
				// get fall back node for language identifier
				searchNode = tree.GetFallBackNode(langId);
				if (searchNode == null)
				{
					// An empty langId ends the loop, so a caller passing "" gets the key back
					// without any lookup.
					langId = string.Empty;
				}
				else
				{
					langId = searchNode.Language;
				}
			}

			return key;
		}
		#endregion

		#region Private Members
		
		/// <summary>
		/// The first pass creates a node per row, indexed by the integer in column 0. The second
		/// pass links parents through that index, so a parent listed after its child is still
		/// found. The query runs before anything is cleared, so a failing read keeps the previous
		/// state.
		/// </summary>
		private void BuildLanguageTree()
		{
			// read all language info from database
			LanguageQueryMetadata dbLanguageMd = new LanguageQueryMetadata();
			BaseQuery qry = new BaseQuery(dbLanguageMd);
			GenericDataTable dataTable = qry.GetAllRows();
			
			// clear current table			
			tree.ClearTree();
			System.Collections.Hashtable indexHash = new System.Collections.Hashtable();

			// build branch nodes
			foreach (System.Data.DataRow row in dataTable.Rows)
			{
				FallBackTreeNode newNode = new FallBackTreeNode();
				newNode.Language = row[dbLanguageMd.MemberDefinitions[LanguageQueryMetadata.Name].ColumnCaption] as string;
				// Hashtable.Add throws if two rows share an id.
				indexHash.Add((int)row[0], newNode);
			}

			// fill fall back info on nodes
			langMsg.Clear();
			foreach (System.Data.DataRow row in dataTable.Rows)
			{
				FallBackTreeNode crtNode = (FallBackTreeNode)indexHash[(int)row[0]];
				// fill parent
				if(row[dbLanguageMd.MemberDefinitions[LanguageQueryMetadata.IdParent].ColumnCaption] == null || row[dbLanguageMd.MemberDefinitions[LanguageQueryMetadata.IdParent].ColumnCaption] == DBNull.Value)
				{
					crtNode.Parent = null;
				}
				else
				{
					// An IdParent with no matching row gets null from the Hashtable, making that
					// language a root.
					crtNode.Parent = (FallBackTreeNode)indexHash[(int)row[dbLanguageMd.MemberDefinitions[LanguageQueryMetadata.IdParent].ColumnCaption]];
				}
				// add node to tree
				tree.AddNode(crtNode);
				// add node to langMsg
				langMsg.Add(crtNode.Language, new System.Collections.Specialized.StringDictionary());
			}
		}

		/// <summary>
		/// Each text row goes into the dictionary of its LanguageName. A name with no loaded
		/// language makes the cast yield null, and the Add throws NullReferenceException. Calling
		/// this again without rebuilding the tree throws on the first key already present,
		/// including one differing only in case.
		/// </summary>
		public void BuildLanguageKeys()
		{
			// read all language info from database
			DbLanguageTextTable dbLanguageTextMd = new DbLanguageTextTable();
			BaseQuery qry = new BaseQuery(dbLanguageTextMd);
			GenericDataTable dataTable = qry.GetAllRows();

			foreach (System.Data.DataRow row in dataTable.Rows)
			{
				((System.Collections.Specialized.StringDictionary)langMsg[row[dbLanguageTextMd.MemberDefinitions[DbLanguageTextTable.LanguageName].ColumnCaption]]).Add((string)row[dbLanguageTextMd.MemberDefinitions[DbLanguageTextTable.LanguageKeyKey].ColumnCaption], row[dbLanguageTextMd.MemberDefinitions[DbLanguageTextTable.Text].ColumnCaption] as string);
			}
		}		
		#endregion
	}
}
