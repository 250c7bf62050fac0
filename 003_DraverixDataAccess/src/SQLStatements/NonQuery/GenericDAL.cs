/*
 * Turns an entity's flagged fields into parallel name and value arrays (GeneralFlagsParser) and
 * feeds them to the insert and update commands through GenericDal. GenericDal also runs delete
 * commands and blob writes. Each Insert, Update, Delete and small-blob write opens a context from
 * MyDbContext.GetDbContext(true), runs one command in it, and commits. On any exception it rolls
 * back and rethrows. UpdateBlob routes a null NewValue to the small-blob path. Any other value is
 * wrapped in a DataAvailableEventHandler and passed to Database.SetBlob.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NullableTypes;
using Draverix.Common.Data;
using Draverix.DataAccess.Transactions;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
    /// <summary>
    /// Builds the FlaggedFieldNames and FlaggedFieldValues arrays, which always have the same
    /// length and are paired by index, as SetFieldValues on the data change commands requires.
    /// </summary>
    public class GeneralFlagsParser
    {
        public readonly string[] FlaggedFieldNames;
        public readonly object[] FlaggedFieldValues;
        private GeneralFlagsParser()
        {
        }

        public GeneralFlagsParser(Draverix.Common.Data.Entity data)
        {
            QueryMetadata metadata = data.TableMetadata;
            string[] flaggedFieldNames = data.GetFlaggedFieldNames();
            List<string> flaggedAdditionalFieldNames = data.GetFlaggedAdditionalFieldNames();
            // The count is taken before AddRange grows the list, and it splits the two loops
            // below. With 2 additional and 3 entity fields there are 5 names: indexes 0–1 take
            // their values from AdditionalValues and indexes 2–4 are read by reflection.
            int additionalFieldCount = flaggedAdditionalFieldNames.Count;
            if (flaggedAdditionalFieldNames.Count > 0)
            {
                // Additional field names come first and entity field names follow, which is the
                // order both loops rely on.
                flaggedAdditionalFieldNames.AddRange(flaggedFieldNames);
                FlaggedFieldNames = flaggedAdditionalFieldNames.ToArray();
            }
            else
            {
                FlaggedFieldNames = flaggedFieldNames;
            }
            FlaggedFieldValues = new object[FlaggedFieldNames.Length];

            for (int i = 0; i < additionalFieldCount; i++)
            {
                FlaggedFieldValues[i] = data.AdditionalValues[FlaggedFieldNames[i]];
            }
        
            Type t = data.GetType();
            for (int i = additionalFieldCount; i < FlaggedFieldNames.Length; i++)
            {
                // Trimmed so padded names still match a property name and a metadata key.
                string fieldName = FlaggedFieldNames[i].Trim();

                // A missing property, a null value, or a value that is not INullable makes this
                // line throw.
                INullable nullable = (INullable)t.GetProperty(fieldName).GetValue(data, null);  
                // The flagged name is replaced with the metadata MemberName. The command later
                // looks this name up in TableMetadata.
                FlaggedFieldNames[i] = metadata[fieldName].MemberName;
                // A null INullable becomes plain null, which the insert and update commands send
                // as DBNull.
                FlaggedFieldValues[i] = nullable.IsNull ? null : nullable.ObjectValue;

            }
        }
    }

    #region UpdateBlobInfo

    /// <summary>
    /// Carries the arguments for GenericDal.UpdateBlob: the row to change, the column to write, and
    /// the new content.
    /// </summary>
    public class UpdateBlobInfo
    {
        public string BlobColumnName;
        public string TableName;
        public string PkColumnName;
        public int EntityId;
        /// <summary>
        /// A negative value makes UpdateSmallBlob skip the row-version check; zero or more turns
        /// the check on.
        /// </summary>
        public int Version;
        /// <summary>
        /// Null selects the small-blob update. A DataAvailableEventHandler is used as is, a
        /// TextReader is wrapped, and any other value is cast to Stream.
        /// </summary>
        public object NewValue;
        public DataType DataType;
        /// <summary>
        /// Fills only the row identity and version from the entity; BlobColumnName, DataType and
        /// NewValue are left for the caller.
        /// </summary>
        public UpdateBlobInfo(Entity entity)
        {
            this.TableName = entity.Metadata.TableName;
            this.PkColumnName = entity.Metadata.PrimaryKey.ColumnName;
            this.EntityId = entity.EntityId;
            this.Version = entity.Version.ValueIfNullDefault;
        }


        public UpdateBlobInfo()
        {

        }

    }
    #endregion

    #region GenericDal
    public class GenericDal
    {
        /// <summary>
        /// Chooses the write path from the type of NewValue, then forwards every field to the
        /// overload below.
        /// </summary>
        public static int UpdateBlob(UpdateBlobInfo updateBlobInfo)
        {
            if (updateBlobInfo.NewValue == null) //small column update
            {
                return UpdateSmallBlob(updateBlobInfo);
            }
            DataAvailableEventHandler dataAvaliable;
            dataAvaliable = updateBlobInfo.NewValue as DataAvailableEventHandler;
            if (dataAvaliable == null)
            {
                TextReader sr = updateBlobInfo.NewValue as TextReader;
                if (sr == null)
                {

                    // Anything that is neither a handler nor a TextReader must be a Stream, or
                    // this cast throws InvalidCastException.
                    StreamReaderData dataObj = new StreamReaderData((Stream)updateBlobInfo.NewValue);
                    dataAvaliable = new DataAvailableEventHandler(dataObj.ReadDataAvailableEventHandler);
                }
                else
                {
                    TextReaderData dataObj = new TextReaderData(sr);
                    dataAvaliable = new DataAvailableEventHandler(dataObj.ReadDataAvailableEventHandler);

                }

            }

            return UpdateBlob(updateBlobInfo.TableName, updateBlobInfo.PkColumnName, updateBlobInfo.EntityId, updateBlobInfo.Version, updateBlobInfo.BlobColumnName, updateBlobInfo.DataType, dataAvaliable);
        }
        public static int UpdateBlob(string tableName, string pkColumnName, int entityId, int version, string blobColumnName, DataType dataType, DataAvailableEventHandler dataAvailable)
        {
            // Returns whatever Database.SetBlob returns.
            return Database.SetBlob(tableName,
                            blobColumnName,
                            dataType,
                            pkColumnName,
                            entityId,
                            version,
                            dataAvailable);
        }
        public static int UpdateSmallBlob(UpdateBlobInfo updateBlobInfo)
        {
            return UpdateSmallBlob(updateBlobInfo.TableName, updateBlobInfo.PkColumnName, updateBlobInfo.EntityId, updateBlobInfo.Version, updateBlobInfo.BlobColumnName, updateBlobInfo.DataType, updateBlobInfo.NewValue);
        }
        public static int UpdateSmallBlob(string tableName, string pkColumnName, int entityId, int version, string blobColumnName, DataType dataType, object newValue)
        {
            int newVersion;
            // Builds minimal metadata holding only the Int32 key and the blob column. Each has the
            // same member name and column name, so UpdateTableCommand can resolve both by column
            // name.
            Draverix.Common.Data.TableMetadata tableMetadata = new Draverix.Common.Data.TableMetadata();
            TableMemberDefinition pkDef = new TableMemberDefinition(pkColumnName, pkColumnName, DataType.Int32);
            tableMetadata.TableName = tableName;
            tableMetadata.PrimaryKey = pkDef;
            tableMetadata.MemberDefinitions.Add(pkDef);
            tableMetadata.MemberDefinitions.Add(new TableMemberDefinition(blobColumnName, blobColumnName, dataType));

            using (MyDbContext myDbContext = MyDbContext.GetDbContext(true))
            {
                UpdateTableCommand command;
                try
                {
                    command = CommandFactory.GetUpdateTableCommand(myDbContext);
                    command.TableMetadata = tableMetadata;
                    // With version 4 the command sets nVersion = 5 and matches only a row whose
                    // key matches and whose nVersion = 4. With version 0 it also accepts a row
                    // whose nVersion is null.
                    if (version >= 0)
                    {
                        command.RowVersion = true;
                        command.RowVersionValue = version;
                    }
                    command.PrimaryKeyValue = entityId;
                    command.SetFieldValues(new string[] { blobColumnName }, new object[] { newValue });


                    // If no row matches, the command throws, so a stale version ends in the catch
                    // block and a rollback.
                    command.Execute();
                    // The incremented version, such as 5 in the example above. Without the version
                    // check, RowVersionValue is never set and this returns 0.
                    newVersion = command.RowVersionValue;

                    myDbContext.Commit();
                }
                catch
                {
                    myDbContext.Rollback();
                    throw;
                }
            }
            return newVersion;
        }


        /// <summary>
        /// Runs a DeleteTableCommand for the given key in its own context and returns the count
        /// that Execute reports.
        /// </summary>
        public virtual int Delete(object pkValue, Draverix.Common.Data.QueryMetadata metadata)
        {
            int RowsAffected = 0;
            using (MyDbContext myDbContext = MyDbContext.GetDbContext(true))
            {
                try
                {
                    DeleteTableCommand command = CommandFactory.GetDeleteTableCommand(myDbContext);
                    command.TableMetadata = metadata;
                    command.PrimaryKeyValue = pkValue;

                    RowsAffected = command.Execute();

                    myDbContext.Commit();
                }
                catch
                {
                    myDbContext.Rollback();
                    throw;
                }
            }
            return RowsAffected;
        }

        public virtual int Insert(Draverix.Common.Data.Entity data)
        {
            int rowsAffected;
            if (data.HasIdentityPK)
            {
                // An identity key is produced by the database, so IsPKSet is cleared before the
                // flags are read.
                data.IsPKSet = false;
            }
            else
            {
                // A null key is filled from SequenceManager for this table; a key that is already
                // set is kept.
                if (data.IdPK.IsNull)//always generate if null
                {

                    data.EntityId = SequenceManager.Next(data.TableMetadata.TableName);
                }
            }
            rowsAffected = 0;
            GeneralFlagsParser fp = new GeneralFlagsParser(data);

            // An insert needs at least one column.
            if (fp.FlaggedFieldNames.Length == 0)
            {
                throw new InvalidOperationException("There is nothing to insert.");
            }

            using (MyDbContext myDbContext = MyDbContext.GetDbContext(true))
            {
                try
                {
                    InsertTableCommand command = CommandFactory.GetInsertTableCommand(myDbContext);
                    command.TableMetadata = data.TableMetadata;
                    // With versioning on, the command skips any flagged nVersion and writes its
                    // own initial value.
                    command.RowVersion = data.HasVersion;
                    command.SetFieldValues(fp.FlaggedFieldNames, fp.FlaggedFieldValues);
                    command.IdentityPk = data.HasIdentityPK;
                    rowsAffected = command.Execute();
                    if (data.HasIdentityPK)
                    {
                        // IdentityValue is read from the IdPK parameter only when the command is
                        // not a batch; otherwise it is 0 here.
                        data.IdPK = command.IdentityValue;
                    }
                    if (data.HasVersion)
                    {
                        // The initial version the command wrote.
                        data.Version = command.RowVersionValue;
                    }

                    myDbContext.Commit();
                }
                catch
                {
                    myDbContext.Rollback();
                    throw;
                }
                return rowsAffected;
            }
        }
        public virtual int Update(Draverix.Common.Data.Entity data)
        {
            int rowsAffected;
            if (!data.IsPKSet)
            {
                // The key is the WHERE target, so it must be set.
                throw new ArgumentException("IdPK field must be assigned.");
            }
            rowsAffected = 0;
            GeneralFlagsParser fp = new GeneralFlagsParser(data);

            // Nothing flagged means no database call and 0 rows.
            if (fp.FlaggedFieldNames.Length == 0)
            {
                return 0;
            }

            using (MyDbContext myDbContext = MyDbContext.GetDbContext(true))
            {
                try
                {
                    UpdateTableCommand command = CommandFactory.GetUpdateTableCommand(myDbContext);
                    command.TableMetadata = data.TableMetadata;
                    if (data.HasVersion)
                    {
                        command.RowVersion = true;
                        // The entity's current version becomes the filter; a matching row is
                        // written with version + 1.
                        command.RowVersionValue = data.Version.Value;
                    }
                    command.PrimaryKeyValue = data.IdPK.Value;
                    command.SetFieldValues(fp.FlaggedFieldNames, fp.FlaggedFieldValues);


                    rowsAffected = command.Execute();
                    if (data.HasVersion)
                    {
                        // The bumped version, such as 3 becoming 4, is copied back so the next
                        // update passes the filter.
                        data.Version = command.RowVersionValue;
                    }

                    myDbContext.Commit();
                }
                catch
                {
                    myDbContext.Rollback();
                    throw;
                }
                return rowsAffected;
            }
        }
        public int DeleteByColumnName(string memberName1, object value1, QueryMetadata metadata)
        {
            // Uses bracket quoting and an @ parameter named after the column, not the Database
            // prefixes. For table T and column nId this gives "DELETE FROM [T] WHERE [nId] =
            // @nId".
            string sqlString = String.Format("DELETE FROM [{0}] WHERE [{1}] = @{1}",
                                            metadata.TableName, metadata.MemberDefinitions[memberName1].ColumnName);
            NonQueryStatement statement = new NonQueryStatement(sqlString, null);
            using (NonQueryRunner runner = new NonQueryRunner(statement))
            {
                // Binds the value under the same column name used in the SQL text.
                runner.SetParameter(metadata.MemberDefinitions[memberName1].ColumnName, value1);
                return runner.Execute();
            }
        }
        /// <summary>
        /// The same as the one-column overload, but both columns must match, joined with AND.
        /// </summary>
        public int DeleteByColumnName(string memberName1, object value1, string memberName2, object value2, QueryMetadata metadata)
        {
            string sqlString = String.Format("DELETE FROM [{0}] WHERE [{1}] = @{1} and [{2}] = @{2}", metadata.TableName,
                                             metadata.MemberDefinitions[memberName1].ColumnName,
                                             metadata.MemberDefinitions[memberName2].ColumnName);
            NonQueryStatement statement = new NonQueryStatement(sqlString, null);
            using (NonQueryRunner runner = new NonQueryRunner(statement))
            {
                runner.SetParameter(metadata.MemberDefinitions[memberName1].ColumnName, value1);
                runner.SetParameter(metadata.MemberDefinitions[memberName2].ColumnName, value2);
                return runner.Execute();
            }
        }
    }
    #endregion
}
