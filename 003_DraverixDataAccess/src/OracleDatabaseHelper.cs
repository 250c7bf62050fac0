/*
 * Implements the Oracle-specific hooks of DatabaseHelper with System.Data.OracleClient. It streams
 * LOB columns out and in by chunks through a DataAvailableEventHandler and wraps readers,
 * connections and adapters. It also generates identity inserts from a per-table sequence and
 * limits paged selects with ROWNUM. SetBlob and PrepareSelectCountCommand register an output
 * cursor parameter through AddOutCursorParameter before setting command text that opens it, so the
 * command's reader returns the cursor's rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;
using Draverix.DataAccess.SQLStatements.Queries.Oracle;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.Transactions.Wrappers;
using System.Data.OracleClient;
using Draverix.DataAccess.SQLStatements.NonQuery;
using System.Data.Common;

using OracleType=System.Data.OracleClient.OracleType;

namespace Draverix.DataAccess
{
	internal sealed class OracleDatabaseHelper : DatabaseHelper
	{
        /// <summary>
        /// Streams a LOB column of one row to dataAvailable in chunks, using its own connection
        /// built from the configured connection string rather than a MyDbContext as SetBlob does.
        /// </summary>
        public sealed
            override
            void GetBlob(
                string tableName,
                string blobColumnName,
                DataType dataType,
                string pkColumnName,
                int entityId,
                DataAvailableEventHandler dataAvailable)
        {
            using(OracleConnection connection = new OracleConnection(Draverix.SystemFrameworks.ApplicationConfiguration.AppSettings.DbSettings.ConnectionString))
            {
                // The id is formatted straight into the SQL, e.g. blob column Data, table Doc, key
                // IdPK and id 42 give SELECT Data FROM Doc WHERE IdPK = 42.
                OracleCommand cmd = new OracleCommand(string.Format("SELECT {0} FROM {1} WHERE {2} = {3}",
                                    /*0*/blobColumnName,
                                    /*1*/tableName,
                                    /*2*/pkColumnName,
                                    /*3*/entityId),
                                connection);
                connection.Open();
                OracleDataReader r = cmd.ExecuteReader();
                if (!r.Read())
                {
                    BaseQueryRows.ThrowDALRecordNotFound(tableName, pkColumnName, entityId);
                    return;
                }
                using (OracleLob lob = r.GetOracleLob(0))
                {
                    // The buffer holds one chunk at most and is smaller for a shorter LOB; a LOB
                    // of length zero gives an empty buffer, the loop never runs and the callback
                    // is not called.
                    byte[] buffer = new byte[Math.Min(DataAvailableEventArgs.ChunkSize, lob.Length)];// 32K
                    int byteRead;
                    // offset sums the bytes read, so the loop ends once the whole LOB is read or a
                    // Read returns zero.
                    for (long offset = 0; offset < lob.Length && (byteRead = lob.Read(buffer, 0, buffer.Length)) > 0; offset += byteRead)
                    {
                        // Images go out as raw bytes with their count, and any other type is
                        // decoded from UTF-16 chunk by chunk; the same buffer is handed to each
                        // call and refilled by the next Read.
                        if (dataType == DataType.Image)
                        {
                            dataAvailable(null, new DataAvailableEventArgs(buffer, byteRead));
                        }
                        else
                        {
                            dataAvailable(null, new DataAvailableEventArgs(Encoding.Unicode.GetString(buffer, 0, byteRead)));
                        }
                    }
                }
            } // end using
		}
        /// <summary>
        /// Replaces a LOB column of one row with data pulled from dataAvailable and returns the
        /// row's new version number, all within one MyDbContext transaction.
        /// </summary>
        public sealed
            override
            int SetBlob(
                string tableName,
                string blobColumnName,
                DataType dataType,
                string pkColumnName,
                int entityId,
                int version,
                DataAvailableEventHandler dataAvailable)
		{
            // The returned version is always version + 1, e.g. 3 gives 4, and -1 gives 0 even
            // though no version column is then written.
            int nNewVersion = version + 1;
            using (MyDbContext dbc = MyDbContext.GetDbContext())
            {
                try
                {
                    OracleCommand cmd = (OracleCommand)(OracleCommandWrapper)dbc.CreateCommand();
                    string filter = UpdateTableCommand.GetFilter(pkColumnName, entityId, version);
                    string forSetSetVersion;
                    string nullValue = dataType == DataType.Image ? "EMPTY_BLOB()" : "EMPTY_CLOB()";
                    // A version of zero or more also sets nVersion, e.g. 3 gives SET nVersion = 4,
                    // Data = EMPTY_BLOB(); a negative version leaves nVersion out.
                    if (version >= 0)
                    {
                        forSetSetVersion = "nVersion = " + nNewVersion.ToString() + ", ";
                    }
                    else
                    {
                        forSetSetVersion = string.Empty;
                    }
                    AddOutCursorParameter(cmd);
                    // The block resets the column to an empty LOB so the row has a writable
                    // locator, then opens the registered cursor on the same row FOR UPDATE,
                    // locking it until commit or rollback; both statements use the same filter.
                    cmd.CommandText = string.Format("BEGIN\n\tUPDATE {0} SET {3}{1} = {4} WHERE {2};\n\t" +
                        "\n\tOPEN :outputCursor FOR SELECT {1} FROM {0} WHERE {2} FOR UPDATE;" +
                        "END;", tableName, blobColumnName, filter, forSetSetVersion, nullValue);
                    using (OracleDataReader r = cmd.ExecuteReader())
                    {
                        if (!r.Read())
                        {
                            UpdateTableCommand.ThrowRecordNotFound();
                        }

                        // The locator from the cursor's first column is written in place; text
                        // data is encoded as UTF-16, matching how GetBlob decodes it.
                        using (OracleLob lob = r.GetOracleLob(0))
                        {
                            // The callback fills dataArgs; a Count of zero ends the stream, so the
                            // first call may give no data at all.
                            DataAvailableEventArgs dataArgs = new DataAvailableEventArgs(new byte[0], 0);
                            dataAvailable(null, dataArgs);
                            while (dataArgs.Count > 0)
                            {
                                if (dataType == DataType.Image)
                                {
                                    lob.Write(dataArgs.ByteData, 0, dataArgs.Count);
                                }
                                else
                                {
                                    byte[] dataToWrite = Encoding.Unicode.GetBytes(dataArgs.StringData);
                                    lob.Write(dataToWrite, 0, dataToWrite.Length);
                                }
                                dataAvailable(null, dataArgs);
                            }
                        }
                    }
                    // The commit comes only after the callback reports no more data; any
                    // exception, including one from the callback, rolls back the reset and the
                    // writes and is rethrown.
                    dbc.Commit();
                    return nNewVersion;
                }
                catch
                {
                    dbc.Rollback();
                    throw;
                }
            }
		}
        /// <summary>
        /// The Oracle wrapper is always applied first; when metadata is given, the metadata wrapper
        /// is placed around it.
        /// </summary>
        public sealed override IDataReader GetDataReader(IDataReader reader, QueryMetadata metadata)
		{
			reader = new OracleDataReaderWrapper(reader);
            if(metadata != null)
            {
                reader = new MetadataDataReaderWrapper(reader, metadata);
            }
            return reader; 
		}

		public sealed override System.Data.Common.DbDataAdapter  GetDbDataAdapter(IDbCommand command)
		{
			return new OracleDataAdapter(((OracleCommandWrapper)command).Command);
		}

		public sealed override IDbConnection GetConnection()
		{
			return new OracleConnectionWrapper(SystemFrameworks.ApplicationConfiguration.AppSettings.DbSettings.ConnectionString);
		}
		
		public sealed override void PrepareIdentityInsert(StringBuilder strOutput, AbstractCommandWrapper absCommand, BaseMetadata tableMetadata, string insertFields, string insertParams)
		{
            // Both forms fill the key from the table's sequence, e.g. table Doc uses
            // Doc_ID.NextVal. The batch form returns no key; the other form then reads
            // Doc_ID.CurrVal, which in the same session is the value NextVal just produced, into
            // the output parameter :IdPK.
            if (absCommand.IsBatch)
            {
                strOutput.AppendFormat("INSERT INTO {0} ({3}, {1}) VALUES ({0}_ID.NextVal, {2})", 
                    /*0*/tableMetadata.TableName ,
                    /*1*/insertFields , 
                    /*2*/insertParams, 
                    /*3*/tableMetadata.PrimaryKey.ColumnName);
            }
            else
            {
                IDbDataParameter param = absCommand.CreateParameter();
                param.ParameterName = ":IdPK";
                param.DbType = DbType.Int32;
                absCommand.Parameters.Add(param);
                param.Direction = ParameterDirection.Output;
                strOutput.AppendFormat(
                    "BEGIN\n\tINSERT INTO {0} ({4}, {1}) VALUES ({0}_ID.NextVal, {2});\n\t" +
                    "SELECT {0}_ID.CurrVal INTO :{3} FROM DUAL;\nEND;",
                    /*0*/tableMetadata.TableName,
                    /*1*/insertFields,
                    /*2*/insertParams,
                    /*3*/"IdPK",
                    /*4*/tableMetadata.PrimaryKey.ColumnName);
            }
		}

		public sealed
            override
            void SetProviderParameterType(
                IDataParameter parameter, 
                object providerDataType)
		{
			OracleParameter param = (OracleParameter) parameter;
			param.OracleType = (OracleType) providerDataType;
		}

        public sealed 
            override 
            void SetProviderParameterType(
                IDataParameter parameter, 
                DataType dataType)
        {
            SetProviderParameterType(parameter, GetProviderType(dataType));
        }

        /// <summary>
        /// Only the three LOB types map: Image to Blob, Text to Clob and NText to NClob; any other
        /// DataType throws ArgumentOutOfRangeException.
        /// </summary>
        public static OracleType GetProviderType(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Image:
                    return OracleType.Blob;
                case DataType.Text:
                    return OracleType.Clob;
                case DataType.NText:
                    return OracleType.NClob;
                default:
                    throw new ArgumentOutOfRangeException("dataType");
            }
        }
        public sealed 
            override 
            void PrepareSelectCountCommand(
                IDbCommand cmd, 
                string select, 
                string selectCount)
        {
            // The select opens the output cursor and selectCount runs as a second PL/SQL statement
            // in the same block, so it must be valid PL/SQL there, such as a SELECT with an INTO.
            AddOutCursorParameter(cmd);
            cmd.CommandText = "BEGIN\n\tOPEN :outputCursor FOR " + select + ";" +
                "\n\t" + selectCount + ";" + "\nEND;";
        }

        public sealed 
            override 
            void PrepareReturnResultset(IDbCommand cmd)
        {
            AddOutCursorParameter(cmd);
        }

        private void AddOutCursorParameter(IDbCommand cmd)
        {
            // The name matches :outputCursor in the blocks built by SetBlob and
            // PrepareSelectCountCommand, where it is added before CommandText is set.
            OracleParameter parameter = new OracleParameter(
                    "outputCursor", OracleType.Cursor);
            parameter.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(parameter);
        }

        public sealed
            override 
            string GetParameterFieldList(QueryMetadata metadata)
        {
            // For members A and B on columns COL_A and COL_B the result is COL_A, COL_B INTO
            // :<OutMarker>A, :<OutMarker>B, with the out parameters named after the members.
            StringBuilder args = new StringBuilder();
            StringBuilder intoArgs = new StringBuilder(" INTO ");
            foreach (QueryMemberDefinition member in metadata.MemberDefinitions)
            {
                args.Append(member.ColumnName);
                args.Append(", ");
                intoArgs.Append(":");
                intoArgs.Append(ParametersDataRow.OutMarker);
                intoArgs.Append(member.MemberName);
                intoArgs.Append(", ");
            }
            // Both removes drop the trailing comma and space; at least one member is needed, since
            // with none the first Remove gets a negative index and throws.
            args.Remove(args.Length - 2, 2);
            intoArgs.Remove(intoArgs.Length - 2, 2);
            return args.Append(intoArgs).ToString();
        }


        public sealed 
            override 
            bool IsNullString(object obj)
        {
            // Only an exact empty string matches; obj must not be null, because Equals is called
            // on it.
            return obj.Equals(string.Empty);
        }

        public sealed
            override
            string GetStatementForFilter(QueryStatement statement, Filter filter)
        {
            StringBuilder builder = new StringBuilder("SELECT ");
            if (statement.Type == QueryStatement.SelectType.SelectDistinct)
            {
                builder.Append("DISTINCT ");
            }
            builder.Append(statement.Fields);
            this.AppendFromAndWhere(statement, builder, filter);
            // OrderBy is read through its Length, so an unordered statement must carry an empty
            // string rather than null.
            if (statement.OrderBy.Length > 0)
            {
                builder.Append(" ORDER BY ");
                builder.Append(statement.OrderBy);
            }
            if (statement.NoRecords > 0)
            {
                // ROWNUM limit is StartRecord + NoRecords, e.g. 20 + 10 keeps at most 30 rows and
                // skipping the first 20 is left to the caller; the ordered select is wrapped so
                // the limit applies to the sorted rows.
                builder.Insert(0, "SELECT * FROM (");
                builder.Append(") WHERE ROWNUM <= ");
                builder.Append(statement.StartRecord + statement.NoRecords);
            }
            return builder.ToString();
        }
	}
}
