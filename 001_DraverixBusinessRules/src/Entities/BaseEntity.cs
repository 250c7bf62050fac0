using System;
using System.Data;
using System.Reflection;
using Draverix.Common.Data;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.Transactions;
using Draverix.SystemFrameworks.ErrorManagement;
using Draverix.SystemFrameworks.Reflection;
using NullableTypes;
using System.Collections;
using Draverix.BusinessRules.Helpers;
namespace Draverix.BusinessRules.Entities 
{
	/// <summary>
	/// Summary description for BaseEntity.
	/// </summary>
	[Serializable]
	public abstract class BaseEntity : IBindedEntity, IEntity, ICloneable
	{
		#region Properties
        /// <summary>
        /// Set true whenever a positive id is assigned (constructor, SetDataRow, UpdateId); Save
        /// and Delete branch on it to choose modify versus create and whether anything is removed
        /// from the database.
        /// </summary>
        protected internal bool existent;
		private int entityId;
        /// <summary>
        /// The type for the DataRow
        /// </summary>
        public abstract Type RowType
        {
            get;
        }

        /// <summary>
        /// The type for the DataAccess
        /// </summary>
        public abstract Type DALType
        {
            get;
        }

        /// <summary>
        /// The query type
        /// </summary>
        public abstract Type QueryType
        {
            get;
        }
        /// <summary>
        /// Gets or sets the Id of the object.
        /// </summary>
        public int EntityId
		{
			get { return entityId; }
			set
			{
				// Goes through UpdateId so the row's IdPK and the existent flag stay in step with
				// the id; dataRow must already be set, or this throws.
				UpdateId(value);
			}
		}

		/// <summary>
		/// Indicates if the entity is persistent in DB
		/// </summary>
		public bool Existent
		{
			get
			{
				return existent;
			}
		}

		/// <summary>
		/// Updates the object states based on object status, property value changes..
		/// </summary>
		public virtual void RefreshEntityStates() { }

        /// <summary>
        /// <see cref="Draverix.Common.Data.IEntity"/>
        /// </summary>
        /// <returns><see cref="Draverix.Common.Data.IEntity"/></returns>
        public virtual GenericDataTable GetData()
        {
            return GetAllRows();
        }
        GenericDataTable IEntity.GetData(BrowseGridData gridData, ref object customData)
        {
            return GetData();
        }

		/// <summary>
		/// Starts as Unchanged; this class never changes it, so subclasses that track edits have to
		/// set it themselves.
		/// </summary>
		protected NullableTypes.TNState state = NullableTypes.TNState.Unchanged; 

		public virtual NullableTypes.TNState State
		{
			get
			{
				return this.state;
			}
		}
        /// <summary>
        /// Returns the name of the entity.
        /// </summary>
        public virtual NullableString Name
		{
			get
			{
				return "- null -";
			}
			set
			{
                throw new ApplicationException("This entity does not implement the Name property. It must be overriden in the xBaseClass.");
			}
		}


        protected  QueryRow dataRow = null;

        public Draverix.Common.Data.QueryRow RawQueryRow
        {
            get
            {
                // Lazy load for entities built from an id only: the first access queries the
                // database by EntityId.
                if (dataRow == null)
                {
                    LoadEntityByPK();
                }
                return dataRow;     
            }
        }
        

        
		private QueryRow initialDataRow = null;

        public Draverix.Common.Data.QueryRow InitialDataRow
        {
            get { return this.initialDataRow; }
            set { initialDataRow = value; }
        }

        public Draverix.Common.Data.QueryRow GetDataRow()
        {
            return this.dataRow;
        }
        #region SetQueryRow

        /// <summary>
        /// Sets the dataRow to the given newRow.
        /// </summary>
		/// <param name="row">The QueryRow object with the new data.</param>
        public void SetDataRow(QueryRow row)
        {
            // The row must be of exactly RowType; a subclass of that row type is also rejected,
            // because the check compares types for equality.
            if (row.GetType() != RowType)
            {
                string message = "Error initialising business entity - Not the same RowType: [{0}], [{1}]";
                throw new ApplicationException(String.Format(message, row.GetType().ToString(), RowType.ToString()));
            }

            // Both copies are clones, so later changes to the caller's row do not reach the
            // entity, and edits to dataRow leave initialDataRow as the unchanged baseline.
            this.dataRow = (Draverix.Common.Data.QueryRow)row.Clone();
            this.initialDataRow = (Draverix.Common.Data.QueryRow)row.Clone();
            // A null key leaves entityId at its current value; a key of zero or below sets the id
            // but keeps existent false, so Save will treat the row as a create.
            if (!row.IdPK.IsNull)
            {
                this.entityId = row.IdPK.Value;
                if (row.IdPK.Value > 0)
                {
                    this.existent = true;
                }
            }
        }	
		#endregion

