using System;
using System.Data;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;

using Draverix.Common.Data;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Exceptions.DAL;

#region Namespace Draverix.DataAccess.SQLStatements.Queries
namespace Draverix.DataAccess.SQLStatements.Queries
{
	#region QueryRunner
	/// <summary>
	/// The query runner.
	/// </summary>
	public class QueryRunner : IDisposable
	{
		#region Fields
		/// <summary>
		/// The command.
		/// </summary>
		private IDbCommand command = null;

		/// <summary>
		/// The reader.
		/// </summary>
		private IDataReader reader = null;

		/// <summary>
		/// My database context
		/// </summary>
		private IDbConnection myDbContext = null;
		/// <summary>
		/// The need new connection.
		/// </summary>
		private bool needNewConnection = false;

		/// <summary>
		/// The sql statement and the sql statement count
		/// </summary>
		private string sqlStatement = null;
		private string sqlStatementCount = null;

		/// <summary>
		/// The query statement.
		/// </summary>
		private QueryStatement queryStatement = null;

		/// <summary>
		/// The parameters.
		/// </summary>
		private ParameterDefinitionDictionary parameters = null;

		/// <summary>
		/// The _filter.
		/// </summary>
		private Filter filter = null;

		/// <summary>
		/// The start record and the number of records
		/// </summary>
		private int startRecord = 0;
		private int noRecords = 0;

		/// <summary>
		/// Returns Numarul de inregistrari ale interogarii
		/// </summary>
		public int NoRecords
		{
			get
			{
				return noRecords;
			}
		}

		private bool recordCountNeeded = false;

		private int recordCount = -1;

		/// <summary>
		/// The command timeout
		/// </summary>
		private int commandTimeout = 0;

		private bool commandTimeoutSet = false;

		private bool needToUpdateQueryStatementFromCallContext = false;

