/*
 * Holds the parts of a SELECT or stored-procedure call: fields, FROM, WHERE, ORDER BY, group by,
 * paging values and named parameter definitions. Database turns these parts into SQL text.
 * GetStatementsForFilter first runs the handlers registered through the static PreProcessing
 * event, which may change the statement, and then asks Database for the statement. Unless the type
 * is SelectWithoutCount, it also asks for a matching count statement. The string properties turn
 * null into an empty string, so Clone and the SQL builders always receive non-null text.
 */
using System;
using Draverix.Common.Data;
using Draverix.SystemFrameworks.Web.Util;

namespace Draverix.DataAccess.SQLStatements.Queries
{
    /// <summary>
    /// Encapsulates an Select statement with all parameters.
    /// </summary>
    public class QueryStatement : System.ICloneable
    {
        #region delegate PreProcessingQueryStatement

        /// <summary>
        /// Delegate used before processing QueryStatement.
        /// </summary>
        /// <param name="queryStatement">The QueryStatement sent before processing</param>
        public delegate void PreProcessingQueryStatement(QueryStatement queryStatement);

        #endregion

        #region enum SelectType

        public enum SelectType
        {
            Select = 0,
            SelectDistinct = 1,
            StoredProcedure = 2,
            /// <summary>
            /// Only this value makes GetStatementsForFilter skip building the count statement and
            /// return an empty string for it.
            /// </summary>
            SelectWithoutCount = 3
        }

        #endregion

        #region static member field (preProcessingQueryHandler)

        /// <summary>
        /// Static, so one handler chain is shared by every QueryStatement in the application
        /// domain.
        /// </summary>
        private static PreProcessingQueryStatement preProcessingQueryHandler;

        public static event PreProcessingQueryStatement PreProcessing
        {
            add
            {
                // Add and remove lock the same object, so concurrent subscriptions from different
                // threads do not lose each other's changes to the shared delegate.
                lock (typeof (QueryStatement))
                {
                    preProcessingQueryHandler += value;
                }
            }
            remove
            {
                lock (typeof (QueryStatement))
                {
                    preProcessingQueryHandler -= value;
                }
            }
        }

        #endregion

        #region member fields

        /// <summary>
        /// Defaults to true. Every constructor leaves it that way unless a caller sets
        /// ApplySecurity afterwards.
        /// </summary>
        private bool applySecurity = true;

        private string fields;
        private string from;
        private Draverix.Common.Data.QueryMetadata metaData;

        private int noRecords;
        /// <summary>
        /// Keyed by ParameterDefinition.Name, so GetParameter finds a definition by that same name.
        /// </summary>
        private ParameterDefinitionDictionary hashParameterDefinition = new ParameterDefinitionDictionary();

        private string orderBy;
        private int startRecord;
        private SelectType selectType;

        /// <summary>
        /// Initialised here because only the default and stored-procedure constructors set
        /// StoredProcedure; the other constructors rely on this empty default.
        /// </summary>
        private string storedProcedure = string.Empty;
        private string where;
        /// <summary>
        /// No constructor sets this, so it stays empty unless CustomGroupBy is assigned.
        /// </summary>
        private string customGroupBy = string.Empty;

        #endregion

        #region fields properties

        public bool ApplySecurity
        {
            set { applySecurity = value; }
            get { return applySecurity; }
        }