		#region RefreshEntity

        /// <summary>
        /// Refreshes the entity  from DB.
        /// </summary>
        public void RefreshEntity()
		{
            // An unsaved entity (id zero) or a temporary negative id from EntityVirtualSpace has
            // no row to fetch, so nothing is reloaded.
            if (this.entityId > 0)
            {
                LoadEntityByPK();
            }
		}
		#endregion

        #region IEntity Members

        object IEntity.GetData()
        {
            return this.GetAndLoadDataRow();
        }

        #endregion

        #region IBindedEntity Members

        /// <summary>
        /// Gets bind target.
        /// </summary>
        /// <param name="name">The name member of this instance</param>
        /// <returns>Bind target.</returns>
        BindTarget IBindedEntity.GetBindTarget(string name)
        {
            // Only the text after the last dot is used, so "Order.Customer.Name" binds to "Name";
            // a name without a dot is used as it is, since LastIndexOf returns -1.
            name = name.Substring(name.LastIndexOf('.') + 1);
            BindTarget bindTarget = new BindTarget();
            bindTarget.Metadata = QueryMetadataEntity.MemberDefinitions[name];
            bindTarget.Entity = this.GetAndLoadDataRow();
            // Public fields are looked up before public properties; a member is bound as a
            // property only when no field has that name.
            bindTarget.Field = this.RowType.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (bindTarget.Field == null)
            {
                bindTarget.Property = this.RowType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                if (bindTarget.Property == null)
                {
                    throw new ApplicationException(name + " nu e nici proprietate nici camp. Se incearca bind pe " + name);
                }
            }
            return bindTarget;
        }

        #endregion

        public QueryRow GetAndLoadDataRow()
        {
            // Loads only for a positive id whose row has not yet been loaded, so a new entity
            // keeps its in-memory row.
            if (EntityId > 0 && (!IsLoaded()))
                LoadEntityByPK();
              
            return dataRow;

        }
        public bool IsLoaded()
        {
            // A row whose IdPK is null counts as not loaded, even when the row object itself
            // exists.
            return dataRow != null && dataRow.IdPK.IsNull == false;
        }


		#endregion
		#region Constructor
        /// <summary>
        /// Constructs using the current row
        /// </summary>
        public BaseEntity()
        {
            // Builds an empty row of RowType; Initialize then fills in default values before the
            // baseline copy is taken, so those defaults do not count as changes.
            this.dataRow = (QueryRow)ObjectFactory.CreateObject(this.RowType);
            Initialize();
            this.initialDataRow = (QueryRow) dataRow.Clone();

            RefreshEntityStates();
        }
		/// <summary>
        /// Constructs using the given QueryRow.
		/// </summary>
        /// <param name="row">A QueryRow object that represents the object state.</param>
        public BaseEntity(QueryRow row)
        {
            SetDataRow(row);
            RefreshEntityStates();
        }
        /// <summary>
		/// Constructs using the given ID by  setting the EntityId property.
		/// </summary>
		/// <param name="id">The ID of the object</param>
        public BaseEntity(Int32 id)
        {
            // Only a positive id marks the entity as stored; dataRow stays null until first use,
            // when RawQueryRow or GetAndLoadDataRow loads it.
            if (id > 0)
            {
                this.existent = true;
            }
            this.entityId = id;
            RefreshEntityStates();
        }

        protected bool disableBaseQueryFilter = false;

        #endregion
        #region QueryMetadataEntity

        /// <summary>
        /// Gets the QueryMetadata object for this query
        /// </summary>
        public virtual QueryMetadata QueryMetadataEntity
        {
            get
            {
                return ReflectionBusinessHelper.GetQueryMetadata(this);
            }
        }

