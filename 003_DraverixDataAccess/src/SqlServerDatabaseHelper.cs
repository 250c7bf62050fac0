/*
 * Implements the SQL Server side of DatabaseHelper: it streams large text, ntext and image values
 * through text pointers, opens wrapped connections, and builds provider-specific SQL for identity
 * inserts, parameter lists, filtered selects and select-plus-count batches. GetBlob reads a value
 * in chunks with READTEXT and pushes each chunk to a DataAvailableEventHandler. SetBlob clears the
 * value, then pulls chunks from the handler and appends them with UPDATETEXT inside one
 * MyDbContext transaction. SetBlob and the DataType overload of SetProviderParameterType rely on
 * GetProviderType, which accepts only the three large-value DataType members, while
 * GetDbDataAdapter and SetProviderParameterType cast their arguments to SqlCommandWrapper and
 * SqlParameter.
 */
namespace Draverix.DataAccess
{

    internal sealed class SqlServerDatabaseHelper : DatabaseHelper
    {

        /// <summary>
        /// Sends one row's large value to dataAvailable in consecutive chunks, always with a null
        /// sender. It uses its own connection from GetConnection, disposed in finally, throws
        /// through ThrowDALRecordNotFound when the row is missing, and returns without any callback
        /// when the value is null or empty.
        /// </summary>
        public sealed override void GetBlob(string tableName, string blobColumnName, Draverix.Common.Data.DataType dataType, string pkColumnName, int entityId, Draverix.DataAccess.DataAvailableEventHandler dataAvailable)
        {
            System.Data.IDbConnection connection = this.GetConnection();
            try
            {
                System.Data.IDbCommand command = connection.CreateCommand();
                // Output parameters carry back the row key, the text pointer and the byte length;
                // @id stays DBNull only when no row matches, which separates a missing row from a
                // row whose value is null.
                command.CommandText = string.Format("SELECT @id = {2}, @Pointer = TEXTPTR([{0}]), @Length = DataLength([{0}]) FROM [{1}] WHERE {2} = {3}"
                    , blobColumnName, tableName, pkColumnName, entityId);
                System.Data.SqlClient.SqlParameter parPointer = new System.Data.SqlClient.SqlParameter("@Pointer", System.Data.SqlDbType.VarBinary, 100);
                parPointer.Direction = System.Data.ParameterDirection.Output;
                command.Parameters.Add(parPointer);
                System.Data.SqlClient.SqlParameter parLength = new System.Data.SqlClient.SqlParameter("@Length", System.Data.SqlDbType.Int);
                parLength.Direction = System.Data.ParameterDirection.Output;
                command.Parameters.Add(parLength);
                System.Data.SqlClient.SqlParameter parIntPK = new System.Data.SqlClient.SqlParameter("@id", System.Data.SqlDbType.Int);
                parIntPK.Direction = System.Data.ParameterDirection.Output;
                command.Parameters.Add(parIntPK);
                connection.Open();
                command.ExecuteNonQuery();
                if (parIntPK.Value == System.DBNull.Value)
                    Draverix.DataAccess.SQLStatements.Queries.BaseQueryRows.ThrowDALRecordNotFound(tableName, pkColumnName, entityId);
                // DataLength of a null value is null, which is treated here as length 0.
                int length = parLength.Value == System.DBNull.Value ? 0 : (int)parLength.Value;
                if (parPointer.Value == System.DBNull.Value || length == 0)
                    return;

                //this separate command is absolutley required because READTEXT can't use output paramets and ther is no other way
                //to return a value from a stored procedure
                System.Data.IDbCommand commandReadData = connection.CreateCommand();
                commandReadData.CommandText = "READTEXT [" + tableName + "].[" + blobColumnName + "] @Pointer @offset @Size HOLDLOCK";

                // READTEXT takes the 16-byte text pointer as binary; the pointer returned by the
                // first batch is assigned to this parameter on every pass.
                System.Data.SqlClient.SqlParameter parReadPointer = new System.Data.SqlClient.SqlParameter("@Pointer", System.Data.SqlDbType.Binary, 16);
                commandReadData.Parameters.Add(parReadPointer);
                System.Data.SqlClient.SqlParameter parOffset = new System.Data.SqlClient.SqlParameter("@offset", System.Data.SqlDbType.Int);
                commandReadData.Parameters.Add(parOffset);
                System.Data.SqlClient.SqlParameter parSize = new System.Data.SqlClient.SqlParameter("@Size", System.Data.SqlDbType.Int);
                commandReadData.Parameters.Add(parSize);

                int offset = 0;
                parOffset.Value = offset;
                int size = 0;
                // One buffer, sized to a chunk or to the whole value if that is smaller, is
                // refilled on every pass and used for NText and Blob data.
                byte[] data = new byte[System.Math.Min(Draverix.DataAccess.DataAvailableEventArgs.ChunkSize, length)];
                // Text is read as a string, which the provider decodes with the column's code page;
                // the bytes alone carry no encoding.
                string text = null;

                do
                {
                    parReadPointer.Value = parPointer.Value;
                    // The last chunk takes only what remains: with a length of 10 and a chunk size
                    // of 4, the sizes are 4, 4 and 2, ending with offset 10.
                    size = offset + Draverix.DataAccess.DataAvailableEventArgs.ChunkSize >= length ? length - offset : Draverix.DataAccess.DataAvailableEventArgs.ChunkSize;
                    // For NText the chunk size in bytes is halved to characters, so a 32768-byte
                    // chunk reads 16384 characters.
                    parSize.Value = dataType == Draverix.Common.Data.DataType.NText ? size / 2 : size;

                    // Each chunk runs its own reader, which is closed before dataAvailable is
                    // called.
                    using (System.Data.IDataReader dataReader = commandReadData.ExecuteReader(System.Data.CommandBehavior.SequentialAccess))
                    {
                        dataReader.Read();
                        if (dataType == Draverix.Common.Data.DataType.Text)
                            text = dataReader.GetString(0);
                        else
                            dataReader.GetBytes(0, 0, data, 0, size);
                    }

                    Draverix.DataAccess.DataAvailableEventArgs result;
                    switch (dataType)
                    {
                        case Draverix.Common.Data.DataType.NText:
                            // NText is stored as UTF-16, so the bytes are decoded with
                            // Encoding.Unicode; an even chunk size keeps each character whole.
                            result = new Draverix.DataAccess.DataAvailableEventArgs(System.Text.Encoding.Unicode.GetString(data, 0, size));
                            break;
                        case Draverix.Common.Data.DataType.Text:
                            result = new Draverix.DataAccess.DataAvailableEventArgs(text);
                            break;
                        default:
                            // The same data array is given to every call along with the count of
                            // valid bytes, and the next GetBytes overwrites it.
                            result = new Draverix.DataAccess.DataAvailableEventArgs(data, size);
                            break;
                    }
                    dataAvailable(null, result);

                    offset += size;
                    // The running offset stays in bytes, and only the value sent to READTEXT is
                    // converted to characters for NText.
                    parOffset.Value = dataType == Draverix.Common.Data.DataType.NText ? offset / 2 : offset;
                } while (offset < length);
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }
        }

