/*
 * Turns rows fetched through the BaseQueryRows base into Entity objects, returned one at a time,
 * as arrays, or as EntityColl collections. Subclasses supply Transform for a single row and, to
 * use the collection methods, GetEntityCollInstance. Every multi-row method sets the inherited
 * selectType field to SelectWithoutCount before calling a base row-fetching method, and never
 * resets it, so later calls on the same instance see that value. All single-entity lookups end in
 * one params overload, which fetches one row and transforms it.
 */
using System;
using System.Data;
using Draverix.Common.Data;

namespace Draverix.DataAccess.SQLStatements.Queries
{
    ///<summary>
    ///Is the base implementation for a query that has specialized 
    ///retrieving data operations and using business objects.
    ///</summary>
    public abstract class GenericQuery: BaseQueryRows
    {
        #region Abstract Methods

        /// <summary>
        /// A method used to transform a row of a table into an Entity object
        /// </summary>
        /// <param name="currentRow">The row to transform</param>
        /// <returns>The result Entity object</returns>
        protected abstract Entity Transform(IDataRow currentRow);

        #endregion
        #region Constructors
        /// <summary>
        /// GetEntityByPK reads queryMetadata.PrimaryKey, so a subclass built through this
        /// constructor needs that metadata in place before looking anything up by key.
        /// </summary>
        protected GenericQuery()
        {
        }

        /// <summary>
        /// Passes the metadata to the base; the primary key lookups below read it back through
        /// queryMetadata.
        /// </summary>
        protected internal GenericQuery(QueryMetadata qryMetadata) : base(qryMetadata)
        {
        }
        #endregion

        #region Complex Data Retrieval

        ///<summary>
        ///Get an entity by its key.
        ///</summary>
        public Entity GetEntityByPK(object rowId)
        {
            // Looks up the key by its member name, not its column name, so GetEntityByColumnValue
            // gets the same kind of name as its other callers. This overload passes true for
            // throwDALRecordNotFound down the chain.
            return GetEntityByColumnValue(queryMetadata.PrimaryKey.MemberName, rowId);
        }
        ///<summary>
        ///Get an entity by its key.
        ///</summary>
        public Entity GetEntityByPK(object rowId, bool throwDALRecordNotFound)
        {
            // The flag is passed through unchanged. When the base returns no row, the params
            // overload returns null instead of calling Transform.
            return GetEntityByColumnValue(queryMetadata.PrimaryKey.MemberName, rowId, throwDALRecordNotFound);
        }

        ///<summary>
        ///Get an entity by a column value.
        ///</summary>
        public Entity GetEntityByColumnValue(string memberName, object columnValue)
        {
            // Defaults throwDALRecordNotFound to true, so the two-argument lookups and
            // GetEntityByPK(rowId) behave the same way.
            return GetEntityByColumnValue(memberName, columnValue, true);
        }

        ///<summary>
        ///Get an entity by a column value.
        ///</summary>
        public Entity GetEntityByColumnValue(string memberName, object columnValue, bool throwDALRecordNotFound)
        {
            // Reorders the arguments for the params overload, so memberName and columnValue become
            // paramValues[0] and paramValues[1]. For GetEntityByPK(5), that is the key member name
            // followed by 5.
            return GetEntityByColumnValue(throwDALRecordNotFound, memberName, columnValue);
        }

        /// <summary>
        /// Forwards paramValues unchanged to GetRowByColumnValue, with null as its second argument.
        /// The callers shown all pass one member name followed by one value.
        /// </summary>
        public Entity GetEntityByColumnValue(bool throwDALRecordNotFound, params object[] paramValues)
        {
            IDataRow currentRow = GetRowByColumnValue(throwDALRecordNotFound, null, paramValues);
            // A null row yields a null Entity without calling Transform, so Transform
            // implementations never see a null row from here.
            return currentRow == null ? null : Transform(currentRow);
        }

        /// <summary>
        /// Converts the GenericDataTable containing rows into an Entity[] array
        /// </summary>
        /// <param name="table">The GenericDataTable to convert.</param>
        /// <returns>Entity Collection</returns>
        protected Entity[] Transform(GenericDataTable table)
        {
            // Sizing the array from Rows.Count up front lets it be filled by index without
            // resizing. An empty table gives an empty array rather than null.
            Entity[] list = new Entity[table.Rows.Count];
            DataRowCollection rows = table.Rows;
            // One adapter is reused for every row by swapping its DataRow. Transform must
            // therefore copy what it needs and must not keep the adapter, which points at the next
            // row once the loop moves on.
            DataRowAdapter rowAdapter = new DataRowAdapter();
            for (int cnt = 0; cnt < rows.Count; cnt++)
            {
                rowAdapter.DataRow = rows[cnt];
                list[cnt] = Transform(rowAdapter);
            }
            return list;
        }

        

        protected Entity[] GetEntitiesAllWhere(string where)
        {
            // Set before the fetch and not restored afterwards, so this instance keeps
            // SelectWithoutCount after the call; the same holds for every method below that sets
            // it.
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsWhere(where));
        }