        public Draverix.Common.Data.QueryMetadata MetaData
        {
            get { return metaData; }
            set { metaData = value; }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Create a copy of the object.
        /// </summary>
        /// <returns>Object</returns>
        object System.ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Create a copy of the object.
        /// </summary>
        /// <returns>QueryStatement</returns>
        public QueryStatement Clone()
        {
            // MemberwiseClone already copies the value fields (paging, type, ApplySecurity). The
            // parameter dictionary and the metaData object stay shared with the original, so a
            // change to either one shows up in both copies.
            QueryStatement query = (QueryStatement) MemberwiseClone();
            // String.Copy cannot receive null here because every string setter replaces null with
            // string.Empty.
            query.Fields = String.Copy(Fields);
            query.From = String.Copy(From);
            query.OrderBy = String.Copy(OrderBy);
            query.Where = String.Copy(Where);
            query.StoredProcedure = String.Copy(StoredProcedure);
            query.CustomGroupBy = String.Copy(CustomGroupBy);
            query.ApplySecurity = ApplySecurity;
            return query;
        }

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public QueryStatement()
        {
            // selectType is not assigned, so it keeps its zero value, SelectType.Select.
            // StartRecord and NoRecords stay 0.
            Fields = string.Empty;
            From = string.Empty;
            Where = string.Empty;
            OrderBy = string.Empty;
            StoredProcedure = string.Empty;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="selectType"></param>
        /// <param name="fields"></param>
        /// <param name="from"></param>
        /// <param name="where"></param>
        /// <param name="orderBy"></param>
        public QueryStatement(SelectType selectType, string fields, string from, string where, string orderBy)
        {
            this.selectType = selectType;
            Fields = fields;
            From = from;
            Where = where;
            OrderBy = orderBy;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="selectType"></param>
        /// <param name="fields"></param>
        /// <param name="from"></param>
        /// <param name="where"></param>
        /// <param name="orderBy"></param>
        /// <param name="storedProcedure"></param>
        public QueryStatement(SelectType selectType, string fields, string from, string where, string orderBy,
                              string storedProcedure)
        {
            this.selectType = selectType;
            Fields = fields;
            From = from;
            Where = where;
            OrderBy = orderBy;
            StoredProcedure = storedProcedure;
        }

        /// <summary>
        /// Constructor with metadata for client selecting
        /// </summary>
        /// <param name="selectType"></param>
        /// <param name="fields"></param>
        /// <param name="from"></param>
        /// <param name="where"></param>
        /// <param name="orderBy"></param>
        public QueryStatement(SelectType selectType, string fields, string from, string where, string orderBy,
                              Draverix.Common.Data.QueryMetadata metaData)
        {
            this.selectType = selectType;
            Fields = fields;
            From = from;
            Where = where;
            OrderBy = orderBy;
            this.metaData = metaData;
        }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="selectType"></param>
        /// <param name="fields"></param>
        /// <param name="from"></param>
        /// <param name="where"></param>
        /// <param name="orderBy"></param>
        /// <param name="parametersDefinition"></param>
        public QueryStatement(SelectType selectType, string fields, string from, string where, string orderBy,
                              params ParameterDefinition[] parametersDefinition)
        {
            this.selectType = selectType;
            Fields = fields;
            From = from;
            Where = where;
            OrderBy = orderBy;
            // The explicit null check covers a caller passing null as the params array, which
            // would otherwise make the foreach throw.
            if (parametersDefinition != null)
            {
                foreach (ParameterDefinition par in parametersDefinition)
                {
                    hashParameterDefinition.Add(par.Name, par);
                }
            }
        }

        /// <summary>
        /// Constructor with metadata for client selecting
        /// </summary>
        /// <param name="selectType"></param>
        /// <param name="fields"></param>
        /// <param name="from"></param>
        /// <param name="where"></param>
        /// <param name="orderBy"></param>
        /// <param name="parametersDefinition"></param>
        public QueryStatement(SelectType selectType, string fields, string from, string where, string orderBy,
                              ParameterDefinition[] parametersDefinition,
                              Draverix.Common.Data.QueryMetadata metaData)
        {
            this.selectType = selectType;
            Fields = fields;
            From = from;
            Where = where;
            OrderBy = orderBy;
            this.metaData = metaData;
            if (parametersDefinition != null)
            {
                foreach (ParameterDefinition par in parametersDefinition)
                {
                    hashParameterDefinition.Add(par.Name, par);
                }
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Paging values kept for the statement builders. Both default to 0, and no property checks
        /// their range.
        /// </summary>
        public int StartRecord
        {
            get { return startRecord; }
            set { startRecord = value; }
        }

        public int NoRecords
        {
            get { return noRecords; }
            set { noRecords = value; }
        }

        public SelectType Type
        {
            get { return selectType; }
            set { selectType = value; }
        }

        public string Fields
        {
            get { return fields; }
            // The null-to-empty rule here and in the setters below lets the SQL builders
            // concatenate these parts without null checks.
            set { fields = value == null ? string.Empty : value; }
        }

        public string From
        {
            get { return from; }
            set { from = value == null ? string.Empty : value; }
        }

        public string Where
        {
            get { return where; }
            set { where = value == null ? string.Empty : value; }
        }

        public string OrderBy
        {
            get { return orderBy; }
            set { orderBy = value == null ? string.Empty : value; }
        }

        public string StoredProcedure
        {
            get { return storedProcedure; }
            set { storedProcedure = value == null ? string.Empty : value; }
        }

        public string CustomGroupBy
        {
            get { return customGroupBy; }
            set { customGroupBy = value == null ? string.Empty : value; }
        }

        #endregion

        internal void GetStatementsForFilter(Draverix.Common.Data.Filter filter, out string statement, out string statementCount)
        {
            // Handlers run before any SQL is built, so edits they make to this instance, such as
            // to Where or ApplySecurity, shape both returned statements.
            if (preProcessingQueryHandler != null)
            {
                preProcessingQueryHandler(this);
            }
            
            statement = Database.GetStatementForFilter(this, filter);
            // For SelectWithoutCount, statementCount is string.Empty; callers must test for empty
            // before running it.
            statementCount = selectType == SelectType.SelectWithoutCount ? string.Empty : Database.GetStatementCountForFilter(this, filter);
            
        }
        
        public override string ToString()
        {
            // Builds the text with a null filter and without running the PreProcessing handlers.
            // The result can therefore differ from what GetStatementsForFilter produces for the
            // same instance.
            return Database.GetStatementForFilter(this, null);
        }

        internal ParameterDefinition GetParameter(string parameterName)
        {
            // Looks up the definition by the name it was registered under in the constructors.
            return (hashParameterDefinition[parameterName]);
        }

        internal int ParameterCount
        {
            get { return hashParameterDefinition.Count; }
        }
    }
}
