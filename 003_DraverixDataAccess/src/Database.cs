using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Draverix.Common.Data;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.Transactions.Wrappers;

namespace Draverix.DataAccess
{
	/// <summary>
	/// This class provides a series of properties and methods that help switching between diferent data providers.
	/// </summary>
	public sealed class Database
	{
		private Database(){ }

		/// <summary>
		/// A public static field, so a change affects every caller in the process.
		/// </summary>
		public static bool StringEmptyIsNull = true;

		public static readonly string IdentifierPrefix;
		public static readonly string IdentifierSufix;
		public static readonly string ParameterPrefix;
		public static readonly string SpParameterPrefix;
		public static readonly char[] SpParameterPrefixChars;
		public static readonly string SetCountParameter;
		public static readonly string IdentifierSeparator;

		private static readonly DatabaseHelper helper;
		/// <summary>
		/// Runs once per process, so the provider chosen in the configuration is fixed until
		/// restart, and every static member depends on it.
		/// </summary>
		static Database()
		{
			switch (ApplicationConfiguration.AppSettings.DbSettings.ProviderType)
			{
				// OleDb is handled with the Oracle helper: no identifier quoting, ':' as the
				// parameter prefix, and an empty stored-procedure prefix.
				case ProviderType.OleDb:
					helper					= new OracleDatabaseHelper();
					IdentifierPrefix		= IdentifierSufix = SpParameterPrefix = String.Empty;
					ParameterPrefix			= ":";
					// The record count is placed in an output parameter named Count; the Oracle
					// form uses SELECT ... INTO while the SQL Server form assigns the variable.
					SetCountParameter		= "COUNT(*) INTO :Count";
					IdentifierSeparator		= ".";
					break;
				case ProviderType.SqlServer:
					helper			= new SqlServerDatabaseHelper();
					IdentifierPrefix= "[";
					IdentifierSufix = "]";
					SpParameterPrefix=ParameterPrefix = "@";
					SetCountParameter = "@Count = COUNT(*)";
					IdentifierSeparator = ".";
					break;
				default:
					// Any other provider fails type initialization, so every later use of Database
					// throws.
					throw	new DALProviderNotImplementedException();
			}
			// With the Oracle settings this array is empty, because SpParameterPrefix is empty.
			SpParameterPrefixChars = SpParameterPrefix.ToCharArray();
		}

		///<summary>
		///Converts db strings to empty strings if the StringEmptyIsNull property is set to true or check if strings are emty or null if the StringEmptyIsNull property is set to false
		///</summary>
		public static bool IsNullString(object obj)
		{
			return helper.IsNullString(obj);
		}

		public static void PrepareIdentityInsert(StringBuilder strOutput, AbstractCommandWrapper absCommand, BaseMetadata tableMetadata, string insertFields, string insertParams)
		{
			helper.PrepareIdentityInsert(strOutput, absCommand, tableMetadata, insertFields, insertParams);
		}

		public static void PrepareReturnResultset(IDbCommand cmd)
		{
			helper.PrepareReturnResultset(cmd);
		}

		///<summary>
		///Combines a select and a selectCount statement. select - statement used to retrieve actual data. selectCount - statement used to check recordcount
		///</summary>
		public static void PrepareSelectCountCommand (IDbCommand cmd, string select, string selectCount)
		{
			helper.PrepareSelectCountCommand (cmd, select, selectCount);
		}


		public static string GetStatementCountForFilter(QueryStatement statement, Filter filter)
		{
			return helper.GetStatementCountForFilter(statement, filter);
		}

		public static string GetStatementForFilter(QueryStatement statement, Filter filter)
		{
			return helper.GetStatementForFilter(statement, filter);
		}

		public static string GetParameterFieldList(QueryMetadata metadata)
		{
			return helper.GetParameterFieldList(metadata);
		}

		public static void SetProviderParameterType(IDataParameter parameter, object providerDataType)
		{
			helper.SetProviderParameterType(parameter, providerDataType);
		}

		///<summary>
		///Sets a db parameter type
		///</summary>
		public static void SetParameterType(IDataParameter parameter, DataType dataType)
		{
			helper.SetParameterType(parameter, dataType);
		}
	
		public static IDbConnection GetConnection()
		{
			return helper.GetConnection();
		}

		///<summary>
		///Getter for DbDataAdapter
		///</summary>
		public static DbDataAdapter GetDbDataAdapter(IDbCommand command)
		{
			return helper.GetDbDataAdapter(command);
		}

