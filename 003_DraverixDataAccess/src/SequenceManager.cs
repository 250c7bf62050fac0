using System;
using System.Data;
using System.Collections;

using Draverix.Common.Data;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess;

namespace Draverix.DataAccess
{
	/// <summary>
	/// Sequence manager to obtain unique values.
	/// If these value are defined as Primary Key then they will be easier identification in database.
	/// </summary>
	public class SequenceManager
	{
		#region Constants

		/// <summary>
		/// Table name
		/// </summary>
		private const string TABLE_NAME = "AutoNumberMgr";

		private const string TABLENAME_COLUMN = "TableName";

		private const string LASTVALUE_COLUMN = "NextValue";

		private const int INITIAL_SEQUENCEVALUE = 1000;

		private const int INCREMENT_SEQUENCEVALUE = 1;
		#endregion

		#region Static Variable(s)

		private static Hashtable hashSequenceCurrentByTable = new Hashtable();

		private static Hashtable hashSequenceLimitByTable = new Hashtable();

		private static object lockObject = new object();

		#endregion

		#region Constructors
		/// <summary>
		/// Overides the default constructor.
		/// </summary>
		private SequenceManager()
		{
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Get a unique value for a table.
		/// </summary>
		/// <param name="tableName">Table name</param>
		/// <returns>Unique value</returns>
		public static int Next(string tableName)
		{
			lock (lockObject)
			{
				// Ids are handed out from an in-memory block of SequenceSizeCached values per
				// table. The database counter moves a whole block at a time, so ids left unused in
				// a block are skipped after a restart.
				int seq = 0;

				if (!hashSequenceCurrentByTable.ContainsKey(tableName))
				{
					seq = GetValue(tableName);
					hashSequenceCurrentByTable.Add(tableName, seq);
					// With a cache size of 20 and a first value of 1000, the limit is 1019, so
					// 1000 to 1019 are served from memory.
					hashSequenceLimitByTable.Add(tableName, seq + ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached - INCREMENT_SEQUENCEVALUE);
					// The check runs after the entries are added, so when it throws the table
					// stays cached with a bad limit.
					if (ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached - INCREMENT_SEQUENCEVALUE < 0)
					{
						throw new Exception("SequenceSizeCached must be greather than increment sequence value.");
					}
				}
				else
				{
					int currentValue = (int)hashSequenceCurrentByTable[tableName];
					// Returns current+1 only while current is below the limit; at the limit a new
					// block is read from the database.
					if (currentValue <= (int)hashSequenceLimitByTable[tableName] - INCREMENT_SEQUENCEVALUE)
					{
						seq = (int)hashSequenceCurrentByTable[tableName] + INCREMENT_SEQUENCEVALUE;
						hashSequenceCurrentByTable[tableName] = seq;
					}
					else
					{
						seq = NextValue(tableName, currentValue);
						hashSequenceCurrentByTable[tableName] = seq;
						hashSequenceLimitByTable[tableName] = seq + ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached - INCREMENT_SEQUENCEVALUE;
					}
				}

				return seq;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// currentValue is not used; the database row alone sets the next block.
		/// </summary>
		private static int NextValue(string tableName, int currentValue)
		{
			return GetValue(tableName);
		}

		/// <summary>
		/// Escapes a value written inside a SQL string literal.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Escapes a name written inside a quoted SQL identifier.
		/// </summary>
		private static string EscapeIdentifier(string value)
		{
			return value == null ? null : value.Replace("\"", "\"\"");
		}

		/// <summary>
		/// Get Value for a table.
		/// </summary>
		/// <param name="tableName">Sequence/Table name</param>
		/// <returns>Next value the sequence</returns>
		private static int GetValue(string tableName)
		{
			// Only Oracle and SQL Server are handled; any other provider throws.
			switch (ApplicationConfiguration.AppSettings.DbSettings.ProviderType)
			{
				case ProviderType.Oracle:
					return GetValueOracle(tableName);
				case ProviderType.SqlServer:
					return GetValueSQLServer(tableName);
				default:
					throw new DALProviderNotImplementedException();
			}
		}

		/// <summary>
		/// Get Value for a table for Oracle Database.
		/// </summary>
		/// <param name="tableName">Table name</param>
		/// <returns></returns>
		private static int GetValueOracle(string tableName)
		{
			int value = 0;
			using (MyDbContext myContext = MyDbContext.GetDbContext())
			{
				// Create command.
				IDbCommand command = myContext.CreateCommand();
				// The table name is escaped because it is put into a literal, not bound.
				string stmt = string.Format(@"SELECT ""{0}"" FROM ""{1}"" WHERE ""{2}"" = N'{3}'", LASTVALUE_COLUMN, TABLE_NAME, TABLENAME_COLUMN, EscapeLiteral(tableName));
				command.CommandType = CommandType.Text;
				command.CommandText = stmt;

				// Run the query and insert it into the record
				object retVal = command.ExecuteScalar();

				if (retVal == null)
				{
					command.CommandText = string.Format(
						@"INSERT INTO ""{0}"" (""{1}"", ""{2}"") VALUES (N'{3}', {4})",
						TABLE_NAME, TABLENAME_COLUMN, LASTVALUE_COLUMN, EscapeLiteral(tableName), INITIAL_SEQUENCEVALUE + ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached);
					command.ExecuteNonQuery();
					// A new row stores 1000 + cache size, for example 1020, while this call
					// returns 1000.
					value = INITIAL_SEQUENCEVALUE;
				}
				else
				{
					value = int.Parse(retVal.ToString());
					//Increment the sequence
					command.CommandText = string.Format(
						@"UPDATE ""{0}"" SET ""{1}"" = ""{1}"" + {2} WHERE ""{3}"" = N'{4}'",
						TABLE_NAME,
						LASTVALUE_COLUMN,
						ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached,
						TABLENAME_COLUMN,
						EscapeLiteral(tableName));
					command.ExecuteNonQuery();
					// The stored value is returned plus one, while the counter moves up by a whole
					// block.
					value++;
				}

				//Concluded that the transaction scope created should be independently commit. 
				//Needed for the wizard. And because after we create these scope we need to access them
				//generating locks.
				myContext.Commit();
			}
			return value;
		}

		/// <summary>
		/// Get Value for a table for SQLServer Database
		/// </summary>
		/// <param name="tableName">Table name</param>
		/// <returns>Next value for sequence</returns>
		private static int GetValueSQLServer(string tableName)
		{
			return GetValueSQLServerWithDependentTransaction(tableName);
		}

		private static int GetValueSQLServerWithDependentTransaction(string tableName)
		{
			int value = 0;

			using (MyDbContext myContext = MyDbContext.GetDbContext())
			{
				// Create command.
				IDbCommand command = myContext.CreateCommand();
				string stmt = string.Format(@"SELECT ""{0}"" FROM ""{1}"" WITH (ROWLOCK) WHERE ""{2}"" = N'{3}'", LASTVALUE_COLUMN, TABLE_NAME, TABLENAME_COLUMN, EscapeLiteral(tableName));
				command.CommandType = CommandType.Text;
				command.CommandText = stmt;

				// Run the query and insert it into the record
				object retVal = command.ExecuteScalar();

				if (retVal == null)
				{
					command.CommandText = string.Format(
					@"INSERT INTO ""{0}"" (""{1}"", ""{2}"") VALUES (N'{3}', {4})",
					TABLE_NAME, TABLENAME_COLUMN, LASTVALUE_COLUMN, EscapeLiteral(tableName), INITIAL_SEQUENCEVALUE + ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached);
					command.ExecuteNonQuery();
					value = INITIAL_SEQUENCEVALUE;
				}
				else
				{
					//Indata este iterat dupa izolarea tranzactiei clientului si nu mai exista riscul de a selecta o valoare
					//care sa creeze exceptii la write
					value = (int)retVal;

					// The in-memory current plus one is used if it is higher than the stored
					// value, so another session cannot take this process back into a range it
					// already used.
					if (hashSequenceCurrentByTable.Contains(tableName))
					{
						int nextCachedValue = (int)hashSequenceCurrentByTable[tableName];
						nextCachedValue++;
						//sincronizeaza modificarile aduse din alta sesiune in trans aceluiasi client
						if (value < nextCachedValue)
						{
							value = nextCachedValue;
						}
					}
					else
					{
						// On first use, values already in the table's id column, for example
						// IdOrders in Orders, move the start forward in steps of the cache size
						// until past the largest id.
						command.CommandText = string.Format(@"SELECT CAST(ISNULL(MAX(""{0}""),0) AS INT) FROM ""{1}""", EscapeIdentifier("Id" + tableName), EscapeIdentifier(tableName));
						int maxId = (int)command.ExecuteScalar();
						if (maxId > value)
						{
							while (maxId > value)
							{
								value += ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached;
							}
						}
					}

					//Increment the sequence
					command.CommandText = string.Format(
						@"UPDATE ""{0}"" WITH (ROWLOCK) SET ""{1}"" = {2} WHERE ""{3}"" = N'{4}'",
						TABLE_NAME,
						LASTVALUE_COLUMN,
						value + ApplicationConfiguration.AppSettings.DbSettings.SequenceSizeCached,
						TABLENAME_COLUMN,
						EscapeLiteral(tableName));
					command.ExecuteNonQuery();
				}

				//Concluded that the transaction scope created should be independently commit. 
				//Needed for the wizard. And because after we create these scope we need to access them
				//generating locks.
				myContext.Commit();
			}
			return value;
		}
		#endregion
	}
}
