namespace Draverix.DataAccess {
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Data;
    using System.Xml;
    using Draverix.Common.Data;
    using Draverix.Common.Util;
    using Draverix.DataAccess.SQLStatements;
    using Draverix.DataAccess.SQLStatements.Queries;

    /// <summary>
    /// Class used to Initialize all defined queryes. This class has a single instance.
    /// This instance need no save multi-thread because the execution of several threads doesn't change the state of the object.
    /// </summary>
    public class QueryStatementManager {
        /// <summary>
        /// Statements are keyed by name, and listStatementQueryMetadata maps each statement name to
        /// its metadata type name.
        /// </summary>
        private Hashtable listStatement = new Hashtable();
        private NameValueCollection listStatementQueryMetadata = new NameValueCollection();
        private Hashtable listQueryMetadata = new Hashtable();

        private static QueryStatementManager instance;

        /// <summary>
        /// Loads every definition from the database on first use. If that fails, the type cannot be
        /// used and later access throws TypeInitializationException.
        /// </summary>
        static QueryStatementManager() {
            instance = new QueryStatementManager();

            instance.InitAllQuery();
        }

        /// <summary>
        /// For support several databases (SQL-Server, Oracle etc in the same time) the class QueryStatementManager must support multi-thread. This is needed because on the server lives only one instance but on this server work different application that use different database.
        /// 
        /// This method is implemented because for the moment we don't need what i describe earlier.
        /// </summary>
        /// <returns></returns>
        public static QueryStatementManager GetInstance() {
            // Builds a new instance and reloads every definition from the database on each call,
            // replacing the static instance only once the new one is filled, so a caller on
            // another thread never gets a half-filled instance.
            QueryStatementManager manager = new QueryStatementManager();
            manager.InitAllQuery();
            instance = manager;

            return manager;
        }

        /// <summary>
        /// Method that NEED DataAccess project. This is the second layer that take the name of a certain Query Metadata
        ///  and return all rows.
        /// </summary>
        /// <param name="queryMetadataName"></param>
        /// <returns></returns>
        public static GenericDataTable GetAllRowsByQueryMetadataName(string queryMetadataName) {
            QueryMetadata mbase = GetQueryMetadata(queryMetadataName);
            BaseQuery bq = new BaseQuery(mbase);

            return bq.GetAllRows();
        }

        /// <summary>
        /// Method that NEED DataAccess project. This is the second layer that give the name of a certain query and a query metadata and return all rows.
        /// </summary>
        /// <param name="queryMetadataName"></param>
        /// <returns></returns>
        public static GenericDataTable GetAllRowsByQueryName(string queryName, string queryMetadataName, Hashtable parameters) {
            QueryMetadata mbase = GetQueryMetadata(queryMetadataName);
            QueryStatement queryStatement = GetQueryStatement(queryName);
            BaseQuery bq = new BaseQuery();

            return bq.GetRowsWithQueryAndParam(queryStatement, mbase, parameters);
        }

        /// <summary>
        /// Method that don't NEED DataAccess project. This is the most low layer that take the name of a certain statement.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static QueryStatement GetQueryStatement(string name) {
            // Each GetInstance call reloads from the database, so this lookup loads the
            // definitions twice.
            if(!GetInstance().listStatement.Contains(name))
                throw new ApplicationException("QueryStatement '" + name + "' not found.!");

            return (QueryStatement)GetInstance().listStatement[name];
        }

        public static QueryMetadata GetQueryMetadataForQueryStatement(string queryStatementName) {
            // An unknown statement name yields null, and Type.GetType then throws
            // ArgumentNullException.
            return GetQueryMetadata(GetInstance().listStatementQueryMetadata[queryStatementName]);
        }
        /// <summary>
        /// Method that don't NEED DataAccess project. This is the second layer that give the name of a certain query metadata; it always returns true.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
		public static bool ContainsQueryMetadata(string name) {
			return true;
		}