		public static IDataReader GetDataReader(IDataReader reader, QueryMetadata metadata)
		{
			return helper.GetDataReader(reader, metadata);
		}

		public static string GetSpParameterName(string name)
		{
			if (name.StartsWith(SpParameterPrefix))
				return name;
			return ParameterPrefix + name;
		}

		/// <summary>
		/// The prefix is added only once, so the call can be repeated: with Oracle, "Id" becomes
		/// ":Id" and ":Id" stays ":Id".
		/// </summary>
		public static string GetParameterName(string name)
		{
			if (name.StartsWith(ParameterPrefix))
				return name;
			return ParameterPrefix + name;
		}


		public static GenericDataTable FillDataTable(QueryMetadata qm, System.Data.IDbCommand command, int startRecord, int noRecords)
		{
			GenericDataTable gdtTable   =	GenericDataTable.CreateForFill(qm);
			DbDataAdapter adapter		=	Database.GetDbDataAdapter(command);
			// Without metadata no table mapping is added, and the adapter keeps the result's own
			// column names.
			if (qm != null)
			{
				ITableMapping tableMapping  =	qm.GetTableMappings();
				adapter.TableMappings.Add(tableMapping);
			}

			// startRecord is zero-based and noRecords is the maximum number of rows. The adapter
			// reads and skips the earlier rows itself, so later pages still read all the preceding
			// rows.
			adapter.Fill(gdtTable.DataSet, startRecord, noRecords, gdtTable.TheDataTable.TableName);

			return gdtTable;
		}

		public static GenericDataTable FillDataTable(QueryMetadata qm, System.Data.IDbCommand command)
		{
			GenericDataTable gdtTable	=	GenericDataTable.CreateForFill(qm);

			DbDataAdapter adapter		=	Database.GetDbDataAdapter(command);

			if (qm != null)
			{
				ITableMapping tableMapping  =	qm.GetTableMappings();
				adapter.TableMappings.Add(tableMapping);
			}

			adapter.Fill(gdtTable.DataSet, gdtTable.TheDataTable.TableName);

			return gdtTable;
		}
		
		/// <summary>
		/// Used to insert a file in the db - calls DatabaseHelper.SetBlob
		/// </summary>
		/// <param name="tableName">The name of the table to alter</param>
		/// <param name="blobColumnName">The name of the column containing the blob</param>
		/// <param name="dataType">The data type of the blob column</param>
		/// <param name="pkColumnName">The name of the primary key column of the table pointed out by tableName</param>
		/// <param name="entityId">The id of the current entity</param>
		/// <param name="version">The version of the current entity</param>
		/// <param name="dataAvailable">The data available event handler</param>
		/// <returns>The result returned by the database helper</returns>
		public static int SetBlob(string tableName, string blobColumnName, DataType dataType, string pkColumnName, int entityId, int version, DataAvailableEventHandler dataAvailable)
		{
			return helper.SetBlob(tableName, blobColumnName, dataType, pkColumnName, entityId, version, dataAvailable);
		}

		public static void GetBlob(string tableName, string blobColumnName, DataType dataType, string pkColumnName, int entityId, DataAvailableEventHandler dataAvailable)
		{
			helper.GetBlob(tableName, blobColumnName, dataType, pkColumnName, entityId, dataAvailable);
		}

		/// <summary>
		/// Used to return the string of the filter conditions
		/// </summary>
		/// <param name="filter">The filter</param>
		/// <returns>The string filter representation</returns>
		public static string ParseFilter(Filter filter)
		{
			StringBuilder builder = new StringBuilder();
			// The false argument is passed straight to the helper; the filter text is built by the
			// provider-specific code.
			helper.AppendFilter(builder, filter, false);
			return builder.ToString();
		}

		/// <summary>
		/// Used to get the value of a parameter; Oracle booleans have some problems.
		/// </summary>
		/// <param name="parameter">The parameter</param>
		/// <returns></returns>
		public static object GetParameterValue(IDataParameter parameter)
		{
			// A boolean-typed parameter whose value is not a Boolean, such as a number coming back
			// from Oracle, is converted and written back into the parameter. DBNull is left as it
			// is.
			if (parameter.DbType == DbType.Boolean && parameter.Value != DBNull.Value && !(parameter.Value is Boolean))
				parameter.Value = Convert.ToBoolean(parameter.Value);
			return parameter.Value;
		}
	}

	public delegate void DataAvailableEventHandler(object sender, DataAvailableEventArgs e);
}