		private bool needToUpdateQueryStatementFromCallContext_NeDeterminat = false;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the parameters.
		/// </summary>
		/// <value>The parameters.</value>
		private ParameterDefinitionDictionary Parameters
		{
			get
			{
				if (parameters == null)
				{
					parameters = new ParameterDefinitionDictionary();
				}
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}

		/// <summary>
		/// Sets the command timeout.
		/// </summary>
		/// <value>The command timeout.</value>
		public int CommandTimeout
		{
			set
			{
				commandTimeoutSet = true;
				commandTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets the meta data.
		/// </summary>
		/// <value>The meta data.</value>
		internal QueryMetadata Metadata
		{
			get
			{
				return (queryStatement == null ? null : queryStatement.MetaData);
			}
			set
			{
				if (queryStatement == null)
				{
				}
				else
					queryStatement.MetaData = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [record count needed].
		/// </summary>
		/// <value><c>true</c> if [record count needed]; otherwise, <c>false</c>.</value>
		public bool RecordCountNeeded
		{
			get
			{
				return recordCountNeeded;
			}
			set
			{
				recordCountNeeded = value;
			}
		}

		/// <summary>
		/// Gets or sets the record count.
		/// </summary>
		/// <value>The record count.</value>
		public int RecordCount
		{
			get
			{
				return recordCount;
			}
			set
			{
				recordCount = value;
			}
		}
		#endregion

		#region CtorSetter
		/// <summary>
		/// Ctors the setter.
		/// </summary>
		/// <param name="inputQueryStatement">The input query statement.</param>
		/// <param name="filter">The filter.</param>
		private void CtorSetter(QueryStatement inputQueryStatement, Filter filter)
		{
			Debug.Assert(inputQueryStatement != null);

			// clone the input; a range given to the constructor goes on the copy only, so the
			// caller's statement keeps its own.
			queryStatement = inputQueryStatement.Clone();
			if (noRecords > 0)
			{
				queryStatement.StartRecord = startRecord;
				queryStatement.NoRecords = noRecords;
			}
			this.filter = filter;

			// Reading the grid context before building the SQL matters: a true result means grid
			// paging was applied, and Execute(qm) then rebuilds the statement only if sort, search
			// or filter need it.
			needToUpdateQueryStatementFromCallContext_NeDeterminat = ReadQryParametersFromContext(Metadata);
			// The SQL built here uses only the constructor filter; grid search and filters are
			// added later in SetTheCallContextOptions, which rebuilds both statements.
			queryStatement.GetStatementsForFilter(filter, out sqlStatement, out sqlStatementCount);
		}

		/// <summary>
		/// Reads the QRY parameters from context.
		/// </summary>
		/// <param name="metadata">The metadata.</param>
		private bool ReadQryParametersFromContext(QueryMetadata metadata)
		{
			//Pagina curenta, sortare si cautare, 
			DataFromGridToDAL df = GridContext.Get(metadata);
			if (df == null)
			{
				return false;
			}

			// Grid paging is zero-based by page: page 2 with size 25 starts at record 50 and takes
			// 25 rows. This overrides any range given to the constructor.
			queryStatement.StartRecord = df.CurrentPage * df.PageSize;
			queryStatement.NoRecords = df.PageSize;
			startRecord = df.CurrentPage * df.PageSize;
			noRecords = df.PageSize;

			if (df.SortField.Length > 0)
			{
				needToUpdateQueryStatementFromCallContext = true;
			}
			if (df.SearchString.Length > 0 || df.Filter != null)
			{
				needToUpdateQueryStatementFromCallContext = true;
			}
			if (df.SortByPK)
			{
				needToUpdateQueryStatementFromCallContext = true;
			}
			return true;
		}
		#endregion

		#region SetTheCallContextOptions
		/// <summary>
		/// Sets the for which getting datatable browsing actions and a default filter was set the options log in callcontext
		/// </summary>
		/// <param name="qm">The qm.</param>
		private void SetTheCallContextOptions(QueryMetadata qm)
		{
			DataFromGridToDAL df = GridContext.Get(qm);
			if (df != null)
			{
				queryStatement.StartRecord = df.CurrentPage * df.PageSize;
				queryStatement.NoRecords = df.PageSize;
				startRecord = df.CurrentPage * df.PageSize;
				noRecords = df.PageSize;
				// The primary key is appended last as a tiebreaker so paging stays stable across
				// pages; it is skipped if its name already appears anywhere in the ORDER BY text.
				if (df.SortByPK && qm.PrimaryKey != null)
				{
					string pkName = qm.PrimaryKey.ColumnName;
					if (queryStatement.OrderBy != null && queryStatement.OrderBy.Trim().Length > 0)
					{
						//pk nu a fost introdus inca in tabel
						int index = queryStatement.OrderBy.IndexOf(pkName);
						if (index < 0)
						{
							queryStatement.OrderBy += string.Format(",{0} {1} ", qm.PrimaryKey.ColumnName, SortDirection(df.SortOrderByPK));
						}
					}
					else
					{
						queryStatement.OrderBy = qm.PrimaryKey.ColumnName + " " + SortDirection(df.SortOrderByPK);
					}
				}
				if (df.SortField.Length > 0)
				{
					// The grid sort column goes first. If it is already in the ORDER BY with no
					// direction, ASC or DESC, that item is replaced in place; otherwise the old
					// ORDER BY is kept after it. For example, "C2, C1 desc" sorted by C1 ascending
					// becomes "C2, C1 ASC".
					string dataSortMemb = qm.MemberDefinitions[df.SortField].ColumnName;
					string sortResult = dataSortMemb + " " + SortDirection(df.SortOrder);
					if (queryStatement.OrderBy != null && queryStatement.OrderBy.Trim().Length > 0)
					{
						string ordby = queryStatement.OrderBy.Trim();
						int dataSortMembIdx = ordby.IndexOf(dataSortMemb);
						//if the field does not exist yet!
						if (dataSortMembIdx == -1)
						{
							sortResult += ", " + ordby;
						}
						else
						{
							int splitIdx = ordby.IndexOf(',', dataSortMembIdx);
							if (splitIdx == -1)
							{
								splitIdx = ordby.Length;
							}
							string ordSubitem = ordby.Substring(dataSortMembIdx, splitIdx - dataSortMembIdx);
							// Replaces all occurences of dataSortMemb in ordSubItem with an empty string. That means 
							// "C1 desc" becomes " desc".
							string ascDescPart = ordSubitem.Replace(dataSortMemb, string.Empty).Trim();
							// If " desc" begins with desc or asc, the specified col is found and must replace.
							if (ascDescPart.Length == 0 || ascDescPart.ToUpper() == "ASC" || ascDescPart.ToUpper() == "DESC")
							{
								// Replace works on every match of the item text, not just the one
								// found at dataSortMembIdx.
								sortResult = ordby.Replace(ordSubitem, sortResult);
							}
							else
							{
								sortResult += ", " + ordby;
							}
						}

					}
					queryStatement.OrderBy = sortResult;

				}
				if (df.SearchString.Length > 0)
				{
					string dataSearchMemb = qm.MemberDefinitions[df.SearchField].ColumnName;
					FilterCondition cond = new FilterCondition();
					cond.ColumnName = dataSearchMemb;
					cond.ColumnType = qm.MemberDefinitions[df.SearchField].ColumnType;
					cond.Value1 = df.SearchString;

					// Search matches values that begin with the search string; ANSI string columns
					// need their own condition type.
					if (cond.ColumnType == DataType.AnsiString)
					{
						cond.ConditionType = ConditionType.AnsiBeginning;
					}
					else
					{
						cond.ConditionType = ConditionType.Beginning;
					}

					// The search condition is added to the end of a new array, so the constructor
					// filter's conditions and their order are kept and the Filter object passed in
					// is not changed.
					if (filter == null)
					{
						filter = new Filter(new FilterCondition[] { cond });
					}
					else
					{
						FilterCondition[] newfi = new FilterCondition[filter.Conditions.Length + 1];
						Array.Copy(filter.Conditions, newfi, filter.Conditions.Length);
						newfi[filter.Conditions.Length] = cond;
						filter = new Filter(newfi);
					}
				}
				//If there is a filter in Call Context add it to filter variable
				if (df.Filter != null)
				{
					// The grid filter is merged last, so it also covers the search condition.
					filter = df.Filter.Merge(filter);
				}
				queryStatement.GetStatementsForFilter(filter, out sqlStatement, out sqlStatementCount);
			}
		}

		/// <summary>
		/// Returns the sort direction keyword (ASC or DESC) for the given sort order, or an empty string.
		/// </summary>
		/// <param name="order">The sort order.</param>
		/// <returns>The sort direction keyword.</returns>
		private static string SortDirection(object order)
		{
			// Convert.ToString returns an empty string for null. Any value other than ASC or DESC,
			// in any case, gives an empty direction, so the database default applies and nothing
			// else is put into the SQL.
			string o = Convert.ToString(order);
			if (o == null)
			{
				return string.Empty;
			}
			o = o.Trim().ToUpper();
			return (o == "ASC" || o == "DESC") ? o : string.Empty;
		}
		#endregion Override because of callcontext

		#region Private Methods : CtorRecordRangeSetter
		/// <summary>
		/// Ctors the record range setter.
		/// </summary>
		/// <param name="queryStatement">The query statement.</param>
		/// <param name="startRecord">The start record.</param>
		/// <param name="noRecords">The no records.</param>
		private void CtorRecordRangeSetter(QueryStatement queryStatement, int startRecord, int noRecords)
		{
			// A zero or negative page size leaves the statement's own range unchanged. This must
			// run before CtorSetter, which puts the range on its copy of the statement.
			if (noRecords > 0)
			{
				this.startRecord = startRecord;
				this.noRecords = noRecords;
			}
		}
		#endregion 

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryRunner"/> class.
		/// </summary>
		/// <param name="sqlStatement">The sql statement.</param>
		public QueryRunner(string sqlStatement)
		{
			Debug.Assert(sqlStatement != null);

			this.sqlStatement = sqlStatement;
		}

		/// <summary>
		/// Initializes a new instance of the QueryRunner class.
		/// </summary>
		public QueryRunner(string sqlStatement, bool needNewConnection)
		{
			Debug.Assert(sqlStatement != null);

			this.needNewConnection = needNewConnection;
			this.sqlStatement = sqlStatement;
		}

		/// <summary>
		/// Initializes a new instance of the QueryRunner class.
		/// </summary>
		public QueryRunner(QueryStatement queryStatement, Draverix.Common.Data.Filter filter)
		{
			CtorSetter(queryStatement, filter);
		}

		public QueryRunner(QueryStatement queryStatement, Draverix.Common.Data.Filter filter, bool needNewConnection)
		{
			this.needNewConnection = needNewConnection;
			CtorSetter(queryStatement, filter);
		}

		/// <summary>
		/// Initializes a new instance of the QueryRunner class.
		/// </summary>
		public QueryRunner(QueryStatement queryStatement, Draverix.Common.Data.Filter filter, int startRecord, int noRecords)
		{
			// Range first, clone second: CtorSetter puts the range on its copy of the statement.
			CtorRecordRangeSetter(queryStatement, startRecord, noRecords);
			CtorSetter(queryStatement, filter);
		}

		public QueryRunner(QueryStatement queryStatement, Draverix.Common.Data.Filter filter, int startRecord, int noRecords, bool needNewConnection)
		{
			this.needNewConnection = needNewConnection;
			CtorRecordRangeSetter(queryStatement, startRecord, noRecords);
			CtorSetter(queryStatement, filter);
		}

		/// <summary>
		/// Initializes a new instance of the QueryRunner class.
		/// </summary>
		public QueryRunner(QueryStatement queryStatement, int startRecord, int noRecords)
		{
			CtorRecordRangeSetter(queryStatement, startRecord, noRecords);
			CtorSetter(queryStatement, null);
		}

		public QueryRunner(QueryStatement queryStatement, int startRecord, int noRecords, bool needNewConnection)
		{
			this.needNewConnection = needNewConnection;
			CtorRecordRangeSetter(queryStatement, startRecord, noRecords);
			CtorSetter(queryStatement, null);
		}

		/// <summary>
		/// Initializes a new instance of the QueryRunner class.
		/// </summary>
		public QueryRunner(QueryStatement queryStatement)
		{
			CtorSetter(queryStatement, null);
		}

		public QueryRunner(QueryStatement queryStatement, bool needNewConnection)
		{
			this.needNewConnection = needNewConnection;
			CtorSetter(queryStatement, null);
		}

		/// <summary>
		/// Initializes a new instance of the QueryRunner class.
		/// </summary>
		private QueryRunner()
		{
		}

		#endregion

		#region Execute
		/// <summary>
		/// Creates the DB context.
		/// </summary>
		/// <returns></returns>
		private IDbConnection CreateDatabaseContext()
		{
			IDbConnection myDbContext = null;
			if (needNewConnection)
			{
				myDbContext = Database.GetConnection();
				myDbContext.Open();
			}
			else
			{
				myDbContext = Draverix.DataAccess.Transactions.MyDbContext.GetDbContext(false);
			}
			return myDbContext;
		}

		/// <summary>
		/// Executes the specified command behavior.
		/// </summary>
		/// <returns>Executed query result</returns>
		public IDataReader Execute()
		{
			return Execute(CommandBehavior.Default);
		}

		/// <summary>
		/// Executes the specified command behavior.
		/// </summary>
		/// <param name="commandBehavior">The command behavior.</param>
		/// <returns>Executed query result</returns>
		public IDataReader Execute(CommandBehavior commandBehavior)
		{
			// The connection is kept in a field and not disposed here, because the returned reader
			// still needs it; Dispose closes both.
			myDbContext = CreateDatabaseContext();

			try
			{
				// Create command.
				command = myDbContext.CreateCommand();
				command.CommandType = CommandType.Text;
				command.CommandText = sqlStatement;
				if (commandTimeoutSet)
				{
					command.CommandTimeout = commandTimeout;
				}
				if (recordCountNeeded)
				{
					// The count runs before parameters are bound on the main command, but it binds
					// its own copy through SetCommandParameters.
					recordCount = GetRecordCount(command.CommandText, myDbContext);
				}
				Debug.WriteLine(string.Format("Executing command({0}): {1}", command.GetHashCode(), OneLineCommandText(command)));

				// Set command parameters.
				SetCommandParameters(command, Parameters, queryStatement);

				// Excecute the query.
				reader = command.ExecuteReader(commandBehavior);

				// Return the result.
				return Database.GetDataReader(reader, this.Metadata);
			}
			catch (Exception ex)
			{
				ErrorManager.Publish(ex);
				throw DALExceptionTranslator.Translate(ex);
			}
		}

		/// <summary>
		/// Gets the record count.
		/// </summary>
		/// <param name="sqlQueryToExecute">The SQL query to execute.</param>
		/// <param name="myDbContext">My database context.</param>
		/// <returns></returns>
		private int GetRecordCount(string sqlQueryToExecute, IDbConnection myDbContext)
		{
			int count;
			// Anything from the first ORDER BY onward is cut off before the query is wrapped,
			// because an ordered subquery is not allowed or needed in a count. The search is
			// case-insensitive and does not skip ORDER BY inside a subquery or a literal.
			int indexOrderBy = sqlQueryToExecute.ToUpper().IndexOf("ORDER BY");
			string sqlQ;
			if (indexOrderBy != -1)
			{
				sqlQ = "SELECT COUNT(*) FROM (" + sqlQueryToExecute.Substring(0, indexOrderBy) + ") tbl";
			}
			else
			{
				sqlQ = "SELECT COUNT(*) FROM (" + sqlQueryToExecute + ") tbl";
			}

			IDbCommand cmdC = myDbContext.CreateCommand();
			using (cmdC)
			{
				cmdC.CommandText = sqlQ;
				cmdC.CommandType = CommandType.Text;

				// Uses the main command's hash so both log lines can be matched; command must
				// already be set, as it is when called from Execute.
				Debug.WriteLine(string.Format("Executing command count({0}): {1}", command.GetHashCode(), ToLine(cmdC.CommandText)));

				SetCommandParameters(cmdC, Parameters, queryStatement);
				object countValue = cmdC.ExecuteScalar();

				if (countValue == null)
				{
					throw new ArgumentException("ExecuteScalar for sql counting return value null");
				}
				else
				{
					count = int.Parse(countValue.ToString());
				}
			}
			return count;
		}

		/// <summary>
		/// Creates the command
		/// </summary>
		/// <param name="myDbContext">My database context.</param>
		/// <returns></returns>
		public IDbCommand CreateCommand(IDbConnection myDbContext)
		{
			return CreateCommand(myDbContext, false);
		}

		/// <summary>
		/// Creates the command.
		/// </summary>
		/// <param name="myDbContext">My database context.</param>
		/// <param name="counting">if set to <c>true</c> [counting].</param>
		/// <returns></returns>
		public IDbCommand CreateCommand(IDbConnection myDbContext, bool counting)
		{
			// Create command.
			IDbCommand command = myDbContext.CreateCommand();
			command.CommandType = CommandType.Text;
			if (counting)
			{
				Database.PrepareSelectCountCommand(command, sqlStatement, sqlStatementCount);
			}
			else
			{
				command.CommandText = sqlStatement;
			}
			if (commandTimeoutSet)
			{
				command.CommandTimeout = commandTimeout;
			}

			Debug.WriteLine(string.Format("Executing command({0}) to create DataTable: {1}", command.GetHashCode(), OneLineCommandText(command)));

			// Set command parameters.
			SetCommandParameters(command, Parameters, queryStatement);

			return command;
		}

		/// <summary>
		/// Executes the row.
		/// </summary>
		/// <param name="qm">The qm.</param>
		/// <returns></returns>
		public IDataRow ExecuteRow(QueryMetadata qm)
		{
			foreach (QueryMemberDefinition memDef in qm.MemberDefinitions)
			{
				// Each column becomes an output parameter named with the out marker, for example
				// "oName". ParametersDataRow reads the values back under the same name.
				ParameterDefinition param = new ParameterDefinition(ParametersDataRow.OutMarker + memDef.MemberName, memDef.ColumnType, memDef.Length, null);
				// A member declared without a length gets room for the longest string that is not
				// (max).
				if (param.Size == 0)
				{
					param.Size = 4000;
				}
				param.Scale = memDef.Scale;
				param.Precision = memDef.Precision;
				this.Parameters.Add(param.Name, param);
			}

			using (IDbConnection myDbContext = CreateDatabaseContext())
			{
				try
				{
					command = this.CreateCommand(myDbContext);

					// Wrapping in BEGIN/END runs the statement as an anonymous PL/SQL block, so a
					// SELECT ... INTO can fill the output parameters.
					command.CommandText =
						"\n\tBEGIN\n\t" +
						command.CommandText + ";\n\tEND;\n\t";

					// Excecute the query.
					command.ExecuteNonQuery();

					// Return the result.
					return new ParametersDataRow(command.Parameters);
				}
				catch (Exception ex)
				{
					ErrorManager.Publish(ex);
					throw DALExceptionTranslator.Translate(ex);
				}
			}
		}

		/// <summary>
		/// Executes the specified QM.
		/// </summary>
		/// <param name="qm">The qm.</param>
		/// <returns></returns>
		public GenericDataTable Execute(QueryMetadata qm)
		{
			// Rebuild from the grid when sort, search or filter came from it, or when no grid
			// context was found for a statement-based runner. When the grid context holds only
			// paging, the statements built in the constructor are kept.
			if (needToUpdateQueryStatementFromCallContext || (!needToUpdateQueryStatementFromCallContext_NeDeterminat && queryStatement != null))
			{
				SetTheCallContextOptions(qm);
			}

			// Counting is done only for paged statement queries; the total comes back through an
			// output parameter named Count, read after the fill.
			bool needToCount = queryStatement != null && NoRecords > 0 && queryStatement.Type != QueryStatement.SelectType.SelectWithoutCount;

			if (needToCount)
			{
				ParameterDefinition param = new ParameterDefinition("Count", DataType.Int, 0, null);
				this.Parameters.Add(param.Name, param);
			}
			using (IDbConnection myDbContext = CreateDatabaseContext())
			{
				try
				{
					command = this.CreateCommand(myDbContext, needToCount);

					GenericDataTable dataTable = Database.FillDataTable(qm, command, startRecord, noRecords);

					if (needToCount)
					{
						IDataParameter parameter = (IDataParameter)command.Parameters[Database.ParameterPrefix + "Count"];
						// The cast assumes the provider returns the count as an Int32; another
						// numeric type would throw here.
						dataTable.AllRowsCount = (int)parameter.Value;
					}
					return dataTable;
				}
				catch (Exception ex)
				{
					ErrorManager.Publish(ex);
					throw DALExceptionTranslator.Translate(ex);
				}
			}
		}

		/// <summary>
		/// Executes the scalar.
		/// </summary>
		/// <returns></returns>
		public object ExecuteScalar()
		{
			using (IDbConnection myDbContext = CreateDatabaseContext())
			{
				try
				{
					return this.CreateCommand(myDbContext).ExecuteScalar();
				}
				catch (Exception ex)
				{
					ErrorManager.Publish(ex);
					throw DALExceptionTranslator.Translate(ex);
				}
			}
		}

		/// <summary>
		/// Sets the command parameters.
		/// </summary>
		/// <param name="aCmd">A CMD.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="queryStatement">The query statement.</param>
		private void SetCommandParameters(IDbCommand aCmd, ParameterDefinitionDictionary parameters, QueryStatement queryStatement)
		{
			if (parameters == null)
			{
				return;
			}

			// adauga parametrii definiti in metadate
			if (queryStatement != null)
			{
				aCmd.CommandText = SetUserParameters(aCmd.CommandText);
			}

			ParameterDefinition[] paramDef = parameters.Values;

			for (int i = 0; i < paramDef.Length; i++)
			{
				ParameterDefinition pd = paramDef[i];
				IDbDataParameter param = aCmd.CreateParameter();

				// Parameters with a null value are outputs; SetParameter never stores a null, so
				// values set by callers are always inputs.
				param.Direction = pd.Value == null ? ParameterDirection.Output : ParameterDirection.Input;

				// Get the Parameter Name from GetParameterName()
				param.ParameterName = Database.GetParameterName(pd.Name);
				param.Value = pd.Value;
				param.Size = pd.Size;

				aCmd.Parameters.Add(param);


				if (pd.Type != null)
				{
					DataType dataType = (DataType)pd.Type;
					Database.SetParameterType(param, dataType);
					if (dataType == DataType.Decimal)
					{
						param.Scale = pd.Scale;
						param.Precision = pd.Precision;
					}
				}
				else
				{
					// Se face OUT-ul cu CHAR la colectiile de metadate
					//E.g select param0 = :param0, param1 = :param1 into param0, param1
					if ((param.DbType == DbType.String))
					{
						param.DbType = DbType.AnsiString;
					}
				}


				Debug.WriteLine(
					string.Format("COMMAND({0}) PARAMETER: NAME({1}) VALUE({2})", aCmd.GetHashCode(), param.ParameterName, param.Value));

			}
		}

		/// <summary>
		/// Sets the user parameters.
		/// </summary>
		/// <param name="statement">The statement.</param>
		/// <returns>sql string to upate user parameters</returns>
		private string SetUserParameters(string statement)
		{
			StringCollection paramList = GetUserParameters(statement);
			if (paramList.Count > 0)
			{
				StringBuilder s = new StringBuilder(statement);
				for (int i = 0; i < paramList.Count; i++)
				{
					// get parameteres from list
					ParameterDefinition userParam = parameters[paramList[i]];
					if (userParam == null)
					{
						throw new ArgumentException("User parameter not set " + paramList[i]);
					}
					// Every occurrence of the user prefix plus the name is rewritten to the
					// provider prefix plus the stored parameter name. A name that is a prefix of
					// another, such as P1 and P10, would also match inside the longer one.
					s.Replace(DALConstants.SQL_USER_PARAMETER_PREFIX + paramList[i], Database.ParameterPrefix + userParam.Name);
				}
				return s.ToString();
			}
			else
			{
				return statement;
			}
		}

		/// <summary>
		/// Gets the user parameters.
		/// </summary>
		/// <param name="whereString">The where string.</param>
		/// <returns></returns>
		private static StringCollection GetUserParameters(string whereString)
		{
			int startIndex = 0;
			int indexSQL_USER_PARAMETER_PREFIX;
			StringCollection paramList = new StringCollection();
			while ((indexSQL_USER_PARAMETER_PREFIX = whereString.IndexOf(DALConstants.SQL_USER_PARAMETER_PREFIX, startIndex)) != -1)
			{
				// An odd count of quotes before the marker means it is inside a string literal and
				// is not a parameter.
				int stringLiteralSeparators = GetStringLiteralSeparators(whereString.Substring(0, indexSQL_USER_PARAMETER_PREFIX));
				if ((stringLiteralSeparators % 2) != 0)
				{
					// this is an unclosed line
					startIndex += 2;
				}
				else
				{
					// build the parameter name
					string paramName = "";
					int j;
					// The name starts two characters after the marker and runs to =, <, >, space, ;
					// or ) or the end of the text.
					for (j = indexSQL_USER_PARAMETER_PREFIX + 2;
						j < whereString.Length;
						j++)
					{
						// search for all the separators
						if (IsSqlParameterSeparator(whereString[j]))
						{
							// this is the end
							break;
						}
						paramName += whereString[j];
					}
					paramList.Add(paramName);
					startIndex = j;
					if (startIndex >= whereString.Length) break;
				}
			}
			return paramList;
		}

		/// <summary>
		/// Determines whether [is SQL parameter separator] [the specified sep].
		/// </summary>
		/// <param name="sep">The sep.</param>
		/// <returns>
		/// 	<c>true</c> if [is SQL parameter separator] [the specified sep]; otherwise, <c>false</c>.
		/// </returns>
		private static bool IsSqlParameterSeparator(char sep)
		{
			return sep == '=' ||
				sep == '<' ||
				sep == '>' ||
				sep == ' ' ||
				sep == ';' ||
				sep == ')';
		}

		/// <summary>
		/// Gets the string literal separators.
		/// </summary>
		/// <param name="str">The str.</param>
		/// <returns>String literal separators</returns>
		private static int GetStringLiteralSeparators(string str)
		{
			int countStringLiteralSeparators = 0;
			for (int i = 0;
				i < str.Length;
				i++)
			{
				if (str[i] == '\'')
					countStringLiteralSeparators++;
			}
			return countStringLiteralSeparators;
		}


		/// <summary>
		/// Sets the parameter.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="parameterValue">The parameter value.</param>
		public void SetParameter(string parameterName, object parameterValue)
		{
			if (parameterName == null || parameterName.Length == 0)
			{
				throw new ArgumentException("Parameter name is null or empty");
			}
			// A null value is ignored, so it cannot bind null or remove a parameter set earlier.
			if (parameterValue == null)
			{
				return;
			}
			ParameterDefinition paramDef = new ParameterDefinition();
			paramDef.Value = parameterValue;
			if (Metadata != null)
			{
				QueryMemberDefinition member = Metadata.MemberDefinitions.Get(parameterName);
				if (member != null)
				{
					// A known member is stored under its column name with its column type, so a
					// later call with the same name replaces it.
					paramDef.Name = Metadata[parameterName].ColumnName;
					paramDef.Type = member.ColumnType;
				}
				else
				{
					paramDef.Name = parameterName;
				}
			}
			else
			{
				paramDef.Name = parameterName;
			}
			Parameters[paramDef.Name] = paramDef;
		}
		#endregion

		#region Utils

		/// <summary>
		/// Returns a sql command text, removing any 
		/// carriage returns or newlines. This makes the sql easy
		/// to read in the debug logs.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		private string OneLineCommandText(IDbCommand command)
		{
			return ToLine(command.CommandText);
		}

		/// <summary>
		/// Converts a text in one line.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>The text in one line</returns>
		private string ToLine(string text)
		{
			return text.Replace("\n", " ").Replace("\r", " ");
		}

		/// <summary>
		/// Cleanups this instance.
		/// </summary>
		private void Cleanup()
		{
			DALUtil.Close(reader);
			if (myDbContext != null)
			{
				myDbContext.Dispose();
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Cleanup();
		}

		#endregion
	}
	#endregion

	#region ParametersDataRow
	/// <summary>
	/// The parameters data row.
	/// </summary>
	public class ParametersDataRow : IDataRow
	{
		/// <summary>
		/// The out marker.
		/// </summary>
		public const char OutMarker = 'o';
		/// <summary>
		/// The parameters.
		/// </summary>
		private IDataParameterCollection parameters;

		/// <summary>
		/// Initializes a new instance of the <see cref="ParametersDataRow"/> class.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public ParametersDataRow(IDataParameterCollection parameters)
		{
			this.parameters = parameters;
		}

		/// <summary>
		/// Gets the <see cref="System.Object"/> with the specified column name.
		/// </summary>
		public object this[string columnName]
		{
			get
			{
				IDataParameter param =
					(IDataParameter)parameters[
					Database.ParameterPrefix +
					OutMarker +
					columnName];

				// Get the return value	
				return Database.GetParameterValue(param);
			}
		}
	}
	#endregion
}
#endregion