        /// <summary>
        /// Gets the TableName defined in the metadata object.
        /// </summary>
        public virtual string GetTableName
        {
            get
            {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Indicates if the base query filter is disabled when loading the entity.
        /// </summary>
        public bool DisableBaseQueryFilter
        {
            get
            {
                return disableBaseQueryFilter;
            }
            set
            {
                disableBaseQueryFilter = value;
            }
        }
        #endregion
        #region LoadEntityByPK

        /// <summary>
        /// Loads entity that has the primary key <see cref="EntityId"/>
        /// </summary>
        protected void LoadEntityByPK()
        {
            BaseQuery qu = (BaseQuery)ObjectFactory.CreateObject(QueryType);
            // Clearing the filter lets a row be fetched by key even when the query's default
            // filter would hide it.
            if(DisableBaseQueryFilter)
                qu.Filter = null;

            QueryRow rr;
            qu.GetRowByPK(EntityId, out rr);

            // Both rows are reset to fresh copies of the database row, which throws away any
            // unsaved edits.
            this.initialDataRow = (QueryRow)rr.Clone();
            this.dataRow = (QueryRow)initialDataRow.Clone();
        }
        #endregion

        #region Business Populate

        #region ConvertQueryRowToBusinessEntity

        /// <summary>
        /// Converts the given QueryRow object array in a BaseEntity object array.
        /// </summary>
        /// <param name="rows">The given QueryRow object array.</param>
        /// <param name="arrayType">The BaseEntity type object for the output array.</param>
        /// <returns>A BaseEntity object array.</returns>
        public BaseEntity[] ConvertQueryRowToBusinessEntity(QueryRow[] rows, Type arrayType)
        {
            // arrayType must be an array type such as Order[]; the element type is then built
            // through its QueryRow constructor, one entity per row, in the same order as the rows.
            BaseEntity[] entArr = (BaseEntity[])ObjectFactory.CreateObject(arrayType, rows.Length);
            int i = 0;
            foreach (QueryRow row in rows)
            {
                entArr[i++] = (BaseEntity)ObjectFactory.CreateObject(arrayType.GetElementType(), row);
            }
            return entArr;
        }


        /// <summary>
        /// Converts the given QueryRow object array in a BaseEntity object array.
        /// </summary>
        /// <param name="rows">The given QueryRow object array.</param>
        /// <param name="arrayType">The BaseEntity type object for the output array.</param>
        /// <returns>A BaseEntity object array.</returns>
        public static BaseEntity[] ConvertQueryRowToBusinessEntityStatic(QueryRow[] rows, Type arrayType)
        {
            BaseEntity[] entArr = (BaseEntity[])ObjectFactory.CreateObject(arrayType, rows.Length);
            int i = 0;
            foreach (QueryRow row in rows)
            {
                entArr[i++] = (BaseEntity)ObjectFactory.CreateObject(arrayType.GetElementType(), row);
            }
            return entArr;
        }

        /// <summary>
        /// Converts the given QueryRow object array in a BaseEntity object array.
        /// </summary>
        /// <param name="rows">The given QueryRow object array.</param>
        /// <param name="objectType">The BaseEntity type of the output array's elements.</param>
        /// <returns>A BaseEntity object array.</returns>
        public BaseEntity[] ConvertQueryRowToBusinessEntityFromType(QueryRow[] rows, Type objectType)
        {
            // objectType is the element type itself, not an array type, and the result is a plain
            // BaseEntity[] array.
            BaseEntity[] entArr = new BaseEntity[rows.Length];
            int i = 0;
            foreach (QueryRow row in rows)
            {
                entArr[i++] = (BaseEntity)ObjectFactory.CreateObject(objectType, row);
            }
            return entArr;
        }

        /// <summary>
        /// Converts the given QueryRow object array in a BaseEntity object array.
        /// </summary>
        /// <param name="rows">The given QueryRow object array.</param>
        /// <param name="objectType">The BaseEntity type of the output array's elements.</param>
        /// <returns>A BaseEntity object array.</returns>
        public static BaseEntity[] ConvertQueryRowToBusinessEntityStaticFromType(QueryRow[] rows, Type objectType)
        {
            BaseEntity[] entArr = new BaseEntity[rows.Length];
            int i = 0;
            foreach (QueryRow row in rows)
            {
                entArr[i++] = (BaseEntity)ObjectFactory.CreateObject(objectType, row);
            }
            return entArr;
        }

        #endregion ConvertQueryRowToBusinessEntity

        #region GetAllEntities

        #region GetAllRows
        /// <summary>
        /// Gets all rows for this database entity.
        /// </summary>
        /// <returns>All the rows selected from the database for this entity</returns>
        public static GenericDataTable GetAllRows(Type businessType)
        {
            // A throwaway instance is built only to read its QueryType, so businessType needs a
            // parameterless constructor.
            BaseEntity ent = (BaseEntity)ObjectFactory.CreateObject(businessType);
            Type type = ent.QueryType;
            BaseQuery qu = (BaseQuery)ObjectFactory.CreateObject(type);
            return qu.GetAllRows();
        }


        #endregion GetAllRows

        #region GetAllEntities
        /// <summary>
        /// Gets all rows for this database entity as <see cref="BaseEntity"/>
        /// </summary>
        /// <returns>All the rows selected from the database for this entity</returns>
        public static BaseEntity[] GetAllEntities(Type businessType)
        {
            BaseEntity ent = (BaseEntity)ObjectFactory.CreateObject(businessType);
            Type type = ent.QueryType;
            BaseQuery qu = (BaseQuery)ObjectFactory.CreateObject(type);
            return ConvertQueryRowToBusinessEntityStaticFromType(qu.GetQueryRowsAll(), businessType);
        }


        #endregion GetAllEntities

        #region GetAllRows
        /// <summary>
        /// Gets all rows for this entity.
        /// </summary>
        /// <returns>All the rows selected from the database for this entity</returns>
        public GenericDataTable GetAllRows()
        {
            BaseQuery qu = (BaseQuery)ObjectFactory.CreateObject(this.QueryType);
            return qu.GetAllRows();
        }

        #endregion GetAllRows

        #endregion GetAllEntities

        #endregion

        #region GetChildEntities

        /// <summary>
        /// Gets all child entities for this entity.
        /// Child entities are entities that are existent in database
        /// and have an entity attribute that refers to this entity's ID
        /// </summary>
        /// <returns>An array with all child entities</returns>
        public virtual ArrayList GetChildEntities()
        {
            return new ArrayList();
        }

        /// <summary>
        /// Must be overriden in child classes, and clean or delete the dependent objects
        /// </summary>
        protected virtual void DeleteChildEntities(bool deleteForce)
        { }

        #endregion GetChildEntities

        #region UpdateId
        /// <summary>
        /// Updates the entity id.
        /// </summary>
        /// <param name="IdValue">The new id</param>
        protected void UpdateId(int IdValue)
        {
            // Ids of zero or below, including the temporary negative ids, leave the entity treated
            // as not stored.
            this.existent = IdValue > 0;
            this.entityId = IdValue;
            // Throws when dataRow is null, for example on an entity built from an id and not yet
            // loaded.
            dataRow.IdPK = IdValue;
        }
        #endregion UpdateId

        #region GetPropertyByName
        /// <summary>
        /// Gets the value for a member of this business entity. 
        /// </summary>
        /// <param name="propertyName">The name of the property associated with the member. </param>
        /// <returns>The value of the property.</returns>
        public string GetPropertyByName(string propertyName)
        {
            string propertyValue = null;
            Type entityType = this.GetType();
            try
            {
                // Relies on the concrete entity exposing a public "Data" property; the lookup goes
                // through that property's declared type, not through RowType.
                PropertyInfo entityData = entityType.GetProperty("Data", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                Type rowType = entityData.PropertyType;
                // Field name matching ignores case, so "name" finds "Name".
                FieldInfo entityProperty = rowType.GetField(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (entityProperty == null)
                {
                    throw new ApplicationException("Property <" + propertyName + "> of entity (" + entityType.Name + ") does not exist.");
                }
                object propertyObjectValue = entityProperty.GetValue(entityData.GetValue(this, null));
                // A null value or a nullable type holding null returns null, not an empty string.
                if (propertyObjectValue != null)
                {
                    NullableTypes.INullable test = propertyObjectValue as NullableTypes.INullable;
                    if (test != null)
                    {
                        if (!test.IsNull)
                        {
                            propertyValue = test.ToString();
                        }
                    }
                    else
                    {
                        propertyValue = propertyObjectValue.ToString();
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure, including a missing property, is wrapped, published, then rethrown,
                // so the caller always sees the wrapped exception.
                ApplicationException exceptionToThrow = new ApplicationException("Could not get the <" + propertyName + "> property of this entity (" + entityType.Name + ").", e);
                ErrorManager.Publish(exceptionToThrow);
                throw exceptionToThrow;
            }

            return propertyValue;
        }
        #endregion GetPropertyByName

        #region OnError Methods

        /// <summary>
        /// This funtion should be overriden to provide
        /// entity specific description.
        /// </summary>
        /// <returns>A user friendlier description for this entity</returns>
        public virtual string Description
        {
            get
            {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Shows this entity. Used to identify an entity
        /// that caused an error.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.EntityId.ToString();
        }
   
        #endregion OnError Methods

        #region GetParent

        /// <summary>
        /// Overridable function that returns the parent of the entity. Used for deletion. This function may be
        /// needed where the Entity has multiple attributes to the same class. 
        /// </summary>
        /// <returns>The entity's parent.</returns>
        public virtual BaseEntity GetParent()
        {
            return null;
        }
        #endregion


        #region OnDialog Methods

        private NullableTypes.NullableInt32 _version;
        private NullableTypes.NullableInt32 _idPk;
        private bool __existent;

        /// <summary>
        /// On rollback this puts back the version, key and existent flag captured at the start of
        /// Save, so a failed create does not leave behind a key that was never committed.
        /// </summary>
        void myDbContext_OnEndTransaction(bool commit)
        {
            if (!commit)
            {
                dataRow.Version = _version;
                dataRow.IdPK = _idPk;
                // A null saved key becomes the default int value, so a failed create falls back to
                // id 0.
                this.entityId = _idPk.ValueIfNullDefault;
                existent = __existent;
            }
            
        }
        #endregion

        #region DeleteBefore and DeleteAfter


        /// <summary>
        /// Used internaly by <see cref="Delete"/> function when deleting this entity and its children.
        /// <remarks> Only delete functions in child classes should call this function.</remarks>
        /// </summary>
        protected virtual void OnDeleteBefore()
        {
        }


        /// <summary>
        /// Used internaly by <see cref="Delete"/> function when deleting this entity.
        /// <remarks> Only delete functions in child classes should call this function.</remarks>
        /// </summary>
        protected virtual void OnDeleteAfter()
        {
        }


        /// <summary>
        /// After the entity is deleted, one might need to do
        /// some cleanup operations in child entities. For this purpose,
        /// the OnDeleteChildrenBefore code must be overriden.
        /// </summary>
        protected virtual void OnDeleteChildrenBefore()
        {
        }

        /// <summary>
        /// After the entity is deleted, one might need to do
        /// some cleanup operations in child entities. For this purpose,
        /// the OnDeleteChildrenAfter code must be overriden.
        /// </summary>
        protected virtual void OnDeleteChildrenAfter()
        {
        }

        #endregion DeleteBefore and DeleteAfter

        #region SaveBefore and SaveAfter

        /// <summary>
        /// This function is called before saving an entity. the Save operation can be a create or a modify.
        /// </summary>
        protected virtual void OnBeforeSave()
        {
        }

        /// <summary>
        /// This function is called after <see cref="Save"/> on an modify operation, after all other
        /// operations are executed. Its purpose is to provide "post" processing
        /// on the saved entity.
        /// </summary>
        protected virtual void OnModifyAfter()
        {
        }
        /// <summary>
        /// This function is called before <see cref="Save"/> on an modify operation. Its purpose is to provide "post" processing
        /// on the saved entity.
        /// </summary>
        protected virtual void OnModifyBefore()
        {
        }

        /// <summary>
        /// This function is called after <see cref="Save"/> on an create operation, after all other
        /// operations are executed. Its purpose is to provide "post" processing
        /// on the saved entity.
        /// </summary>
        protected virtual void OnCreateAfter()
        {
        }

        /// <summary>
        /// This function is called before <see cref="Save"/> on an create operation. Its purpose is to provide "post" processing
        /// on the saved entity.
        /// </summary>
        protected virtual void OnCreateBefore()
        {
        }
        #endregion Save OnError functions

        #region DeleteChildren

        /// <summary>Entity can override this function when child is owned</summary>
        /// <remarks>Puerpose: when entity is deleted, its children must be deleted too</remarks>
        protected virtual void DeleteChildren()
        {
        }
        #endregion DeleteChildren
        #region DeleteEntity
        /// <summary>
        /// When called, is erasing entity from database
        /// </summary>
        protected virtual void DeleteEntity()
        {
            // Nothing is sent to the database for an entity that was never stored.
            if (existent)
            {
                using (MyDbContext dbContext = MyDbContext.GetDbContext())
                {
                    try
                    {
                        ((BaseDAL)ObjectFactory.CreateObject(this.DALType)).Delete(EntityId);
                        // Commits the context returned by GetDbContext; when Delete calls this,
                        // the outer context still decides the final commit or rollback.
                        dbContext.Commit();
                    }
                    catch (Exception)
                    {
                        dbContext.Rollback();
                        throw;
                    }
                }
            }
        }
        #endregion DeleteEntity

        #region Validate

        /// <summary>
        /// Validates the entity for save.
        /// </summary>
        protected virtual void Validate()
        {
        }
        #endregion Validate

        #region IsVirtualDeleteable, DeleteVirtual

        /// <summary>
        /// Should be overriden and return true if this entity is deleted VIRTUALY. In that case, you must override <see cref="DeleteVirtual"/> function.
        /// </summary>
        protected virtual bool IsVirtualDeleteable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// If <see cref="IsVirtualDeleteable"/> is true, you must override the DeleteVirtual function that will be called upon <see cref="Delete"/>
        /// </summary>
        protected virtual void DeleteVirtual()
        {
        }
        #endregion IsVirtualDeleteable, DeleteVirtual

        #region Initialize

        /// <summary>
        /// Default field values. Must be overiden in child classes.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        #endregion Initialize

        protected virtual void ValidateDelete()
        {
        }
        protected virtual void SaveInDAL(BaseDAL dal, BaseData row)
        {

        }
        #region CreateDALInternals

        /// <summary>
        /// Must be implemented in each child class and set the 'dal' and 'row' variables.
        /// </summary>
        /// <param name="dal">BaseDAL object.</param>
        /// <param name="row">BaseData object.</param>
        protected virtual void CreateDALInternals(ref BaseDAL dal, ref BaseData row)
        {
        }

        #endregion CreateDALInternals
        /// <summary>Saves the entity</summary>
        Draverix.Common.Data.DbEntityInfo IEntity.Save()
        {
            Save();
            // The version is read after Save, so the caller gets the value the save produced; a
            // null version becomes the default value.
            return new Draverix.Common.Data.DbEntityInfo(entityId, dataRow.Version.ValueIfNullDefault);
        }
        /// <summary>
        /// Saves an entity.
        /// </summary>
        public virtual void Save()
        {
            BaseData row = null;
            BaseDAL dal = null;
            // Subclasses fill in dal and row here; the base SaveInDAL ignores them, so both may
            // stay null.
            CreateDALInternals(ref dal, ref row);
            using (MyDbContext dbContext = MyDbContext.GetDbContext())
            {
                // Captured before any hook runs, so a rollback can restore the state as it was
                // before the save.
                _version = RawQueryRow.Version;
                _idPk = dataRow.IdPK;
                __existent = existent;

                // The handler is subscribed on every Save, so restoring on rollback depends on
                // this context raising EndTransaction.
                dbContext.EndTransaction += new MyDbContext.OnEndTransactionEventHandler(myDbContext_OnEndTransaction);
                try
                {
                    OnBeforeSave();

                    if (existent)
                    {
                        OnModifyBefore();
                        // Validation runs after the Before hooks, so values those hooks set are
                        // validated too.
                        Validate();
                        SaveInDAL(dal, row);
                        OnModifyAfter();
                    }
                    else
                    {
                        OnCreateBefore();
                        Validate();
                        SaveInDAL(dal, row);
                        OnCreateAfter();
                    }
                    dbContext.Commit();

                    // The baseline is refreshed only after a successful commit; a failed save
                    // keeps the old baseline.
                    this.initialDataRow = (QueryRow)dataRow.Clone();
                }
                catch (Exception)
                {
                    dbContext.Rollback();
                    // By this point the rollback handler may have restored existent, so it
                    // reflects the state from before the save.
                    if (this.existent == false)
                    {
                        OnErrorCreating();
                    }
                    else
                    {
                        OnErrorModifying();
                    }
                    throw;
                }            
            }
        }

        public virtual void OnErrorModifying()
        {
        }

        public virtual void OnErrorCreating()
        {
        }

		public virtual void OnDeleteSave()
		{
			//empty by default, to be implemented in children classes 
		}

        /// <summary>
        /// Deletes the enity and its children.
        /// </summary>
        public virtual void Delete()
        {
            using (MyDbContext dbContext = MyDbContext.GetDbContext())
            {
                try
                {
                    this.OnDeleteSave();
                    OnDeleteBefore();

                    // For an entity that was never stored, only OnDeleteSave and OnDeleteBefore
                    // run before the commit.
                    if (existent)
                    {
                        OnDeleteChildrenBefore();
                        DeleteChildren();
                        OnDeleteChildrenAfter();

                        // Virtual deletion replaces the database delete entirely; the children are
                        // still removed first.
                        if (IsVirtualDeleteable == false)
                        {
                            DeleteEntity();
                        }
                        else
                        {
                            DeleteVirtual();
                        }
                        OnDeleteAfter();
                    }
                    dbContext.Commit();
                }
                catch (Exception)
                {
                    dbContext.Rollback();
                    throw;
                }            
            }
        }

        /// <summary>
        /// Deletes itself and all of its child
        /// entities that have been loaded into memory.
        /// Is NOT thread safe!
        /// </summary>
        public virtual void DeleteForce()
        {
            Delete();
        }

        #region DuplicateInfoTo, Clone

        // Goal of methods is to duplicate information from one entity to another.

        /// <summary>
        /// Copies the info from 'this' to the given 'entWhere' by saving 'this' under the id of 'entWhere'
        /// </summary>
        /// <param name="entWhere">Entity where to copy</param>
        public void DuplicateInfoTo(BaseEntity entWhere)
        {
            // Types are compared by full name, so only the same concrete type qualifies.
            if (this.GetType().FullName == entWhere.GetType().FullName)
            {
                // This entity takes over the target's id and is saved, so the target's stored row
                // is overwritten; a target id of zero or below makes this a create.
                this.UpdateId(entWhere.EntityId);
                this.Save();
            }
            else
                throw new ApplicationException("Nu pot copia. Tipuri incompatibile :" + this.GetType().FullName + " " + entWhere.GetType().FullName);
        }

        /// <summary>
        /// Should not be used by clients
        /// </summary>
        /// <returns>Does nothing</returns>
        object ICloneable.Clone()
        {
            // Returns null, so callers of ICloneable get no copy.
            return null;
        }

        #endregion DuplicateInfoTo, Clone

        #region EntityVirtualSpace

        /// <summary>
        /// Keeps entities in memory; entities not yet saved get temporary negative ids.
        /// </summary>
        public class EntityVirtualSpace
        {
            ArrayList Space = new ArrayList();
            ArrayList SpaceOfDeletedItems = new ArrayList();
            /// <summary>
            /// Counts downward; each new unsaved entity gets the next value, so ids run -1, -2, -3
            /// and so on, and are never reused within this space.
            /// </summary>
            int LastId = 0;

            /// <summary>
            /// Save a record with a positive ID / negative ID
            /// </summary>
            /// <param name="entity">Entity to save</param>
            public void SaveEntity(BaseEntity entity)
            {
                // An id of zero means unsaved: it gets a new negative id and is added.
                if (entity.EntityId == 0)
                {
                    lock (Space)
                    {
                        entity.UpdateId(--LastId);
                        Space.Add(entity);
                    }
                }
                else
                {
                    // A nonzero id is saved only if an entity with that id is already in the
                    // space; otherwise the call does nothing.
                    foreach (BaseEntity e in Space)
                    {
                        if (e.EntityId == entity.EntityId)
                        {
                            lock (Space)
                            {
                                Space.Remove(e);
                                // A replaced unsaved entity also gets a new negative id, so its
                                // old temporary id stops pointing at anything.
                                if (entity.EntityId < 0)
                                {
                                    entity.UpdateId(--LastId);
                                }
                                Space.Add(entity);
                            }
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Deletes (if positive ID) or removes (if negative ID) an entity from the virtual space.
            /// </summary>
            /// <param name="type">Entity's type</param>
            /// <param name="entityId">Entity's ID</param>
            public void DeleteEntity(Type type, int entityId)
            {
                foreach (BaseEntity e in Space)
                {
                    // Lookups match on both exact type and id, because negative ids repeat across
                    // different types only if they come from different spaces.
                    if (e.GetType() == type && e.EntityId == entityId)
                    {
                        lock (Space)
                        {
                            Space.Remove(e);
                            // Only stored entities, with a positive id, are remembered as deleted;
                            // temporary ones just disappear.
                            if (e.EntityId > 0)
                            {
                                SpaceOfDeletedItems.Add(e);
                            }
                        }
                        break;
                    }
                }
            }
            /// <summary>
            /// Clears all the entities from the virtual space.
            /// </summary>
            public void ClearEntities()
            {
                BaseEntity e = null;
                lock (Space)
                {
                    while (Space.Count > 0)
                    {
                        e = (BaseEntity)Space[0];
                        Space.Remove(e);
                        if (e.EntityId > 0)
                        {
                            SpaceOfDeletedItems.Add(e);
                        }
                    }
                }
            }
            /// <summary>
            /// Adds / updates the given entities to the space of virtual entities
            /// </summary>
            /// <param name="entities">An array of entities to add to the virtual space</param>
            public void AddEntities(BaseEntity[] entities)
            {
                lock (Space)
                {
                    foreach (BaseEntity e in entities)
                    {
                        // Ids of zero or below are replaced with new negative ids; positive ids
                        // are kept, and duplicates are not checked.
                        if (e.EntityId <= 0)
                            e.UpdateId(--LastId);
                        Space.Add(e);
                    }
                }
            }

            /// <summary>
            /// Gets an entity given its type and ID.
            /// </summary>
            /// <param name="type">The type of the entity to return</param>
            /// <param name="id">Entity's ID.</param>
            /// <returns>The requested entity.</returns>
            public BaseEntity GetEntity(System.Type type, int id)
            {
                foreach (BaseEntity b in Space)
                {
                    if (b.GetType() == type && b.EntityId == id)
                    {
                        return b;
                    }
                }
                return null;
            }
            /// <summary>
            /// Gets all the entities of the given type.
            /// </summary>
            /// <param name="type">The entities' type.</param>
            /// <param name="metadata">The QueryMetadata object with the definition (columns) of the returned DataTable.</param>
            /// <returns>A DataTable object with all the needed entities.</returns>
            public virtual System.Data.DataTable GetAllEntitiesByType(System.Type type, QueryMetadata metadata)
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                foreach (QueryMemberDefinition md in metadata.MemberDefinitions)
                {
                    dt.Columns.Add(md.MemberName);
                }

                System.Collections.ArrayList fields = new System.Collections.ArrayList();
                foreach (BaseEntity b in Space)
                {
                    if (b.GetType() == type)
                    {
                        System.Object dataRow = b.GetDataRow();
                        fields.Clear();
                        foreach (QueryMemberDefinition md in metadata.MemberDefinitions)
                        {
                            // GetField returns null for a member that is not a public field, and
                            // reading from it then fails.
                            fields.Add(dataRow.GetType().GetField(md.MemberName));
                        }
                        System.Object[] vals = new System.Object[fields.Count];
                        for (int i = 0; i < fields.Count; i++)
                        {
                            // The values are placed in the same order as
                            // metadata.MemberDefinitions, which is the order of the columns added
                            // above.
                            vals[i] = ((System.Reflection.FieldInfo)fields[i]).GetValue(dataRow);
                        }
                        dt.Rows.Add(vals);
                    }
                }
                return dt;
            }

            /// <summary>
            /// Gets all the entities of the given type.
            /// </summary>
            /// <param name="type">The entities' type.</param>
            /// <returns>An ArrayList object containig the requested entities.</returns>
            public virtual ArrayList GetAllEntitiesByType(Type type)
            {
                ArrayList result = new ArrayList();
                foreach(BaseEntity b in this.Space)
                {
                    if (b.GetType() == type)
                    {
                        result.Add(b);
                    }
                }
                return result;
            }
        }
        #endregion EntityVirtualSpace
    }
}