		/// <summary>
		/// Method that don't NEED DataAccess project. This is the second layer that give the name of a certain query metadata.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static QueryMetadata GetQueryMetadata(string name) {
		    // A metadata stored in QueryMetadataDB is found by its name; otherwise the name must resolve
		    // through Type.GetType, which means an assembly-qualified name unless the type is in the
		    // calling assembly or mscorlib. The type must also have a public static field named Instance.
		    Type t = Type.GetType(name);
		    if (null == t && GetInstance().listQueryMetadata.Contains(name)) return (QueryMetadata) instance.listQueryMetadata[name];
            if (null == t) throw new ApplicationException("Metadata " + name + " could not be loaded");
		    return (QueryMetadata) t.GetField("Instance").GetValue(null);
		}

		#region Private

		private void InitAllQuery() {
			this.InternalInitAllQueryStatement();
			this.InternalInitAllQueryMetadata();
		}

        
		/// <summary>
        /// Read the init file (xml format) and parse it.
		/// </summary>
		private void InternalInitAllQueryStatement() {

			BaseQuery bqQueryStatement = new QueryStatementDBQuery();
			GenericDataTable dsStatement = bqQueryStatement.GetAllRows();

			
			foreach (DataRow row in dsStatement.Rows) {
				string xmlQueryStatemnt = row[bqQueryStatement.QueryMetadataProperty.MemberDefinitions[QueryStatementDBQueryMetadata.QueryXml].ColumnCaption] as string;
				// Rows with empty XML are skipped and register no statement.
				if (null == xmlQueryStatemnt || xmlQueryStatemnt==string.Empty) continue; 

				string queryMetadataDBName = (string)row[bqQueryStatement.QueryMetadataProperty.MemberDefinitions[QueryStatementDBQueryMetadata.QueryMetadataDBName].ColumnCaption];
				string queryStatemntName = (string)row[bqQueryStatement.QueryMetadataProperty.MemberDefinitions[QueryStatementDBQueryMetadata.Name].ColumnCaption];
				
				// NameValueCollection.Add joins values for a repeated name with a comma. The
				// Hashtable.Add below throws ArgumentException for the same duplicate instead.
				this.listStatementQueryMetadata.Add(queryStatemntName, queryMetadataDBName);

				XmlDocument xmlDocStatement = new XmlDocument();
				xmlDocStatement.LoadXml(xmlQueryStatemnt);
				// The XML must have an xml root element with a QueryStatement child. If that child
				// is missing, the cast yields null and ReadQueryStatement throws.
				QueryStatement queryStatement = this.ReadQueryStatement((XmlElement)xmlDocStatement.SelectSingleNode("/xml/QueryStatement"));
                ArrayList defParams = FilterDefinitionXml.GetParametersFromXml((XmlElement)xmlDocStatement.SelectSingleNode("/xml/Parameters"));
				listStatement.Add(queryStatemntName, queryStatement);
			}
		}

		/// <summary>
        /// Read the metadata init file (xml format) and parse it.
		/// </summary>
		private void InternalInitAllQueryMetadata() {

			BaseQuery bqQueryMetadata = new QueryMetadataDBQuery();
			GenericDataTable dsMetadata = bqQueryMetadata.GetAllRows();

			foreach (DataRow row in dsMetadata.Rows) {
				string metadata = row[bqQueryMetadata.QueryMetadataProperty.MemberDefinitions[QueryMetadataDBQueryMetadata.XmlQueryMetadata].ColumnCaption] as string;
				if (null == metadata || metadata==string.Empty) continue;

				string metadataName = (string)row[bqQueryMetadata.QueryMetadataProperty.MemberDefinitions[QueryMetadataDBQueryMetadata.Name].ColumnCaption];					

                listQueryMetadata.Add(metadataName, FilterDefinitionXml.ReadQueryMetadata(metadata));
			}
		}

		private QueryStatement ReadQueryStatement(XmlElement statementXml) {
			// Enum.Parse is case-sensitive here. A missing SelectType attribute gives an empty
			// string, which throws ArgumentException.
			QueryStatement.SelectType selectType = (QueryStatement.SelectType)Enum.Parse(typeof(QueryStatement.SelectType), statementXml.GetAttribute("SelectType"));
			string columList = statementXml.GetAttribute("ColumnsList");
			string from = statementXml.GetAttribute("From");
			string where = statementXml.GetAttribute("Where");
			string order = statementXml.GetAttribute("OrderBy");
			string storedProc = statementXml.GetAttribute("StoredProcedure");
			// GetAttribute returns an empty string, not null, for a missing attribute.
			if(storedProc == null) {
				storedProc = "";
			}
			// The parameters sit next to the statement, under /xml/Parameters, as members.
			ArrayList defParams = FilterDefinitionXml.GetParametersFromXml((XmlElement)statementXml.ParentNode.SelectSingleNode("Parameters"));
			ParameterDefinition[] parameters = new ParameterDefinition[defParams.Count];
			for (int i = 0; i < defParams.Count; i++) {
				QueryMemberDefinition parameter = (QueryMemberDefinition)defParams[i];
				parameters[i] = new ParameterDefinition(parameter.ColumnName, parameter.ColumnType);
			}
			return new QueryStatement(selectType, columList, from, where, order, parameters);
		}
		#endregion

        public static string GetQueryMetadataName(QueryMetadata metadata) {
            if (metadata == null)
                throw new ApplicationException("Metadata furnizata este nula.!");

            // A V_ prefix is dropped: V_Orders and Orders both give OrdersQueryMetadata. A null
            // TableName2 throws NullReferenceException.
            string tableName = metadata.TableName2;
            if (tableName.StartsWith("V_"))
                return tableName.Substring(2) + "QueryMetadata";
            else
                return tableName + "QueryMetadata";
        }

        /// <summary>
        /// Summary description for QueryStatementDBQuery.
        /// </summary>
        [Draverix.DataAccess.Transactions.Transaction(Draverix.DataAccess.Transactions.TransactionOption.Supported)]
        public class QueryStatementDBQuery : BaseQuery {
            public QueryStatementDBQuery() {
                this.queryMetadata = new QueryStatementDBQueryMetadata();
            }
        }
        /// <summary>
        /// Summary description for QueryStatementDBQueryMetadata.
        /// </summary>
        private class QueryStatementDBQueryMetadata : QueryMetadata {
            public static readonly string IdPK = "IdPK";
            public static readonly string QueryXml = "QueryXml";
            public static readonly string Name = "Name";
            public static readonly string IdQueryMetadataDB = "IdQueryMetadataDB";
            public static readonly string QueryMetadataDBName = "QueryMetadataDBName";
            public static readonly string ViewName = "V_QueryStatementDB";

            public QueryStatementDBQueryMetadata() {
                FillMemberDefinition();
                this.PrimaryKey = memberDefinitions[IdPK];
                this.TableName2 = ViewName;
            }

            private void FillMemberDefinition() {
                memberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdQueryStatementDB", "IdQueryStatementDB", false, DataType.Number,
                  FilterDefinition.NotSupported, false, 4, 10, 0));

                memberDefinitions.Add(new QueryMemberDefinition(QueryXml, "sQueryXml", "QueryXml", true, DataType.String,
                  FilterDefinition.NotSupported, false, int.MaxValue, 0, 0));

                memberDefinitions.Add(new QueryMemberDefinition(Name, "sName", "Name", true, DataType.StringFixedLength,
                  FilterDefinition.NotSupported, true, 255, 255, 0));

                memberDefinitions.Add(new QueryMemberDefinition(QueryMetadataDBName, "QueryMetadataDBName", "QueryMetadataDBName", true, DataType.StringFixedLength,
                  FilterDefinition.NotSupported, true, 255, 255, 0));
                memberDefinitions.Add(new QueryMemberDefinition(IdQueryMetadataDB, "IdQueryMetadataDB", "IdQueryMetadataDB", false, DataType.Number,
                  FilterDefinition.NotSupported, false, 4, 10, 0));
            }
        }


        [Draverix.DataAccess.Transactions.Transaction(Draverix.DataAccess.Transactions.TransactionOption.Supported)]
        internal class QueryMetadataDBQuery : BaseQuery {
            public QueryMetadataDBQuery() {
                this.queryMetadata = new QueryMetadataDBQueryMetadata();
            }
        }

        /// <summary>
        /// Summary description for QueryMetadataDBQueryMetadata.
        /// </summary>
        internal class QueryMetadataDBQueryMetadata : QueryMetadata {
            public static readonly string IdPK = "IdPK";
            public static readonly string XmlQueryMetadata = "XmlQueryMetadata";
            public static readonly string Name = "Name";
            public static readonly string ViewName = "QueryMetadataDB";

            public QueryMetadataDBQueryMetadata() {
                FillMemberDefinition();
                this.PrimaryKey = memberDefinitions[IdPK];
                this.TableName2 = ViewName;
            }

            private void FillMemberDefinition() {
                memberDefinitions.Add(new QueryMemberDefinition(IdPK, "IdQueryMetadataDB", "IdQueryMetadataDB", false, DataType.Number,
                  FilterDefinition.NotSupported, false, 4, 10, 0));

                memberDefinitions.Add(new QueryMemberDefinition(XmlQueryMetadata, "sXmlQueryMetadata", "XmlQueryMetadata", true, DataType.String,
                  FilterDefinition.NotSupported, false, int.MaxValue, 0, 0));

                memberDefinitions.Add(new QueryMemberDefinition(Name, "sName", "Name", true, DataType.StringFixedLength,
                  FilterDefinition.NotSupported, true, 255, 255, 0));
            }
        }

    }
}