        /// <summary>
        /// The public route to every row of the query, transformed into an array in row order.
        /// </summary>
        public Entity[] GetEntitiesAll()
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRows());
        }

        /// <summary>
        /// Fetches every row whose member equals the value, not just the first, unlike
        /// GetEntityByColumnValue, which returns a single entity.
        /// </summary>
        protected Entity[] GetEntitiesByColumnValue(string memberName, object columnValue)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValue(memberName, columnValue));
        }

        /// <summary>
        /// The five arguments go to the base method in the same order; this method only adds the
        /// select type and the conversion to entities.
        /// </summary>
        protected Entity[] GetEntitiesByColumnValueAndOrderBy(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValueAndOrderBy(memberName1, columnValue1, memberName2, columnValue2, memberName3));
        }

        protected Entity[] GetEntitiesByColumnValueAndOrderBy2(string memberName1, object columnValue1, string memberName2, string memberName3)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValueAndOrderBy2(memberName1, columnValue1, memberName2, memberName3));
        }

        /// <summary>
        /// The six-argument overload passes two member and value pairs plus two more member names
        /// straight to the base method of the same shape.
        /// </summary>
        protected Entity[] GetEntitiesByColumnValueAndOrderBy2(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, string memberName4)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValueAndOrderBy2(memberName1, columnValue1, memberName2, columnValue2, memberName3, memberName4));
        }

        protected Entity[] GetEntitiesByColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2));
        }

        protected Entity[] GetEntitiesByColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, object columnValue3)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2, memberName3, columnValue3));
        }

        protected Entity[] GetEntitiesByColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, object columnValue3, string memberName4, object columnValue4)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2, memberName3, columnValue3, memberName4, columnValue4));
        }

        /// <summary>
        /// columnIn is handed to the base as given; any handling of an empty or null array is left
        /// to GetAllRowsByColumnValueNotIn.
        /// </summary>
        protected Entity[] GetEntitiesByColumnValueNotIn(string memberName1, object columnValue1, string memberName2, object[] columnIn)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return Transform(GetAllRowsByColumnValueNotIn(memberName1, columnValue1, memberName2, columnIn));
        }
        #endregion

        #region Complex Methods
        ///<summary>
        ///If you want to override this class for specific EntityCollections that is and abstract class, then you have to override this method.
        ///</summary>
        protected virtual EntityColl GetEntityCollInstance()
        {
            // This default always throws with the concrete type's name, so every
            // TransformToEntityColl-based method fails at run time in a subclass that does not
            // override it.
            throw new Exception(GetType().Name + " does not override GetEntityCollInstance method.");
        }

        ///<summary>
        ///Converts the GenericDataTable containing rows into an EntityColl
        ///</summary>
        ///<param name="table">The GenericDataTable to convert.</param>
        ///<returns>The EntityColl object</returns>
        protected EntityColl TransformToEntityColl(GenericDataTable table)
        {
            // The collection is created before any row is read, so a missing override fails even
            // when the table is empty.
            EntityColl entityColl = GetEntityCollInstance();

            DataRowCollection rows = table.Rows;
            DataRowAdapter rowAdapter = new DataRowAdapter();

            // Adds entities in row order, reusing one adapter as the array version does, so the
            // same rule holds: Transform must not keep the row adapter.
            for (int cnt = 0; cnt < rows.Count; cnt++)
            {
                rowAdapter.DataRow = rows[cnt];
                entityColl.Add(Transform(rowAdapter));
            }

            return entityColl;
        }

        /// <summary>
        /// Mirrors GetEntitiesAllWhere but returns the subclass's collection type instead of an
        /// array.
        /// </summary>
        protected EntityColl GetEntityCollAllWhere(string where)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsWhere(where));
        }

        /// <summary>
        /// The public route to every row, returned in the subclass's collection type; it needs
        /// GetEntityCollInstance overridden.
        /// </summary>
        public EntityColl GetEntityCollAll()
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRows());
        }

        protected EntityColl GetEntityCollByColumnValue(string memberName, object columnValue)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValue(memberName, columnValue));
        }

        protected EntityColl GetEntityCollByColumnValueAndOrderBy(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValueAndOrderBy(memberName1, columnValue1, memberName2, columnValue2, memberName3));
        }

        protected EntityColl GetEntityCollByColumnValueAndOrderBy2(string memberName1, object columnValue1, string memberName2, string memberName3)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValueAndOrderBy2(memberName1, columnValue1, memberName2, memberName3));
        }

        protected EntityColl GetEntityCollByColumnValueAndOrderBy2(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, string memberName4)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValueAndOrderBy2(memberName1, columnValue1, memberName2, columnValue2, memberName3, memberName4));
        }

        protected EntityColl GetEntityCollByColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2));
        }

        protected EntityColl GetEntityCollByColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, object columnValue3)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2, memberName3, columnValue3));
        }

        protected EntityColl GetEntityCollByColumnValue(string memberName1, object columnValue1, string memberName2, object columnValue2, string memberName3, object columnValue3, string memberName4, object columnValue4)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2, memberName3, columnValue3, memberName4, columnValue4));
        }

        /// <summary>
        /// Like the other collection methods, it leaves selectType set to SelectWithoutCount after
        /// returning, and it needs a GetEntityCollInstance override.
        /// </summary>
        protected EntityColl GetEntityCollByColumnValueNotIn(string memberName1, object columnValue1, string memberName2, object[] columnIn)
        {
            selectType = QueryStatement.SelectType.SelectWithoutCount;
            return TransformToEntityColl(GetAllRowsByColumnValueNotIn(memberName1, columnValue1, memberName2, columnIn));
        }
        #endregion	
    }
}
