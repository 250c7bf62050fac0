/*
 * Builds and runs parameterised SELECT queries over one table described by a QueryMetadata: row
 * sets, Count/Sum/Max scalars, single-row lookups, existence checks, IN and NOT IN lists, and BLOB
 * columns. Most entry points pack their arguments into a flat array of alternating member names
 * and values. GetWhere turns that array into a WHERE fragment, and SetParameters binds the values
 * by member name through QueryRunner.SetParameter, so both must walk the array in the same order.
 * CreateQueryStatement combines the fragment with a field list, the quoted table name, the current
 * OrderBy and selectType. CreateQueryRunner adds the instance's filter and paging, and the method
 * that creates a runner also disposes it. Paging, ordering, filter and select type are instance
 * state, so values set by one call stay in force for later calls on the same object.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using Draverix.Common.Data;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess.SQLStatements.Queries
{
    /// <summary>
    /// Every query method reads column names or the table name from queryMetadata, so it must be
    /// set before any query runs, either through the protected constructor or through
    /// QueryMetadataProperty.
    /// </summary>
    public class BaseQueryRows : IBaseQuery
    {
        /// <summary>
        /// These are the logical operators that GetWhere places between the name/value conditions;
        /// the AND and OR helpers below choose one of them.
        /// </summary>
        private const string And = "AND";
        private const string Or = "OR";
        /// <summary>
        /// A zero-length pair array shared by the unfiltered calls; nothing writes to it, so one
        /// instance serves all of them.
        /// </summary>
        private static readonly object[] EmptyObjectArray = new object[0];

        /// <summary>
        /// The offset and row count are copied into every runner that CreateQueryRunner builds.
        /// Both start at 0 and are not reset after a query, so a value set for one call also limits
        /// the next.
        /// </summary>
        private int startRecord;
        private int noRecords;
        /// <summary>
        /// Becomes the ORDER BY of each statement that CreateQueryStatement builds; the OrderBy
        /// helpers below overwrite it and leave it set.
        /// </summary>
        private string orderBy;
        /// <summary>
        /// An extra Filter handed to each QueryRunner alongside the WHERE fragment generated here.
        /// </summary>
        protected Filter filter;
        /// <summary>
        /// The select kind captured by CreateQueryStatement;
        /// GetAllRowsByColumnValueWithSelectDistinct sets it to SelectDistinct and no code here
        /// sets it back.
        /// </summary>
        protected QueryStatement.SelectType selectType;
        protected QueryMetadata queryMetadata;

        /// <summary>
        /// Used when the metadata is known at construction; the public parameterless constructor
        /// leaves the metadata null until QueryMetadataProperty is assigned.
        /// </summary>
        protected internal BaseQueryRows(QueryMetadata qryMetadata)
        {
            this.queryMetadata = qryMetadata;
        }

        public BaseQueryRows()
        {
            
        }

        public QueryMetadata QueryMetadataProperty
        {
            get
            {
                return queryMetadata;
            }
            set
            {
                queryMetadata = value;
            }
        }

        #region Proprietati de BaseQuery

        /// <summary>
        /// Indicele inregistrarii din set de la care se incepe sa se returneze inregistrari
        /// </summary>
        public int StartRecord
        {
            get { return startRecord; }
            set { startRecord = value; }
        }

        /// <summary>
        /// Numarul de inregistrari care se returneaza.
        /// </summary>
        public int NoRecords
        {
            get { return noRecords; }
            set { noRecords = value; }
        }

        /// <summary>
        /// Obtine sau seteaza ordinea de sortare a rezultatelor 
        /// </summary>
        public string OrderBy
        {
            get { return orderBy; }
            set { orderBy = value; }
        } 

        public virtual Filter Filter
        {
            get { return filter; }
            set { filter = value; }
        }
         
        #endregion

        /// <summary>
        /// Returns a Filter with two ANDed conditions on the same integer column that keep values
        /// from -1 through 3 inclusive; for example 0 and 3 pass while 4 and -2 do not. The bounds
        /// are formatted as text before being stored in Value1.
        /// </summary>
        protected Filter BuildFilterForVersion(string FilterColumnName)
        {
            int versionLow = -1;
            int versionHigh = 3;

            FilterCondition fcVersionLow = new FilterCondition();
            fcVersionLow.ConditionType = ConditionType.GreaterThanOrEqual;
            fcVersionLow.ColumnType = DataType.Integer;
            fcVersionLow.ColumnName = FilterColumnName;
            fcVersionLow.LogicalOperator = LogicalOperator.And;
            fcVersionLow.Value1 = String.Format("{0}", versionLow);

            FilterCondition fcVersionHigh = new FilterCondition();
            fcVersionHigh.ConditionType = ConditionType.LessOrEqual;
            fcVersionHigh.ColumnType = DataType.Integer;
            fcVersionHigh.ColumnName = FilterColumnName;
            fcVersionHigh.LogicalOperator = LogicalOperator.And;
            fcVersionHigh.Value1 = String.Format("{0}", versionHigh);

            FilterCondition[] fcVersion = new FilterCondition[]
				{ fcVersionLow, fcVersionHigh };

            return new Filter(fcVersion);
        }

        protected QueryStatement ApplyOrderByToQueryStatement(
            QueryStatement queryStatement, QueryMetadata queryMetadata)
        {
            // Works on a clone, so the caller's statement keeps its original order and only the
            // returned copy changes.
            QueryStatement queryStatementClone = queryStatement.Clone();
            if (OrderBy != null && OrderBy != String.Empty)
            {
                // A non-empty OrderBy property replaces any order the statement already had.
                queryStatementClone.OrderBy = OrderBy;
                // The primary key is appended as a descending tiebreaker only when the upper-cased
                // key name followed by a space is missing. Commas are turned into spaces and a
                // trailing space is added first, so for key Id both 'Name, Id' and 'Id DESC'
                // already count as containing it, while 'Name' becomes 'Name, Id DESC'.
                if (queryMetadata.PrimaryKey != null && queryMetadata.PrimaryKey.ColumnName != null &&
                    queryMetadata.PrimaryKey.ColumnName != String.Empty &&
                    (queryStatementClone.OrderBy.Replace(",", " ") + " ").ToUpper().IndexOf(queryMetadata.PrimaryKey.ColumnName.ToUpper()	+ " ") == -1)
                {
                    queryStatementClone.OrderBy = queryStatementClone.OrderBy + ", " + queryMetadata.PrimaryKey.ColumnName + " DESC";

                }
            }
            else
            {
                // With no OrderBy property the statement's own order is kept and the key is
                // appended to it. For key Id, a statement order of 'Name' gives 'Name, Id DESC'
                // and an empty one gives 'Id DESC'. Without a key column name the clone keeps its
                // order unchanged.
                if (queryMetadata.PrimaryKey != null && queryMetadata.PrimaryKey.ColumnName != null &&
                    queryMetadata.PrimaryKey.ColumnName != String.Empty)
                {
                    if(queryStatementClone.OrderBy != null && queryStatementClone.OrderBy != String.Empty)
                    {
                        queryStatementClone.OrderBy += ", ";
                    }
                    else
                    {
                        // Replaces a null order with an empty string, so the key is appended
                        // without a leading separator.
                        queryStatementClone.OrderBy = String.Empty;
                    }

                    queryStatementClone.OrderBy = queryStatementClone.OrderBy + queryMetadata.PrimaryKey.ColumnName + " DESC";

                }
            }
            
            return queryStatementClone;
        }


        /// <summary>
        /// Applies the same tiebreaker rule as ApplyOrderByToQueryStatement but rewrites the
        /// OrderBy property itself. Every statement this object builds afterwards therefore carries
        /// the key order.
        /// </summary>
        protected void ApplyOrderByPkDesc()
        {
            if (OrderBy != null && OrderBy != String.Empty)
            {
                if (queryMetadata.PrimaryKey != null && queryMetadata.PrimaryKey.ColumnName != null &&
                    queryMetadata.PrimaryKey.ColumnName != String.Empty &&
                    (OrderBy.Replace(",", " ") + " ").ToUpper().IndexOf(queryMetadata.PrimaryKey.ColumnName.ToUpper() + " ") == -1)
                {
                    OrderBy = OrderBy + ", " + queryMetadata.PrimaryKey.ColumnName + " DESC";

                }
            }
            else
            {
                if (queryMetadata.PrimaryKey != null && queryMetadata.PrimaryKey.ColumnName != null &&
                    queryMetadata.PrimaryKey.ColumnName != String.Empty)
                {
                    // OrderBy is null or empty in this branch, and string concatenation treats
                    // null as empty, so the result is just the key column followed by DESC.
                    OrderBy = OrderBy + queryMetadata.PrimaryKey.ColumnName + " DESC";
                }
            }
        }
        
        protected QueryRunner CreateQueryRunner(QueryStatement statement)
        {
            // The runner captures the filter, start record and record count as they are when it is
            // created.
            return new QueryRunner(statement, this.filter, this.startRecord, this.noRecords);
        }

        protected QueryRunner CreateQueryRunner(QueryStatement statement, object[] paramValues)
        {
            QueryRunner qr = CreateQueryRunner(statement);
            // If binding a parameter throws, the runner is disposed and the exception rethrown. A
            // runner only leaves this method with all pairs bound, and the caller then owns it and
            // must dispose it.
            try
            {
                SetParameters(qr, paramValues);
            }
            catch
            {
                qr.Dispose();
                throw;
            }
            
            return qr;
        }

        protected QueryStatement CreateQueryStatement(string fields, string where)
        {
            // The table name is wrapped in the database identifier prefix and suffix. The current
            // selectType and OrderBy are read at this moment, so they must be set before the
            // statement is built.
            return new QueryStatement(selectType, fields, 
                Database.IdentifierPrefix + queryMetadata.TableName2 + Database.IdentifierSufix, 
                where, OrderBy, queryMetadata);
        }

        ///<summary>
        /// filtreaza dupa valoarea paramValues
        /// paramValues contine perechi de campuri, de tipul
        /// memberName1, columnValue1, memberName2, columnValue2, ...
        /// unde memberName sunt string si reprezinta denumiri de membri in  QueryMemberDefinition
        /// </summary>
        /// <returns>QueryStatement</returns>
        protected QueryStatement CreateQueryStatement(string fields, string where, string logicalOperator, params object[] paramValues)
        {
            // An empty pair array leaves the caller's where untouched. Otherwise the pair
            // conditions come first and a non-empty where is appended after ' AND '. For example,
            // one pair on member Name plus the where 'A > 1' gives the Name condition followed by
            // ' AND A > 1'.
            if (paramValues.Length > 0)
            {
                StringBuilder sb = GetWhere(logicalOperator, paramValues);
                if (where.Length > 0)
                {
                    sb.Append(" AND ");
                    sb.Append(where);
                }

                where = sb.ToString();
            }

            return CreateQueryStatement(fields, where);
        }

        /// <summary>
        /// The shared guard for pair arrays of odd length, which cannot be split into name/value
        /// pairs.
        /// </summary>
        private void ThrowInvalidFilter()
        {
            throw new ArgumentException("Parametrii se paseaza perechi: columnName, columnValue.");
        }

        protected StringBuilder GetWhere(string logicalOperator, params object[] paramValues)
        {
            // An odd count means one name has no value, so the whole array is rejected before any
            // SQL is written.
            if (paramValues.Length % 2 != 0)
            {ThrowInvalidFilter();}
            // Builds one parenthesised condition per pair and joins them with logicalOperator. The
            // member name is mapped to its column through queryMetadata, and the parameter
            // placeholder is the parameter prefix followed by that column name. An empty array
            // yields an empty builder.
            StringBuilder sb = new StringBuilder(String.Empty);
            for (int i = 0, n = paramValues.Length / 2; i < n; i++)
            {
                // Every even position must hold a string. A null or non-string entry fails, and
                // the message gives its index, for example 2 for the second pair.
                string memberName = paramValues[2 * i] as string;

                if (memberName == null)
                {
                    throw new ApplicationException(
                        "Parametrul " + (2 * i) + " este null sau nu este string.!!");
                }

                // Callers pass member names, never raw column names; the metadata indexer supplies
                // the column used in the SQL text.
                string columnName = queryMetadata[memberName].ColumnName;

                // Daca paramValues[2*i+1] == null, atunci pe SQL trebuie
                // pus nume_camp = null, nu nume_camp = ?. De fapt, pe SQL
                // trebuie pus nume_camp IS NULL.
                // Aceasta trebuie facuta in WHERE-ul queryStatement-ului.

                if (paramValues[2 * i + 1] == null)
                {
                    // A null value is written as IS NULL with no placeholder, because '= NULL'
                    // matches no row in SQL. SetParameters still passes the null value to the
                    // runner under that member name.
                    sb.AppendFormat(" ({1}{0}{2} IS NULL ) ", columnName,
                        Database.IdentifierPrefix, Database.IdentifierSufix);
                }
                else
                {
                    sb.AppendFormat(" ({3}{0}{4} = {1}{2}) ", columnName,
                        Database.ParameterPrefix, columnName,
                        Database.IdentifierPrefix, Database.IdentifierSufix);
                }

                // Adds no operator after the last pair, so the fragment never ends with a dangling
                // AND or OR.
                if (i != n - 1)
                {
                    sb.Append(" ");
                    sb.Append(logicalOperator);
                    sb.Append(" ");
                }
            }
            return sb;
        }

        /// <summary>
        /// Pune parametrii in QueryRunner. 
        /// </summary>
        /// <param name="qr">QueryRunner-ul</param>
        /// <param name="paramValues">Perechile de nume de membru si valoare.</param>
        protected static void SetParameters(QueryRunner qr, params object[] paramValues)
        {
            // Reads the same alternating layout as GetWhere; a trailing odd element is skipped by
            // the integer division, and a name that is not a string fails at the cast.
            for (int i = 0, n = paramValues.Length / 2; i < n; i++)
            {
                qr.SetParameter((string)paramValues[2*i], paramValues[2*i+1]);																														 
            }
        }

        /// <summary>
        /// Execută o funcţie de tip table pe server cu câmpurile provenite din metadatele obiectului curent.
        /// Exemplu functionCall: "dbo.GetStats(?,?,?,?,?)"
        /// </summary>
        /// <param name="functionCall">Function call.</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public GenericDataTable ExecuteTableFunction(string functionCall, params object[] parameters)
        {
            // Builds a '*' statement and then replaces its FROM with the function call, so the
            // table name from the metadata is not used. The parameters are bound through
            // SetParameters and are therefore read as alternating name/value pairs.
            QueryStatement statement = CreateQueryStatement("*", String.Empty);
            statement.From = functionCall;
            using (QueryRunner queryRunner = CreateQueryRunner(statement, parameters))
            {
                // The result is shaped by this object's metadata, so the function has to return
                // columns that match it.
                return queryRunner.Execute(this.queryMetadata);
            }
        }


        /// <summary>
        /// Returneaza toate inregistrarile din tabel.
        /// </summary>
        /// <returns></returns>
        public virtual GenericDataTable GetAllRows()
        {
            // No pairs means no WHERE of its own; the filter, paging and OrderBy of the object
            // still apply.
            return GetAllRowsByColumnValue(EmptyObjectArray);
        }

        protected GenericDataTable GetAllRowsWhere(string where)
        {
            // The where fragment is passed through unchanged, with no pair conditions added before
            // it.
            return GetAllRowsByColumnValueWhere(where, And, EmptyObjectArray);
        }


        protected GenericDataTable GetAllRowsWhereAndByColumn(string where, string memberName, object columnValue)
        {
            return GetAllRowsByColumnValueWhere(where, And, memberName, columnValue);
        }

        protected int GetIntByColumnValue(ScalarInfo scalarInfo, string logicalOperator, params object[] paramValues)
        {
            // Convert.ToInt32 turns a null scalar into 0 and throws when the value cannot be
            // converted.
            return Convert.ToInt32(GetScalarByColumnValue(scalarInfo, logicalOperator, paramValues));
        }

        /// <summary>
        /// Returneaza numarul de inregistrari dintr-un tabel, in functie de filter.
        /// </summary>
        /// <returns></returns>
        protected int GetAllRowsCountByColumnValue(params object[] paramValues)
        {
            // Without a primary key the member name is empty, and GetScalarByColumnValue then
            // emits Count(*). With a key it counts that column, for example Count(Id), which skips
            // rows where the key is NULL.
            string pkMemberName =
                queryMetadata.PrimaryKey == null ? String.Empty : queryMetadata.PrimaryKey.MemberName;

            return GetIntByColumnValue(new ScalarInfo(Function.Count, pkMemberName), And, paramValues);
        }

        protected int GetAllRowsCountByColumnValue(string memberName, object columnValue)
        {
            // The fixed-arity count overloads pack their arguments into the pair array in argument
            // order, so the first name is paired with the first value.
            return GetAllRowsCountByColumnValue(new object[]{memberName, columnValue});
        }

        protected int GetAllRowsCount()
        {
            return GetAllRowsCountByColumnValue(EmptyObjectArray);
        }

        protected int GetAllRowsCountByColumnValue(
            string memberName, object columnValue, string memberName2, object columnValue2)
        {
            return GetAllRowsCountByColumnValue(new object[]{memberName, columnValue, memberName2, columnValue2});
        }

        protected int GetAllRowsCountByColumnValue(
            string memberName, object columnValue, string memberName2, object columnValue2, 
            string memberName3, object columnValue3)
        {
            return GetAllRowsCountByColumnValue(
                new object[]{memberName, columnValue, memberName2, columnValue2, memberName3, columnValue3});
        }

        protected int GetAllRowsCountByColumnValue(
            string memberName, object columnValue, string memberName2, object columnValue2, 
            string memberName3, object columnValue3, string memberName4, object columnValue4)
        {
            return GetAllRowsCountByColumnValue(
                new object[]{memberName, columnValue, memberName2, columnValue2, 
                                memberName3, columnValue3, memberName4, columnValue4});
        }

        protected object GetAllRowsSumByColumnValue(string memberNameSum, object[] paramValues)
        {
            // Returns the raw Sum scalar over the column mapped from memberNameSum, filtered by
            // the ANDed pairs and not converted.
            return GetScalarByColumnValue(new ScalarInfo(Function.Sum, memberNameSum), And, paramValues); 
        }

        protected object GetAllRowsSumByColumnValue(string memberNameSum, string memberName, object columnValue)
        {
            return GetAllRowsSumByColumnValue(memberNameSum, new object[] { memberName, columnValue });
        }

        protected object GetAllRowsSumByColumnValue(
            string memberNameSum, string memberName1, object columnValue1, string memberName2, object columnValue2)
        {
            return GetAllRowsSumByColumnValue(
                memberNameSum, new object[] { memberName1, columnValue1, memberName2, columnValue2 });
        }

        protected object GetAllRowsMaxByColumnValue(string memberNameMax, object[] paramValues)
        {
            // Returns the raw Max scalar over the column mapped from memberNameMax, with the pairs
            // ANDed as the filter.
            return GetScalarByColumnValue(new ScalarInfo(Function.Max, memberNameMax), And, paramValues);
        }

        protected object GetAllRowsMaxByColumnValue(string memberNameMax, string memberName, object columnValue)
        {
            return GetAllRowsMaxByColumnValue(memberNameMax, new object[] { memberName, columnValue });
        }

        protected object GetAllRowsMaxByColumnValue(
            string memberNameMax, string memberName, object columnValue, 
            string memberName2, object columnValue2)
        {
            return GetAllRowsMaxByColumnValue(
                memberNameMax, new object[] { memberName, columnValue, memberName2, columnValue2 });
        }

        protected object GetAllRowsMaxByColumnValue(
            string memberNameMax, string memberName, object columnValue, 
            string memberName2, object columnValue2, 
            string memberName3, object columnValue3)
        {
            return GetAllRowsMaxByColumnValue(memberNameMax, 
                new object[] { memberName, columnValue, memberName2, columnValue2, 
                memberName3, columnValue3 });
        }


        protected GenericDataTable GetAllRowsByColumnValue(params object[] paramValues)
        {
            // This is the AND variant; GetAllRowsByColumnValueOr below differs only in joining the
            // pairs with OR.
            return GetAllRowsByColumnValueWhere(string.Empty, And, paramValues);
        }

        protected GenericDataTable GetAllRowsByColumnValueOr(params object[] paramValues)
        {
            return GetAllRowsByColumnValueWhere(string.Empty, Or, paramValues);
        }

        protected GenericDataTable GetAllRowsByColumnValueWhere(string where, string logicalOperator, params object[] paramValues)
        {
            // The field list comes from the object's metadata, and the same metadata shapes the
            // returned table.
            string fields = SqlBuilderFromMetadata.GetFieldList(this.queryMetadata);
            return GetAllRowsFieldsByColumnValue(this.queryMetadata, fields, where, logicalOperator, paramValues);
        }

        protected GenericDataTable GetAllRowsFieldsByColumnValue(
            QueryMetadata metadata, string fields, string where, string logicalOperator, params object[] paramValues)
        {
            // The statement and the runner are built from the same array, so the WHERE conditions
            // and the bound values come from a single source. The metadata argument only shapes
            // the result.
            QueryStatement statement = CreateQueryStatement(fields, where, logicalOperator, paramValues);
            using (QueryRunner queryRunner = CreateQueryRunner(statement, paramValues))
            {
                return queryRunner.Execute(metadata);
            }
        }

        protected object GetScalarByColumnValue(ScalarInfo scalarInfo, string logicalOperator, params object[] paramValues)
        {
            // Definitia query-ului in sine
            string fields;
            // Count with an empty member name counts every row. Any other case wraps the mapped
            // column and uses the enum name as the SQL function; for example Sum over a member
            // whose column is AMT gives 'Sum(AMT)'.
            if (scalarInfo.Function == Function.Count && scalarInfo.MemberName.Length == 0)
            {
                fields = "Count(*)";
            }
            else
            {
                fields = String.Format("{0}({1})", 
                    scalarInfo.Function.ToString(), 
                    queryMetadata[scalarInfo.MemberName].ColumnName);
            }

            // De aici termina definirea query-ului

            QueryStatement statement = CreateQueryStatement(fields, String.Empty, logicalOperator, paramValues);

            // Unlike CreateQueryRunner, this runner is built without the object's StartRecord and
            // NoRecords; it gets only the statement and the filter before the pairs are bound.
            using (QueryRunner queryRunner = new QueryRunner(statement, this.Filter))
            {
                SetParameters(queryRunner, paramValues);
                return queryRunner.ExecuteScalar();
            }
        }

        protected GenericDataTable GetAllRowsByColumnValue(string memberName, object columnValue)
        {
            return GetAllRowsByColumnValue(new object[] { memberName, columnValue });
        }

        /// <summary>
        /// Returneaza inregistrarile care au cheia primara egala cu id.
        /// </summary>
        public object GetById(int id)
        {
            // Requires a primary key in the metadata and returns the table of matching rows typed
            // as object, not a single row.
            return GetAllRowsByColumnValue(queryMetadata.PrimaryKey.MemberName, id);
        }




        #region BlobGet
		
        /// <summary>
        /// Obtine blobul specificat de membrul membrName.
        /// </summary>
        /// <param name="entityId">Id-ul inregistrarii</param>
        /// <param name="blobColumnName">Numele coloanei BLOB</param>
        /// <returns>Byte array-ul ce contine blobul</returns>
        public object GetSmallBlob(int entityId, string blobColumnName)
        {
            // Returns the first element of the one-column result; the id overload passes true, so
            // a missing row throws DALRecordNotFound.
            return GetSmallBlobs(entityId, blobColumnName)[0];
        }

        public object GetSmallBlob(string memberName, object columnValue, string blobColumnName)
        {
            // Uses the default of throwing when nothing matches the single name/value pair.
            return GetSmallBlobs(memberName, columnValue, true, blobColumnName)[0];
        }

        public object GetSmallBlob(string memberName, object columnValue, bool throwDALRecordNotFound,
                                    string blobColumnName)
        {
            return GetSmallBlobs(memberName, columnValue, throwDALRecordNotFound, blobColumnName)[0];
        }        

        /// <summary>
        /// Obtine bloburile specificate de membrii membrNames.
        /// </summary>
        /// <param name="entityId">Id-ul inregistrarii</param>
        /// <param name="blobColumnName">Numele coloanei BLOB</param>
        /// <returns>Byte array-ul ce contine blob-ul</returns>
        public object[] GetSmallBlobs(int entityId, params string[] blobColumnNames)
        {
            // Looks the row up by primary key and always throws DALRecordNotFound if the row is
            // missing.
            return GetSmallBlobs(
                queryMetadata.PrimaryKey.MemberName, entityId, true, blobColumnNames); 
        }

        public object[] GetSmallBlobs(string memberName, object columnValue, 
                bool throwDALRecordNotFound, params string[] blobColumnNames)
        {
            object[] paramValues = new object[]{memberName, columnValue};		            
            // The BLOB names are joined exactly as given, without mapping from member names, and
            // the same strings are used to read the reader. Callers therefore pass real column
            // names.
            string fields = string.Join(", ", blobColumnNames);
            QueryStatement statement = CreateQueryStatement(fields, String.Empty, And, paramValues);
            // The one row and the select type go on this statement only, not on the query object.
            statement.NoRecords = 1;
            // Only one row is needed here, so no count query is asked for.
            statement.Type = QueryStatement.SelectType.SelectWithoutCount;

            using (QueryRunner queryRunner = CreateQueryRunner(statement, paramValues))
            {
                statement.MetaData = null;  // Nu are sens metadatele deoarece e SelectWithoutCount
                IDataReader iDReader = queryRunner.Execute();

                // With no matching row the method either throws DALRecordNotFound naming the
                // filter pair, or returns an array of nulls sized to the requested columns.
                if (!iDReader.Read())
                {
                    if (throwDALRecordNotFound)
                    {
                        ThrowDALRecordNotFound(memberName, columnValue);
                    }
                    return new object[blobColumnNames.Length];
                }

                object[] blobs = new object[blobColumnNames.Length];
                for (int i = 0; i < blobColumnNames.Length; i++)
                {
                    object obj = iDReader[blobColumnNames[i]];
                    // DBNull is turned into null, so callers only need to test one empty value.
                    blobs[i] = (obj == DBNull.Value) ? null : obj;
                }

                return blobs;
            }
        }

        /// <summary>
        /// Obtine din baza de date blobul specificat. Continutul blob-ului va fi transformat in
        /// caractere si scris in textWriter.
        /// </summary>
        /// <remarks>
        /// Folositi textWriter.Encoding.Encoding pentru a controla formatul caracterelor. 
        /// Cele doua variante acceptate sunt Encoding.ASCII sau Encoding.Unicode.</remarks>
        /// <param name="entityId">Id-ul entitatii.</param>
        /// <param name="blobColumnName">Nume campului BLOB.</param>
        /// <param name="textWriter">TextWriter-ul in care se va pune continutul ASCII al blobului.</param>
        public void GetBlob(int entityId, string blobColumnName, TextWriter textWriter)
        {
            // Wraps the writer in a handler that receives the BLOB data. A writer whose encoding
            // is ASCII reads the column as Text; any other encoding selects NText.
            DataAvailableEventHandler handler = new DataAvailableEventHandler(
                new TextWriterData(textWriter).WriteDataAvailableEventHandler);

            DataType dataType = 
                textWriter.Encoding == Encoding.ASCII ? DataType.Text : DataType.NText;

            GetBlob(entityId, blobColumnName, dataType, handler);
        }

        /// <summary>
        /// Obtine din baza de date blobul specificat. Continutul blob-ului va fi transformat in
        /// octeti si scris in stream.
        /// </summary>
        /// <param name="entityId">Id-ul entitatii.</param>
        /// <param name="blobColumnName">Nume campului BLOB.</param>
        /// <param name="stream">Stream-ul in care se va pune continutul in octeti al blobului.</param>
        public void GetBlob(int entityId, string blobColumnName, Stream stream)
        {
            DataAvailableEventHandler handler = new DataAvailableEventHandler(
                new StreamWriterData(stream).WriteDataAvailableEventHandler);

            // Binary content is read as Image and written to the stream.
            GetBlob(entityId, blobColumnName, DataType.Image, handler);
        }

        public void GetBlob(int entityId, string blobColumnName, DataType dataType, DataAvailableEventHandler dataAvailable)
        {
            // Locates the row by primary key column and the TableName property, which is not the
            // TableName2 used by the SELECT statements. The handler and type are passed to
            // Database.GetBlob.
            string idColumnName = queryMetadata.PrimaryKey.ColumnName;
            string tableName = queryMetadata.TableName;

            Database.GetBlob(tableName, blobColumnName, dataType, idColumnName, entityId, dataAvailable);
        }

        #endregion        

        public bool Exists(params object[] paramValues)
        {
            // A throwaway metadata holding one member, so only that column is selected and checked
            // for DBNull.
            QueryMetadata metadata = new QueryMetadata();

            if (paramValues.Length == 0)
            {
                // With no pairs there is nothing to filter on except the key. A key is required,
                // and CheckPk throws InvalidOperationException without one.
                CheckPk(queryMetadata);
                metadata.MemberDefinitions.Add((QueryMemberDefinition)queryMetadata.PrimaryKey);
                metadata.PrimaryKey = queryMetadata.PrimaryKey;
            }
            else
            {
                string memberName = (string) paramValues[0];
                // Only the first pair's member is selected. Any further pairs still filter through
                // GetWhere, which reads this object's own metadata.
                metadata.MemberDefinitions.Add(queryMetadata.MemberDefinitions[memberName]);
            }

            // The lookup is told never to throw, so a missing record comes back as null and yields
            // false.
            return GetRowByColumnValue(false, metadata, paramValues) != null;
        }

        protected IDataRow GetRowByColumnValue(bool throwDALRecordNotFound, QueryMetadata metadata, object[] paramValues)
        {
            // Rejects an odd pair count before any statement is built.
            if (paramValues.Length % 2 != 0)
            {ThrowInvalidFilter();}
            if (metadata == null)
            {
                metadata = queryMetadata;
            }

            // Selects only the fields of the given metadata, or of the object's own metadata when
            // null is passed.
            string fields = Database.GetParameterFieldList(metadata);
            QueryStatement statement = CreateQueryStatement(fields, string.Empty, And, paramValues);
            // No count query and a single row are set on this statement alone; the object's paging
            // fields are left as they are.
            statement.Type = QueryStatement.SelectType.SelectWithoutCount;
            statement.NoRecords = 1;

            IDataRow result;

            using (QueryRunner queryRunner = CreateQueryRunner(statement, paramValues))
            {
                result = queryRunner.ExecuteRow(metadata);
            }

            string resultFieldName;

            // When there are no pairs, or the first value is null, the key column decides whether
            // a row was found. A null value meant the filter was IS NULL, so that column reads
            // DBNull even on a hit. Otherwise the first pair's member is checked.
            if (paramValues.Length == 0 || paramValues[1] == null)
            {
                CheckPk(metadata);
                resultFieldName = metadata.PrimaryKey.MemberName;                
            }
            else
            {
                resultFieldName = (string)paramValues[0];
            }

            if (result[resultFieldName] == DBNull.Value)
            {
                if (throwDALRecordNotFound)
                {
                    // With no pairs there is no value to report, so the message shows NA.
                    ThrowDALRecordNotFound(resultFieldName,
                        paramValues.Length == 0 ? "NA" : paramValues[1]);
                }
                return null;
            }

            return result;
        }

        /// <summary>
        /// Throws InvalidOperationException when the metadata has no primary key.
        /// </summary>
        private static void CheckPk(QueryMetadata metadata)
        {
            if (metadata.PrimaryKey == null)
            {
                throw new InvalidOperationException("You must have a primary key.");
            }
        }

        private void ThrowDALRecordNotFound(object[] paramValues)
        {
            string memberName;
            object columnValue;
            // Uses the first pair for the message, or NA for both name and value when fewer than
            // two elements are given.
            if (paramValues.Length >= 2)
            {
                memberName = (string) paramValues[0];
                columnValue = paramValues[1];
            }
            else
            {
                columnValue = memberName = "NA";
            }

            ThrowDALRecordNotFound(memberName, columnValue);
        }

        public void ThrowDALRecordNotFound(string memberName, object columnValue)
        {
            // Reports the table by TableName2, the same name that CreateQueryStatement puts in the
            // FROM clause.
            ThrowDALRecordNotFound(this.queryMetadata.TableName2, memberName, columnValue);
        }

        public static void ThrowDALRecordNotFound(string tableName, string memberName, object columnValue)
        {
            // A null value prints as NULL. The message lists member and value before the table,
            // for example [Id] = [5] followed by the table name.
            string columnValueStr = columnValue == null ? "NULL" : columnValue.ToString();
            throw new DALRecordNotFound(String.Format(
                "Inregistrarea [{1}] = [{2}] nu a fost gasita in baza de date, tabela {0}.",
                tableName, memberName, columnValueStr));
        }

        protected GenericDataTable GetAllRowsByColumnValueWithSelectDistinct(string memberName, object columnValue)
        {
            // Switches the object to SELECT DISTINCT before the statement is built; the setting
            // stays for every later query on this object.
            selectType = QueryStatement.SelectType.SelectDistinct;
            return GetAllRowsByColumnValueWhere(string.Empty, And, memberName, columnValue);
        }

        //Custom column value combinations

        protected GenericDataTable GetAllRowsByColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2)
        {
            // The custom combinations build the pair array in argument order and AND every pair.
            object[] parameters = new object[] { memberName1, columnValue1, memberName2, columnValue2 };
            return GetAllRowsByColumnValue(parameters);
        }

        protected GenericDataTable GetAllRowsByColumnValue(string memberName1, object columnValue1,
            string memberName2, object columnValue2, string memberName3, object columnValue3)
        {
            object[] parameters = new object[] { memberName1, columnValue1, 
                                                 memberName2, columnValue2,
                                                 memberName3, columnValue3 };
            return GetAllRowsByColumnValue(parameters);
        }

        protected GenericDataTable GetAllRowsByColumnValue(string memberName1, object columnValue1,
            string memberName2, object columnValue2, string memberName3, object columnValue3,
            string memberName4, object columnValue4)
        {
            object[] parameters = new object[] { memberName1, columnValue1, 
                                                 memberName2, columnValue2,
                                                 memberName3, columnValue3,
                                                 memberName4, columnValue4 };
            return GetAllRowsByColumnValue(parameters);
        }

        //Custom ascending orderings.

        protected GenericDataTable GetAllRowsByColumnValueAndOrderBy2(string memberName1, object columnValue1, 
            string memberName2, object columnValue2, string memberName3, string memberName4)
        {
            // Writes the two mapped columns, ascending, into OrderBy, and they stay there for
            // later calls. For example, members that map to A and B give 'A, B'.
            OrderBy = queryMetadata.MemberDefinitions[memberName3].ColumnName + ", "
                + queryMetadata.MemberDefinitions[memberName4].ColumnName;
            return GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2);
        }

        protected GenericDataTable GetAllRowsByColumnValueAndOrderBy2(string memberName1, object columnValue1, 
            string memberName2, string memberName3)
        {
            OrderBy = queryMetadata.MemberDefinitions[memberName2].ColumnName + ", "
                + queryMetadata.MemberDefinitions[memberName3].ColumnName;
            return GetAllRowsByColumnValue(memberName1, columnValue1);
        }

        protected GenericDataTable GetAllRowsByColumnValueAndOrderBy(string memberName1, object columnValue1,
            string memberName2, object columnValue2, string memberName3)
        {
            // Orders ascending by the single mapped column; OrderBy keeps this value after the
            // call.
            OrderBy = queryMetadata.MemberDefinitions[memberName3].ColumnName;
            return GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2);
        }

        //Custom descending orderings.

        protected GenericDataTable GetAllRowsByColumnValueAndOrderByDesc(
            string filterColumn, object filterValue, string orderColumn)
        {
            // Only the ordering column is descending, and it persists in OrderBy.
            OrderBy = queryMetadata.MemberDefinitions[orderColumn].ColumnName + " DESC";
            return GetAllRowsByColumnValue(filterColumn, filterValue);
        }

        protected GenericDataTable GetAllRowsByColumnValueOrderByTop(
            string filterColumn, object filterValue, string orderColumn, int top)
        {
            // Sets paging to the first top rows, and these values also stay on the object after
            // the call.
            StartRecord = 0;
            NoRecords = top;
            return GetAllRowsByColumnValueAndOrderByDesc(filterColumn, filterValue, orderColumn);
        }

        public GenericDataTable GetAllRowsByColumnValueIn(string memberName, object[] inValues)
        {
            return GetAllRowsByColumnValueIn(memberName, inValues, false, EmptyObjectArray);
        }

        protected GenericDataTable GetAllRowsByColumnValueIn(string memberName, object columnValue, string memberName2, object[] inValues)
        {
            // The list member is moved first, and the plain pair becomes the extra ANDed filter.
            return GetAllRowsByColumnValueIn(memberName2, inValues, false, memberName, columnValue);
        }

        protected GenericDataTable GetAllRowsByColumnValueIn(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, object[] inValues)
        {
            return GetAllRowsByColumnValueIn(memberName3, inValues, false, memberName1, columnValue1, memberName2, columnValue2);
        }

        protected GenericDataTable GetAllRowsByColumnValueIn(string memberName,
                                                             object[] inValues, bool notIn, params object[] paramValues)
        {
            // The IN fragment goes in as the where, which CreateQueryStatement appends after the
            // pair conditions with AND. An empty or null list gives an empty where, which adds no
            // IN restriction at all.
            return GetAllRowsByColumnValueWhere(GetInFilter(memberName, inValues, notIn), And, paramValues);
        }

        protected string GetInFilter(string memberName, object[] inValues, bool notIn)
        {
            // Returns an empty string rather than 'IN ()', which SQL would reject.
            if (inValues == null || inValues.Length == 0)
            {
                return string.Empty;
            }
			
            StringBuilder sb = new StringBuilder();
            // Values are written inline as literals instead of parameters, so each column type is
            // formatted by hand from the member's ColumnType.
            MemberDefinitionBase memberDefinition = queryMetadata[memberName];

            // For example, column Code with notIn set and values a and b produces the
            // identifier-wrapped Code, then NOT IN, then the literals N'a' and N'b' for an
            // NVarChar column.
            sb.AppendFormat(
                " {2}{0}{3} {1} IN (", memberDefinition.ColumnName, 
                notIn ? " NOT " : string.Empty,
                Database.IdentifierPrefix, Database.IdentifierSufix);

            foreach (object o in inValues)
            {
                switch (memberDefinition.ColumnType)
                {
                    case DataType.Char:
                    case DataType.VarChar:
                    case DataType.String:
                    case DataType.Guid:
                        sb.Append('\'');
                        // Single quotes inside text are doubled, so O'Neil becomes 'O''Neil' and
                        // cannot end the literal early.
                        sb.Append(Convert.ToString(o).Replace("'", "''"));
                        sb.Append("',");
                        break;
                    case DataType.NChar:
                    case DataType.NVarChar:
                        // The N prefix marks a Unicode literal for national-character columns.
                        sb.Append("N'");
                        sb.Append(Convert.ToString(o).Replace("'", "''"));
                        sb.Append("',");
                        break;
                    case DataType.Boolean:
                        // Written as 1 or 0 for bit columns, as the filters write them.
                        sb.Append(Convert.ToBoolean(o) ? "1," : "0,");
                        break;
                    case DataType.Date:
                    case DataType.DateTime:
                        sb.Append("CONVERT(DATETIME, '");
                        // The invariant culture and a fixed year-month-day pattern with
                        // milliseconds keep the literal independent of the current culture, and
                        // CONVERT turns it back into DATETIME.
                        sb.Append(Convert.ToDateTime(o).ToString("yyyyMMdd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                        sb.Append("'),");
                        break;
                    default:
                        // Numbers and other types are formatted with the invariant culture, so
                        // decimals always use a dot.
                        sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
                        sb.Append(",");
                        break;
                }
            }

            // Drops the trailing comma left by the last value; the list cannot be empty here
            // because of the early return.
            sb.Remove(sb.Length - 1, 1);
            sb.Append(')');

            return sb.ToString();
        }

        protected GenericDataTable GetAllRowsByColumnValueNotIn(string memberName, object columnValue, string memberName2, object[] inValues)
        {
            // Same as the IN overload, but with notIn set so the list excludes its values.
            return GetAllRowsByColumnValueIn(memberName2, inValues, true, memberName, columnValue);
        }

        protected GenericDataTable GetAllRowsByColumnValueNotIn(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, object[] inValues)
        {
            return GetAllRowsByColumnValueIn(memberName3, inValues, true, memberName1, columnValue1, memberName2, columnValue2);
        }

        protected GenericDataTable GetAllRowsByColumnValueAndColumnNotNull(string memberName1, object columnValue1, string memberName2)
        {
            // Passing null as the excluded value turns the second member's condition into IS NOT
            // NULL.
            return GetAllRowsByColumnValueAndNotColumnValue(memberName2, null, new object[] { memberName1, columnValue1 });
        }

        protected GenericDataTable GetAllRowsByColumnValueNot(string memberName, object columnValue)
        {
            return GetAllRowsByColumnValueAndNotColumnValue(memberName, columnValue, EmptyObjectArray);
        }        

        protected GenericDataTable GetAllRowsByColumnValueAndNotColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2)
        {
            return GetAllRowsByColumnValueAndNotColumnValue(memberName2, columnValue2, new object[] { memberName1, columnValue1 });
        }

        /// <summary>
        /// Obtinem toate inregistrarile cu coloana memberName diferita de columnValue si 
        /// toate inregistrarile pentru care sunt indeplinite combinatiile memberName-columnValue
        /// in paramValues
        /// </summary>
        /// <param name="memberName">Nume coloana</param>
        /// <param name="columnValue">Valoarea din coloana memberName</param>
        /// <param name="paramValues">Alte perechi memberName, columnValue care definesc
        /// filtrul query-ului</param>
        /// <returns>Inregistrarile cu coloana memberName diferita de columnValue</returns>
        protected GenericDataTable GetAllRowsByColumnValueAndNotColumnValue(
            string memberName, object columnValue,
            params object[] paramValues)
        {
            /* Definirea query-ului */
            string predicate;
            // Unlike GetWhere, a null value gives IS NOT NULL, and a non-null one gives a '<>'
            // comparison with a placeholder made from the parameter prefix and the column name.
            string columnName = queryMetadata[memberName].ColumnName;

            if (columnValue == null)
            {
                predicate = string.Format("{1}{0}{2} IS NOT NULL", columnName, Database.IdentifierPrefix, Database.IdentifierSufix);
            }
            else
                
            {
                predicate = string.Format("{3}{0}{4} <> {1}{2}", columnName,
                    Database.ParameterPrefix, columnName,
                    Database.IdentifierPrefix, Database.IdentifierSufix); 
            }
            
            string fields = SqlBuilderFromMetadata.GetFieldList(queryMetadata);            
            // The exclusion predicate is the where, so it is ANDed after the pair conditions.
            QueryStatement statement = CreateQueryStatement(fields, predicate, And, paramValues);
            /* Definirea query-ului terminata */            

            using (QueryRunner queryRunner = CreateQueryRunner(statement, paramValues))
            {
                // The excluded value is bound by member name after the pairs. In the IS NOT NULL
                // case a null is still bound even though no placeholder uses it.
                queryRunner.SetParameter(memberName, columnValue);
                return queryRunner.Execute(queryMetadata);
            }
        }

        protected GenericDataTable GetAllRowsByColumnValueOr(string memberName1, object columnValue1, string memberName2, object columnValue2)
        {
            object[] paramValues = new object[] { memberName1, columnValue1, 
                                                 memberName2, columnValue2 };
            // The OR overloads pack their arguments in order and join every pair with OR.
            return GetAllRowsByColumnValueOr(paramValues);
        }

        protected GenericDataTable GetAllRowsByColumnValueOr(string memberName1, object columnValue1,
            string memberName2, object columnValue2, string memberName3, object columnValue3)
        {
            object[] paramValues = new object[] { memberName1, columnValue1, 
                                                 memberName2, columnValue2,
                                                 memberName3, columnValue3 };
            return GetAllRowsByColumnValueOr(paramValues);
        }
        #region OPTIONS CLASS METHODS(kanban)
        public void HideShowColumn(string ColumnName, bool visible)
        {
            // Changes visibility on the shared metadata, so the change affects every later result
            // built from it.
            queryMetadata.MemberDefinitions[ColumnName].Visible = visible;
        }

        public void HideShowAllColumns(bool visible)
        {
            // Sets the same visibility on every member definition in the metadata.
            foreach (QueryMemberDefinition QMD in queryMetadata.MemberDefinitions)
            {
                QMD.Visible = visible;
            }
        }
        #endregion
        #region  BASEQUERY METHODS
        /// <summary>
        /// Build query with a sepecific statement and a QueryMetadata
        /// </summary>
        /// <param name="qm"></param>
        /// <param name="statement"></param>
        /// <returns></returns>
        public GenericDataTable GetRowsWithQueryNoAndParam(QueryStatement statement, QueryMetadata qm, params object[] paramValues)
        {
            GenericDataTable dt = null;
            // Runs a statement the caller built. The object's filter and paging still apply
            // through CreateQueryRunner, but its OrderBy and selectType do not, because the
            // statement is not rebuilt.
            using (QueryRunner queryRunner = CreateQueryRunner(statement, paramValues))
            {
                dt = queryRunner.Execute(qm);
            }
            return dt;
        }
        /// <summary>
        /// Build query with a sepecific statement and a QueryMetadata
        /// </summary>
        /// <param name="queryMetadata"></param>
        /// <param name="statement"></param>
        /// <returns></returns>
        public GenericDataTable GetRowsWithQueryAndParam(QueryStatement statement, QueryMetadata queryMetadata, Hashtable paramValues)
        {
            GenericDataTable dt = null;
            // The runner is created outside the try, and the finally disposes it whether execution
            // succeeds or throws.
            QueryRunner queryRunner = CreateQueryRunner(statement);
            try
            {

                // A null hashtable runs the statement with no parameters bound.
                if (paramValues != null)
                {
                    // Each key is bound by name; the foreach cast requires every key to be a
                    // string.
                    foreach (string parName in paramValues.Keys)
                    {
                        queryRunner.SetParameter(parName, paramValues[parName]);
                    }
                }

                dt = queryRunner.Execute(queryMetadata);
            }
            finally
            {
                if (queryRunner != null) queryRunner.Dispose();
            }
            return dt;
        }
        #endregion
    }
}