        /// <summary>
        /// Replaces the value in one MyDbContext transaction and always returns version + 1:
        /// version 3 writes nVersion = 4 and returns 4, while a negative version leaves nVersion
        /// alone and still returns version + 1, so -1 returns 0.
        /// </summary>
        public sealed override int SetBlob(string tableName, string blobColumnName, Draverix.Common.Data.DataType dataType, string pkColumnName, int entityId, int version, Draverix.DataAccess.DataAvailableEventHandler dataAvailable)
        {
            int newVersion = version + 1;

            using (Draverix.DataAccess.Transactions.MyDbContext dbContext = Draverix.DataAccess.Transactions.MyDbContext.GetDbContext())
            {
                try
                {

                    System.Data.IDbCommand command = dbContext.CreateCommand();

                    string filter = Draverix.DataAccess.SQLStatements.NonQuery.UpdateTableCommand.GetFilter(pkColumnName, entityId, version);
                    // The trailing comma and space let this fragment sit in front of the @Pointer
                    // assignment in the second UPDATE's SET list.
                    string sVersion = version < 0 ? string.Empty : "nVersion = " + newVersion.ToString() + ", ";

                    // The first UPDATE gives the column a non-null placeholder so TEXTPTR yields a
                    // valid pointer, and the second reads that pointer. When no row matches the
                    // filter, @Pointer stays NULL and the batch returns. Otherwise UPDATETEXT with
                    // a NULL delete length removes everything from offset 0, leaving an empty
                    // value to append to.
                    command.CommandText = string.Format(@"SET NOCOUNT ON;
	UPDATE [{0}] SET [{1}] = {3} WHERE {2};
	UPDATE [{0}] SET {4}@Pointer=TEXTPTR([{1}]) WHERE {2};
	IF(@Pointer IS NULL) RETURN;
	UPDATETEXT [{0}].[{1}] @Pointer 0 NULL WITH LOG;
", tableName, blobColumnName, filter, dataType == Draverix.Common.Data.DataType.Blob ? "0x0" : "''", sVersion);

                    System.Data.SqlClient.SqlParameter parPointer = new System.Data.SqlClient.SqlParameter("@Pointer", System.Data.SqlDbType.VarBinary, 100);
                    parPointer.Direction = System.Data.ParameterDirection.Output;
                    command.Parameters.Add(parPointer);

                    command.ExecuteNonQuery();

                    // A NULL pointer means the filter matched no row; whatever ThrowRecordNotFound
                    // raises is caught below, and the transaction is rolled back.
                    if (parPointer.Value == System.DBNull.Value)
                        Draverix.DataAccess.SQLStatements.NonQuery.UpdateTableCommand.ThrowRecordNotFound();


                    //this separate command is absolutley required because UPDATETEXT can't use output paramets and ther is no other way
                    //to return a value from a stored procedure
                    System.Data.IDbCommand commandUpdateData = dbContext.CreateCommand();
                    // A delete length of 0 makes each call insert @Bytes at @Offset without
                    // removing anything, and since @Offset is always the current end, chunks are
                    // appended in order.
                    commandUpdateData.CommandText = "UPDATETEXT [" + tableName + "].[" + blobColumnName + "] @Pointer @Offset 0 WITH LOG @Bytes";

                    System.Data.SqlClient.SqlParameter parUpdPointer = new System.Data.SqlClient.SqlParameter("@Pointer", System.Data.SqlDbType.Binary, 16);
                    commandUpdateData.Parameters.Add(parUpdPointer);
                    parUpdPointer.Value = parPointer.Value;
                    System.Data.SqlClient.SqlParameter parOffset = new System.Data.SqlClient.SqlParameter("@Offset", System.Data.SqlDbType.Int);
                    commandUpdateData.Parameters.Add(parOffset);
                    System.Data.SqlDbType parType = Draverix.DataAccess.SqlServerDatabaseHelper.GetProviderType(dataType);
                    // The parameter type comes from GetProviderType, so a data type other than
                    // Blob, Text or NText throws here, before any data is written.
                    System.Data.SqlClient.SqlParameter parBytes = new System.Data.SqlClient.SqlParameter("@Bytes", parType, Draverix.DataAccess.DataAvailableEventArgs.ChunkSize);
                    commandUpdateData.Parameters.Add(parBytes);

                    int offset = 0;

                    // The handler fills this one args object on each call, and returning it with
                    // Count 0 ends the loop; a first call that already leaves Count at 0 produces
                    // an empty value.
                    Draverix.DataAccess.DataAvailableEventArgs dataArgs = new Draverix.DataAccess.DataAvailableEventArgs(new byte[0], 0);
                    dataAvailable(null, dataArgs);
                    while (dataArgs.Count > 0)
                    {
                        if (dataType == Draverix.Common.Data.DataType.Blob)
                        {
                            parBytes.Value = dataArgs.GetRealByteData();
                            parOffset.Value = offset;
                        }
                        else
                        {
                            parBytes.Value = dataArgs.StringData;
                            // Count of string data is in characters, the unit UPDATETEXT takes
                            // for text and ntext offsets.
                            parOffset.Value = offset;
                        }
                        commandUpdateData.ExecuteNonQuery();
                        // The next chunk goes right after this one because offset advances by the
                        // count just written, so the handler's Count must be in the unit
                        // UPDATETEXT expects for the column.
                        offset += dataArgs.Count;

                        // The same dataArgs object is passed again, so the loop condition sees the
                        // Count the handler sets.
                        dataAvailable(null, dataArgs);
                    }

                    // Commit comes only after the last chunk, so clearing the value and writing
                    // every chunk succeed or roll back together.
                    dbContext.Commit();
                }
                catch
                {
                    // Any failure, including one thrown by the handler, rolls back and is rethrown
                    // with its original stack.
                    dbContext.Rollback();
                    throw;
                }
            }

            return newVersion;
        }

        #region Native database specific implementation



        /// <summary>
        /// Without metadata the provider's reader is returned as is; otherwise a
        /// MetadataDataReaderWrapper is layered over it.
        /// </summary>
        public sealed override System.Data.IDataReader GetDataReader(System.Data.IDataReader reader, Draverix.Common.Data.QueryMetadata metadata)
        {
            if (metadata == null)
                return reader;
            return new Draverix.DataAccess.SQLStatements.Queries.MetadataDataReaderWrapper(reader, metadata);
        }

        #region DbDataAdapter

        /// <summary>
        /// The command must be a SqlCommandWrapper or the cast throws InvalidCastException; the
        /// adapter runs on the inner SqlCommand and is wrapped together with that command's
        /// ConnectionWrapper.
        /// </summary>
        public sealed override System.Data.Common.DbDataAdapter GetDbDataAdapter(System.Data.IDbCommand command)
        {
            Draverix.DataAccess.Transactions.Wrappers.SqlCommandWrapper commandWrapper = (Draverix.DataAccess.Transactions.Wrappers.SqlCommandWrapper)command;
            return new Draverix.DataAccess.Transactions.Wrappers.DbDataAdapterWrapper(new System.Data.SqlClient.SqlDataAdapter(commandWrapper.Command), commandWrapper.ConnectionWrapper);
        }
        #endregion

        #endregion

        #region Connection

        /// <summary>
        /// Each call returns a new wrapper over the configured connection string; the caller owns
        /// it, as GetBlob does by opening it and disposing it in finally.
        /// </summary>
        public sealed override System.Data.IDbConnection GetConnection()
        {
            return new Draverix.DataAccess.Transactions.Wrappers.SqlConnectionWrapper(Draverix.SystemFrameworks.ApplicationConfiguration.AppSettings.DbSettings.ConnectionString);
        }

        #endregion

        #region Insert implementation

        public sealed override void PrepareIdentityInsert(System.Text.StringBuilder strOutput, Draverix.DataAccess.Transactions.Wrappers.AbstractCommandWrapper absCommand, Draverix.Common.Data.BaseMetadata tableMetadata, string insertFields, string insertParams)
        {
            // Table names ending with Database.IdentifierSufix are written without square
            // brackets; all other names are bracketed.
            if (tableMetadata.TableName.EndsWith(Draverix.DataAccess.Database.IdentifierSufix))
            {
                // In a batch no @IdPK parameter is added and no identity is selected.
                if (!absCommand.IsBatch)
                {
                    System.Data.IDbDataParameter pIdentity = absCommand.CreateParameter();
                    pIdentity.ParameterName = "@IdPK";
                    pIdentity.DbType = System.Data.DbType.Int32;
                    absCommand.Parameters.Add(pIdentity);
                    pIdentity.Direction = System.Data.ParameterDirection.Output;
                    // Outside a batch, SCOPE_IDENTITY returns the identity created by this insert
                    // through the @IdPK output parameter, so triggers on other tables do not
                    // affect it.
                    strOutput.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2}); SELECT {3} = SCOPE_IDENTITY()", tableMetadata.TableName, insertFields, insertParams, pIdentity.ParameterName);
                }
                else
                    strOutput.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2})", tableMetadata.TableName, insertFields, insertParams);
            }
            else
            {
                if (!absCommand.IsBatch)
                {
                    System.Data.IDbDataParameter pIdentity = absCommand.CreateParameter();
                    pIdentity.ParameterName = "@IdPK";
                    pIdentity.DbType = System.Data.DbType.Int32;
                    absCommand.Parameters.Add(pIdentity);
                    pIdentity.Direction = System.Data.ParameterDirection.Output;
                    strOutput.AppendFormat("INSERT INTO [{0}] ({1}) VALUES ({2}); SELECT {3} = SCOPE_IDENTITY()", tableMetadata.TableName, insertFields, insertParams, pIdentity.ParameterName);
                }
                else
                    strOutput.AppendFormat("INSERT INTO [{0}] ({1}) VALUES ({2})", tableMetadata.TableName, insertFields, insertParams);
            }
        }

        #endregion

        #region Parameters implementation

        public sealed override void SetProviderParameterType(System.Data.IDataParameter parameter, object providerDataType)
        {
            // The parameter must be a SqlParameter or the cast throws InvalidCastException;
            // providerDataType is unboxed as SqlDbType.
            System.Data.SqlClient.SqlParameter param = (System.Data.SqlClient.SqlParameter)parameter;
            param.SqlDbType = (System.Data.SqlDbType)providerDataType;
        }

        public sealed override void SetProviderParameterType(System.Data.IDataParameter parameter, Draverix.Common.Data.DataType dataType)
        {
            // Routes through GetProviderType, so only Blob, Text and NText are accepted.
            this.SetProviderParameterType(parameter, SqlServerDatabaseHelper.GetProviderType(dataType));
        }

        /// <summary>
        /// Maps Blob to Image, Text to Text and NText to NText; every other DataType throws
        /// ArgumentOutOfRangeException naming dataType.
        /// </summary>
        public static System.Data.SqlDbType GetProviderType(Draverix.Common.Data.DataType dataType)
        {
            switch (dataType)
            {
                case Draverix.Common.Data.DataType.Blob:
                    return System.Data.SqlDbType.Image;
                case Draverix.Common.Data.DataType.Text:
                    return System.Data.SqlDbType.Text;
                case Draverix.Common.Data.DataType.NText:
                    return System.Data.SqlDbType.NText;
                default:
                    throw new System.ArgumentOutOfRangeException("dataType");
            }
        }

        #endregion

        public sealed override void PrepareSelectCountCommand(System.Data.IDbCommand cmd, string select, string selectCount)
        {
            // Both statements run in one BEGIN...END batch, so a single command returns the
            // selected rows as the first result set and the count as the second.
            cmd.CommandText = @"BEGIN
	" + select + @";
	" + selectCount + @";
END;";
        }

        /// <summary>
        /// Each member yields '@' + OutMarker + MemberName + ' = [' + ColumnName + ']', and the
        /// assignments are joined with ', '.
        /// </summary>
        public sealed override string GetParameterFieldList(Draverix.Common.Data.QueryMetadata metadata)
        {
            System.Text.StringBuilder strOutput = new System.Text.StringBuilder();
            foreach (Draverix.Common.Data.QueryMemberDefinition queryMemberDef in metadata.MemberDefinitions)
            {
                strOutput.Append("@");
                strOutput.Append(Draverix.DataAccess.SQLStatements.Queries.ParametersDataRow.OutMarker);
                strOutput.Append(queryMemberDef.MemberName);
                strOutput.Append(" = [");
                strOutput.Append(queryMemberDef.ColumnName);
                strOutput.Append("], ");
            }
            // Removes the final comma and space; metadata with no member definitions leaves the
            // builder empty, and Remove then throws ArgumentOutOfRangeException.
            strOutput.Remove(strOutput.Length - 2, 2);
            return strOutput.ToString();
        }

        /// <summary>
        /// Assembles SELECT, optional DISTINCT and TOP, the field list, the FROM and WHERE parts
        /// that AppendFromAndWhere builds from the filter, and ORDER BY when the statement has one.
        /// </summary>
        public sealed override string GetStatementForFilter(Draverix.DataAccess.SQLStatements.Queries.QueryStatement statement, Draverix.Common.Data.Filter filter)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("SELECT ");

            if (statement.Type == Draverix.DataAccess.SQLStatements.Queries.QueryStatement.SelectType.SelectDistinct)
                builder.Append("DISTINCT ");

            if (statement.NoRecords > 0)
            {
                builder.Append(" TOP ");
                // TOP covers every row up to the end of the requested page: StartRecord 20 and
                // NoRecords 10 give TOP 30, so the first 20 rows are still returned by this
                // statement; NoRecords of 0 or less means no TOP.
                builder.Append(statement.StartRecord + statement.NoRecords);
                builder.Append(" ");
            }

            builder.Append(statement.Fields);

            AppendFromAndWhere(statement, builder, filter);

            if (statement.OrderBy.Length > 0)
            {
                builder.Append(" ORDER BY ");
                builder.Append(statement.OrderBy);
            }
            return builder.ToString();
        }

    }
}
