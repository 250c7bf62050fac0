/*
 * Builds SQL text for filtered queries and declares the provider-specific hooks that concrete
 * database helpers fill in. GetStatementCountForFilter joins a query's FROM and WHERE parts with a
 * Filter. AppendFilter turns the filter's conditions into inline SQL predicates. Column names go
 * through CheckQualifier and QuoteIdentifier, and values go through FormatColumnValue, which
 * validates them by type and writes them as literals. SetParameterType types parameters,
 * preferring a DbType from DataTypeMap and falling back to the provider overload. Several settings
 * come from the Database class, such as the identifier quote characters and whether an empty
 * string counts as null.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Draverix.Common.Data;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess
{
    public abstract class DatabaseHelper
    {
        public  abstract IDbConnection GetConnection();
        public abstract IDataReader GetDataReader(IDataReader reader, QueryMetadata metadata);

        public abstract DbDataAdapter GetDbDataAdapter(IDbCommand command);
        public abstract string GetParameterFieldList(QueryMetadata metadata);
        public abstract string GetStatementForFilter(Draverix.DataAccess.SQLStatements.Queries.QueryStatement statement, Filter filter);
        public abstract void PrepareSelectCountCommand(IDbCommand cmd, string select, string selectCount);
        public abstract void PrepareIdentityInsert(System.Text.StringBuilder strOutput, Draverix.DataAccess.Transactions.Wrappers.AbstractCommandWrapper absCommand, Draverix.Common.Data.BaseMetadata tableMetadata, string insertFields, string insertParams);
        /// <summary>
        /// The default does nothing. StoredProcedureRunner.ExecuteReturnTable calls it on each
        /// command just before the table is filled, so a provider can override it to make the
        /// procedure return a result set.
        /// </summary>
        public virtual void PrepareReturnResultset(IDbCommand cmd) { }
        public abstract void SetProviderParameterType(IDataParameter parameter, object providerDataType);
        /// <summary>
        /// A DbType of -1 from DataTypeMap marks a type with no generic mapping. Because dataType
        /// is a DataType, the call resolves to the virtual DataType overload below, not the
        /// abstract object overload. That overload does nothing unless a subclass overrides it,
        /// leaving the parameter's type unset.
        /// </summary>
        public void SetParameterType(IDataParameter parameter, DataType dataType)
        {
            System.Data.DbType dbType = DataTypeMap.GetDbType(dataType);
            if ((int)dbType == -1)
            {
                SetProviderParameterType(parameter, dataType);
                return;
            }
            else
                parameter.DbType = dbType;
        }
        /// <summary>
        /// An empty string counts as null only when Database.StringEmptyIsNull is set. A non-empty
        /// value, and every value when the setting is off, returns false.
        /// </summary>
        public virtual bool IsNullString(object obj)
        {
            if (Database.StringEmptyIsNull)
                return obj.Equals(String.Empty);
            else
                return false;
        }
        public virtual void SetProviderParameterType(IDataParameter parameter, DataType dataType)
        {
        }
        public abstract void GetBlob(string tableName, string blobColumnName, DataType dataType, string pkColumnName, int entityId, DataAvailableEventHandler dataAvailable);
        public abstract int SetBlob(string tableName, string blobColumnName, DataType dataType, string pkColumnName, int entityId, int version, DataAvailableEventHandler dataAvailable);

        #region GetStatementCountForFilter

        /// <summary>
        /// Genereaza o comanda SELECT count pentru filtru.
        /// </summary>
        public string GetStatementCountForFilter(Draverix.DataAccess.SQLStatements.Queries.QueryStatement statement, Filter filter)
        {
            // Plain queries become SELECT <Database.SetCountParameter> FROM ... WHERE .... For
            // SELECT DISTINCT the count must be taken over the distinct rows, so the query is
            // first built as SELECT DISTINCT <fields> FROM ... and then wrapped, giving SELECT
            // <count> FROM (SELECT DISTINCT a, b FROM T WHERE 1 = 1 ...) TBL, where TBL names the
            // derived table.
            StringBuilder sb = new StringBuilder("SELECT ");
            if (statement.Type == Draverix.DataAccess.SQLStatements.Queries.QueryStatement.SelectType.SelectDistinct)
            {
                sb.Append("DISTINCT ");
                sb.Append(statement.Fields);
            }
            else
            {
                sb.Append(Database.SetCountParameter);
            }

            AppendFromAndWhere(statement, sb, filter);
            if (statement.Type == Draverix.DataAccess.SQLStatements.Queries.QueryStatement.SelectType.SelectDistinct)
            {
                sb.Insert(0, "SELECT " + Database.SetCountParameter + " FROM (");
                sb.Append(") TBL");
            }               
            return sb.ToString();
        }

        /// <summary>
        /// The output order is FROM, then the filter predicates, then the statement's own WHERE
        /// text. The fixed WHERE 1 = 1 lets both later parts start with AND whether or not the
        /// other is present, so an empty filter and an empty Where still give valid SQL.
        /// </summary>
        protected void AppendFromAndWhere(Draverix.DataAccess.SQLStatements.Queries.QueryStatement statement, StringBuilder sb, Filter filter)
        {
            sb.Append(" FROM ");
            sb.Append(statement.From);
            sb.Append(" WHERE 1 = 1 ");

            AppendFilter(sb, filter, true);

            if (statement.Where.Length > 0)
            {
                sb.Append(" AND ");
                sb.Append(statement.Where);
            }
        }

        /// <summary>
        /// Conditions are written in array order, each wrapped in its own bracket counts and
        /// followed by its logical operator, except the last, whose operator is ignored.
        /// LogicalOperator.None appends nothing, so the caller's brackets and operators decide how
        /// the predicates combine. firstAppendAnd prefixes the whole group with a single AND, and
        /// nothing at all is written for a null or empty filter.
        /// </summary>
        internal void AppendFilter(StringBuilder result, Filter filter, bool firstAppendAnd)
        {
            if (filter == null || filter.Conditions == null || filter.Conditions.Length == 0)
            {
                return;
            }
            if (firstAppendAnd)
            {
                result.Append(" AND ");

            }

            foreach (FilterCondition condition in filter.Conditions)
            {

                #region two bind par
                result.AppendFormat(ReplicateChar(condition.LeftBracketCount, '('));

                string value1 = condition.Value1;
                string value2 = condition.Value2;
                string fieldName;
                int index = 0;

                // The text after the last dot is the column and is quoted; everything before it is
                // a qualifier that is checked but left unquoted. For t.Price, Int32, value 5 and
                // one left bracket this yields (t.<quoted Price> = 5. For s.t.col the qualifier is
                // s.t.
                if ((index = condition.ColumnName.LastIndexOf(".")) != -1)
                    fieldName = String.Format("{0}.{1}", CheckQualifier(condition.ColumnName.Substring(0, index)),
														QuoteIdentifier(condition.ColumnName.Substring(index + 1))); //campul ala din select pt ca altfel nu se poate face "filtrul"
				else
					fieldName = QuoteIdentifier(condition.ColumnName);
                switch (condition.ConditionType)
                {
                    case ConditionType.LessThan:
                        result.AppendFormat("{0} < {1}", fieldName,
                            FormatColumnValue(condition.ColumnType, value1));
                        break;
                    case ConditionType.GreaterThan:
                        result.AppendFormat("{0} > {1}", fieldName,
                            FormatColumnValue(condition.ColumnType, value1));
                        break;
                    case ConditionType.Equal:
                        result.AppendFormat("{0} = {1}", fieldName,
                            FormatColumnValue(condition.ColumnType, value1));
                        break;
                    case ConditionType.NotEqual:
                        // In SQL a comparison with NULL is unknown, so col <> x alone would drop
                        // rows where the column is null; the OR keeps those rows as not equal.
                        result.AppendFormat("({0} <> {1} OR {0} IS NULL)", fieldName,
                            FormatColumnValue(condition.ColumnType, value1));
                        break;
                    case ConditionType.LessThanOrEqual:
                        result.AppendFormat("{0} <= {1}", fieldName,
                            FormatColumnValue(condition.ColumnType, value1));
                        break;
                    case ConditionType.GreaterThanOrEqual:
                        result.AppendFormat("{0} >= {1}", fieldName,
                            FormatColumnValue(condition.ColumnType, value1));
                        break;
                    case ConditionType.Between:
                        result.AppendFormat("{0} BETWEEN {1} AND {2}", fieldName,
                            FormatColumnValue(condition.ColumnType, value1), FormatColumnValue(condition.ColumnType, value2));
                        break;
                    case ConditionType.NotBetween:
                        result.AppendFormat("{0} NOT BETWEEN {1} AND {2}", fieldName,
                            FormatColumnValue(condition.ColumnType, value1), FormatColumnValue(condition.ColumnType, value2));
                        break;
                    case ConditionType.StartsWith:
                        // Only quotes are doubled here and the value is not checked against the
                        // column type, so any % or _ it contains keeps its LIKE wildcard meaning.
                        result.AppendFormat("{0} LIKE '{1}%'", fieldName, EscapeQuotes(value1));
                        break;
                    case ConditionType.EndsWith:
                        result.AppendFormat("{0} LIKE '%{1}'", fieldName, EscapeQuotes(value1));
                        break;
                    case ConditionType.Contains:
                        result.AppendFormat("{0} LIKE '%{1}%'", fieldName, EscapeQuotes(value1));
                        break;
                    // For the date-part cases Value1 holds a DateTime tick count, parsed with
                    // long.Parse. The month case also pins the year, so it matches one calendar
                    // month, not that month in every year.
                    case ConditionType.Month:
                        DateTime month = new DateTime(long.Parse(value1));
                        result.AppendFormat("MONTH({0}) = {1} AND YEAR({0}) = {2}", fieldName, month.Month.ToString(), month.Year.ToString());
                        break;
                    // Day likewise pins both year and month, so it selects a single calendar day.
                    case ConditionType.Day:
                        DateTime day = new DateTime(long.Parse(value1));
                        result.AppendFormat("DAY({0}) = {1} AND YEAR({0}) = {2}\tAND MONTH({0}) = {3}", fieldName, day.Day.ToString(), day.Year.ToString(), day.Month.ToString());
                        break;
                    case ConditionType.Year:
                        DateTime year = new DateTime(long.Parse(value1));
                        result.AppendFormat("YEAR({0}) = {1}", fieldName, year.Year.ToString());
                        break;
                    case ConditionType.IsNull:
                        result.AppendFormat("{0} IS NULL", fieldName);
                        break;
                    case ConditionType.IsNotNull:
                        result.AppendFormat("{0} IS NOT NULL", fieldName);
                        break;
					// This compares against today's date at midnight. Style 112 renders the
					// current date as yyyymmdd, CHAR(8) keeps those eight digits, and converting
					// back drops the time, so only values with no time part match. CONVERT and
					// GETDATE are SQL Server syntax.
					case ConditionType.Today:
						result.AppendFormat("{0} = CONVERT(DATETIME, CONVERT(CHAR(8), GETDATE(), 112))", fieldName);
						break;
                    default:
                        throw new DALException(string.Format("Unknown condition type - {0}.", condition.ConditionType), null);
                }
                result.AppendFormat(ReplicateChar(condition.RightBracketCount, ')'));

                if (condition != filter.Conditions[filter.Conditions.Length - 1])
                {
                    switch (condition.LogicalOperator)
                    {
                        case LogicalOperator.None:
                            break;
                        case LogicalOperator.And:
                            result.AppendFormat(" AND {0}", Environment.NewLine);
                            break;
                        case LogicalOperator.Or:
                            result.AppendFormat(" OR {0}", Environment.NewLine);
                            break;
                    }
                }
                #endregion
                
            }
        }

        /// <summary>
        /// Doubling single quotes keeps the value inside the '...' literal. A null value yields
        /// null, which AppendFormat writes as nothing.
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Any suffix character inside the name is doubled so it cannot close the quoted identifier
        /// early: with prefix [ and suffix ], a]b becomes [a]]b]. Convert.ToString on a null object
        /// returns an empty string, so an unset prefix or suffix adds nothing and skips the
        /// doubling.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            string prefix = Convert.ToString((object)Database.IdentifierPrefix);
            string suffix = Convert.ToString((object)Database.IdentifierSufix);
            if (suffix.Length > 0)
            {
                name = name.Replace(suffix, suffix + suffix);
            }
            return prefix + name + suffix;
        }

        /// <summary>
        /// Only letters, digits and _ . $ # @ are accepted, because the qualifier goes into the SQL
        /// unquoted. dbo.T1 passes, while a space, quote or semicolon throws a DALException naming
        /// the qualifier.
        /// </summary>
        private static string CheckQualifier(string qualifier)
        {
            foreach (char c in qualifier)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '$' || c == '#' || c == '@'))
                {
                    throw new DALException(string.Format("Invalid column qualifier - {0}.", qualifier), null);
                }
            }
            return qualifier;
        }

        /// <summary>
        /// Numbers are parsed to validate them; whole numbers are inlined as given and the others
        /// are written back in invariant form, so a culture's decimal comma or group separator
        /// never reaches the SQL. Any parse failure becomes a DALException whose message is in
        /// Romanian.
        /// </summary>
        private string FormatColumnValue(DataType dataType, string value)
        {
            // Every exception in this block is published and rethrown wrapped in the generic
            // DALException below. That includes the DALException for an unknown type and a
            // NullReferenceException from a null value in the string cases.
            try
            {
                string resValue;

                switch (dataType)
                {
                    case DataType.Boolean:
                        resValue = bool.Parse(value) ? "1" : "0";
                        break;
                    case DataType.Byte:
                    case DataType.Int16:
                    case DataType.Int32:
                    case DataType.Int64:
                        long.Parse(value);
                        resValue = value;
                        break;
                    case DataType.Single:
                        // The R format round-trips the parsed value. Under a culture with a
                        // decimal comma, 1,5 parses as 1.5 and is written 1.5.
                        resValue = float.Parse(value).ToString("R", CultureInfo.InvariantCulture);
                        break;
                    case DataType.Double:
                        resValue = double.Parse(value).ToString("R", CultureInfo.InvariantCulture);
                        break;
                    case DataType.Decimal:
                        resValue = decimal.Parse(value).ToString(CultureInfo.InvariantCulture);
                        break;
					case DataType.ProviderDataType:
						resValue = string.Format("'{0}'", value.ToString ().Replace("'", "''"));
						break;
                    case DataType.String:
                    case DataType.VarString:
                    case DataType.WString:
                    case DataType.VarWString:
                    case DataType.Char:
                    case DataType.RichText:
                    case DataType.Memo:
                    case DataType.Xml:
                    case DataType.Enum: //este string in db
                    case DataType.Guid: //este string in db
                        // Quotes are doubled inside the literal, so O'Neil becomes 'O''Neil'. Enum
                        // and Guid values are written as strings too.
                        resValue = string.Format("'{0}'", value.Replace("'", "''"));
                        break;
                    case DataType.Date:
                        // The value is a tick count. The date is written as the year followed by a
                        // two-digit month and day with no separators, so month 3 and day 7 end in
                        // 0307, and the time part is dropped.
                        DateTime date = new DateTime(long.Parse(value));
                        resValue = string.Format("CONVERT(DATETIME, '{0}{1}{2}')",
                            date.Year,
                            date.Month < 10 ? string.Format("0{0}", date.Month) : date.Month.ToString(),
                            date.Day < 10 ? string.Format("0{0}", date.Day) : date.Day.ToString()
                            );
                        break;
                    case DataType.DateTime:
                        DateTime dateTime = new DateTime(long.Parse(value));
                        // Month and day are zero-padded as in the Date case, but hour, minute and
                        // second are written unpadded, so 9 h 5 min 7 s becomes 9:5:7.
                        // Milliseconds are dropped.
                        resValue = string.Format("CONVERT(DATETIME, '{0}{1}{2} {3}:{4}:{5}')",
                            dateTime.Year,
                            dateTime.Month < 10 ? string.Format("0{0}", dateTime.Month) : dateTime.Month.ToString(),
                            dateTime.Day < 10 ? string.Format("0{0}", dateTime.Day) : dateTime.Day.ToString(),
                            dateTime.Hour.ToString(),
                            dateTime.Minute,
                            dateTime.Second
                            );
                        break;
                    default:
                        throw new DALException(string.Format("Unknown data type - {0}.", dataType), null);
                }
                return resValue;
            }
            catch (Exception ex)
            {
                Draverix.SystemFrameworks.ErrorManagement.ErrorManager.Publish(ex);
                throw new DALException("Valoare invalida pentru tipul de camp.", ex);
            }
        }

        /// <summary>
        /// Builds count copies of ch by sizing the builder and filling each slot, so count 3 with
        /// '(' gives (((. Zero returns an empty string early, and a negative count makes the
        /// StringBuilder constructor throw ArgumentOutOfRangeException.
        /// </summary>
        private string ReplicateChar(int count, char ch)
        {
            if (count == 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(count);
            sb.Length = count;
            for (int i = 0; i < count; i++)
            {
                sb[i] = ch;
            }
            return sb.ToString();
        }
        #endregion
    }
}
