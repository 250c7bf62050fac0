using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Xml;

using Draverix.Common.Data;
using Draverix.Common.Util;
using Draverix.DataAccess;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Draverix.DataAccess.Transactions;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Remoting;
using Draverix.SystemFrameworks.Reflection;

namespace Draverix.BusinessRules.Entities
{
  /// <summary>
  /// Base class for business entities
  /// </summary>
  /// <remarks>
  /// Used for implementing business rules, leaves all DB
  /// logic to data access classes.
  /// </remarks>
  public abstract class EntityBR : MarshalByRefObject, Draverix.Common.Data.IEntity, ICloneable, Draverix.Common.Data.IEntityManager, Draverix.Common.Data.IClearable
  {
    /// <summary>
    /// Id from database
    /// </summary>
    private int entityId;
    /// <summary>
    /// DAO object corespounding to business object
    /// </summary>
    private Entity entity;

    #region Constructors
    /// <summary>
    /// Empty constructor
    /// </summary>
    protected EntityBR()
    {
      // A remote call leaves the target id in the call context instead of passing it to the
      // constructor; when the slot is absent the object starts with id 0, meaning not yet stored.
      IOutOfBandParameters outOfBandParameters = CallContext.GetData("OutOfBandParameters") as IOutOfBandParameters;

      if (outOfBandParameters == null)
        return;

      // The object was called remotely.
      // The value is the entity id
      this.entityId = outOfBandParameters.EntityId;

      // Gets rid of the data slot if it should be passed on to another remote object
      CallContext.FreeNamedDataSlot("OutOfBandParameters");
    }

    /// <summary>
    /// The constructor automaticaly loads the entity for the corresponding id from database
    /// </summary>
    /// <param name="id">Entity id</param>
    protected EntityBR(int id)
    {
      this.entityId = id;
    }

    /// <summary>
    /// The constructor receives the already loaded Entity object
    /// </summary>
    /// <param name="entity"></param>
    protected EntityBR(Entity entity)
    {
      this.Entity = entity;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the Id of the business entity.
    /// It must correspond to an exisiting row in the corresponding table/view in the database
    /// </summary>
    /// <value>The Id of the business entity</value>
    /// <remarks>If the specified id does not correspond to an existing row, 
    /// resetting the id (specifying 0) or trying to save the object 
    /// will end up in an <see cref="ApplicationException"/> being thrown,
    /// because of the database's referential integrity.
    /// </remarks>
    public int EntityId
    {
      get
      {
        return this.entityId;
      }
      set
      {
        // Assigning the same id keeps the loaded entity, so repeated assignments do not force a
        // reload.
        if (this.entityId == value)
          return;

        this.entityId = value;
        // A new id invalidates the cached entity; the next read of Entity loads the row for the
        // new id lazily.
        this.entity = null;
      }
    }

    /// <summary>
    /// Gets if the EntityBR corresponds to an existent IdPK in DB
    /// </summary>
    /// <value>True if entityId is set, false otherwise</value>
    public bool Existent
    {
      get
      {
        return this.entityId > 0;
      }
    }

    /// <summary>
    /// Metapropr for Entity object
    /// <para>Gets/Sets the entity object</para>
    /// <para>If object is not loaded, it (lazily) loads using LoadEntityByPK</para>
    /// </summary>
    public Entity Entity
    {
      get
      {
        if (this.entity == null)
        {
          // With an id of 0 or less nothing is loaded and a fresh empty entity of EntityType is
          // created, so a new record can be filled in and saved.
          LoadEntityByPK();
          if (this.entity == null)
          {
            this.entity = (Entity)ObjectFactory.CreateObject(this.EntityType);
          }
          // The manager back-reference is set on both the loaded and the freshly created entity.
          this.entity.Manager = this;
        }
        return this.entity;
      }
      set
      {
        // The entity must be exactly EntityType; a subclass or other type is rejected. A null
        // value throws NullReferenceException here.
        if (value.GetType() != this.EntityType)
        {
          throw new ApplicationException(String.Format(
            "Error initializing business entity - Not the same EntityType: [{0}], [{1}]",
            value.GetType().ToString(), this.EntityType.ToString()));
        }
        this.entity = value;
        this.entity.Manager = this;
        // An entity without a primary key keeps the current id, so assigning an unsaved entity
        // does not reset an id that was already set.
        if (!value.IdPK.IsNull)
        {
          this.entityId = this.entity.IdPK.Value;
        }
      }
    }

    /// <summary>
    /// Gets ths value that indicates whether the entity is loaded.
    /// </summary>
    /// <value>True if loaded, false otherwise.</value>
    public bool IsLoaded
    {
      get
      {
        return this.entity != null;
      }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Reloads the entity.
    /// </summary>
    public void Refresh()
    {
      // Clearing first is required because LoadEntityByPK returns early while an entity is cached.
      // With an id of 0 the entity stays null until the next read of Entity.
      this.entity = null;
      LoadEntityByPK();
    }

    /// <summary>
    /// Saves the current entity.
    /// </summary>
    /// <remarks>Validates the data by calling Validate method in the corespoding Entity class.
    /// Performs an insert/update operation based on the entity's state. 
    /// Calls OnBeforeModify/OnAfterModify/OnBeforeCreate/OnAfterCreate 
    /// to do custom operations (logging, validation) if necessary.
    /// If any error occurs, OnErrorCreating/OnErrorModifying events are raised.
    /// </remarks>
    /// <exception cref="ApplicationException">If an error occurs.</exception>
    /// <exception cref="DuplicateEntryException">If there is already an entry in the database, 
    /// corresponding to the current entity (because of some unique constraints.)</exception>
    /// <exception cref="LockedRowException">If the row is locked.</exception>
    /// <exception cref="InvalidRowVersionException">If the entity is outdated</exception>
    public DbEntityInfo Save()
    {
      // Uses the field, not the Entity property, so Save on an object whose entity was never
      // loaded or assigned fails with NullReferenceException before any transaction is opened.
      entity.Validate();

      MyDbContext mdb = MyDbContext.GetDbContext();
      EndTransactionHelper helper;
      try
      {
        // The id and version are captured before SaveDal changes them, so a rolled-back
        // transaction can restore them on the in-memory entity.
        helper = new EndTransactionHelper(this, this.entity.IdPK, this.entity.Version);
        mdb.EndTransaction += helper.OnEndTransaction;

        // Existent is read before SaveDal, which sets the id on insert; this decides between the
        // modify and create hooks.
        if (this.Existent)
        {
          OnBeforeModify();
          SaveDal();
          OnAfterModify();
        }
        else
        {
          OnBeforeCreate();
          SaveDal();
          OnAfterCreate();
        }
        // Commit may end only this method's part of a transaction that an outer caller opened, as
        // in the multi-id Delete, where the outer context decides the result.
        mdb.Commit();
      }
      catch (Exception)
      {
        mdb.Rollback();
        // After a failed insert the end-transaction handler may have reset the id to 0, so a
        // failed create is reported as a create.
        if (this.Existent)
          OnErrorModifying();
        else
          OnErrorCreating();
        throw;
      }
      finally
      {
        if (mdb != null)
          mdb.Dispose();
      }

      // Reads the version after commit so the caller gets the value written by the update or
      // insert.
      return new DbEntityInfo(this.entityId, this.entity.Version.Value);
    }

    /// <summary>
    /// Deletes the instance of the entity from the database.
    /// </summary>
    /// <remarks>Raises OnBeforeDelete/OnErrorDelete/OnAfterDelete events if it's necessary.</remarks>
    /// <exception cref="ApplicationException">If specified id does not corespond to 
    /// existing entity or other errors occured.</exception>
    /// <exception cref="IntegrityConstraintException">If there exists a child object of the specified type.</exception>
    /// <exception cref="DataAccessException">If an error occurs while accesing the database.</exception>
    public void Delete()
    {
      MyDbContext mdb = MyDbContext.GetDbContext();
      try
      {
        // An object without an id deletes nothing, but the commit still runs and no delete hooks
        // are raised.
        if (this.Existent)
        {
          OnBeforeDelete();
          DeleteDal();
          OnAfterDelete();
        }
        mdb.Commit();
      }
      catch (Exception)
      {
        mdb.Rollback();
        OnErrorDeleting();
        throw;
      }
      finally
      {
        if (mdb != null)
          mdb.Dispose();
      }
    }

    /// <summary>
    /// Deletes the entity even if it has childs.
    /// </summary>
    /// <remarks>Performs a usual delete.</remarks>
    public void DeleteForce()
    {
      this.Delete();
    }
    #endregion

    #region IBusinessEntity Members
    /// <summary>
    /// Return a basic SQL statement for selecting BusinessEntity Data
    /// BusinessEntity class must be registered in TypeCache for this method to succeed
    /// </summary>
    protected GenericQuery GetMyQuery()
    {
      return EntityBR.GetQuery(EntityType);
    }

    /// <summary>
    /// Returns a SQLStatement configured to return requested data
    /// </summary>
    private GenericQuery GetMyQueryForData(BrowseGridData gridData)
    {
      GenericQuery query = GetMyQuery();

      query.NoRecords = gridData.PageSize;
      // Pages are zero-based: page 2 with 25 rows per page starts at record 50.
      query.StartRecord = gridData.CurrentPage * gridData.PageSize;
      query.Filter = gridData.Filter;
      var entityMetadata = TypeCache.GetMetadata(EntityType);
      string entityDefaultOrder =
        (entityMetadata.PrimaryKey == null) ? String.Empty : entityMetadata.PrimaryKey.ColumnName;

      if (gridData.OrderColumn != null && gridData.OrderColumn.Length > 0)
      {
        // Column names of joined tables should be qualified
        var m = entityMetadata.MemberDefinitions.Get(gridData.OrderColumn);
        var processedColumnName = (m == null) ? CheckIdentifier(gridData.OrderColumn) : m.ColumnName;
        var orderType = CheckOrderType(gridData.OrderType);
        // The primary key is added as a DESC tie-breaker so paging is stable when the sort column
        // has duplicates; it is not repeated when it is itself the sort column. Example: "Name
        // ASC, Id DESC".
        if (m != entityMetadata.PrimaryKey)
          query.OrderBy = processedColumnName + " " + orderType +
                          ((entityDefaultOrder.Length > 0) ? ", " + entityDefaultOrder + " DESC" : String.Empty);
        else
          query.OrderBy = processedColumnName + " " + orderType;
      }
      else
      {
        // With no sort column the newest keys come first; with no primary key the order is left
        // empty.
        query.OrderBy = (entityDefaultOrder.Length > 0) ? entityDefaultOrder + " DESC" : String.Empty;
      }

      return query;
    }

    /// <summary>
    /// Ensures that a name contains only letters, digits, underscores and dots.
    /// </summary>
    private static string CheckIdentifier(string name)
    {
      if (String.IsNullOrEmpty(name))
        throw new ApplicationException("Invalid identifier: empty name");
      foreach (char c in name)
      {
        // Letters, digits, underscores and dots are the only characters allowed, so a name cannot
        // end the identifier or add SQL of its own; dots allow schema- or table-qualified names.
        if (!Char.IsLetterOrDigit(c) && c != '_' && c != '.')
          throw new ApplicationException(String.Format("Invalid identifier: [{0}]", name));
      }
      return name;
    }

    /// <summary>
    /// Ensures that a sort direction is empty, ASC or DESC.
    /// </summary>
    private static string CheckOrderType(string orderType)
    {
      if (String.IsNullOrEmpty(orderType))
        return orderType;
      string trimmed = orderType.Trim();
      if (trimmed.Length == 0
          || String.Equals(trimmed, "ASC", StringComparison.OrdinalIgnoreCase)
          || String.Equals(trimmed, "DESC", StringComparison.OrdinalIgnoreCase))
        return orderType;
      throw new ApplicationException(String.Format("Invalid sort order: [{0}]", orderType));
    }

    /// <summary>
    /// Gets the query for specified type.
    /// </summary>
    /// <param name="businessType">The entity type to process</param>
    /// <returns>QueryCommand instance configured for operating on entity specified, or null if entity type is not registered</returns>
    protected static GenericQuery GetQuery(Type businessType)
    {
      return (GenericQuery)TypeCache.GetQuery(businessType);
    }

    /// <summary>
    /// Gets basic data (eg. all records) about the instances of the type implementing this interface.
    /// </summary>
    GenericDataTable IEntityManager.GetAllRows()
    {
      return this.GetMyQuery().GetAllRows();
    }
    #endregion

    #region Default implementations (for EntityBR-Controller Pattern)
    /// <summary>
    /// Gets data for this entity according to the security settings, recordset definitions and filter
    /// </summary>
    /// <param name="gridData"></param>
    /// <returns>NameValueCollection</returns>
    GenericDataTable IEntity.GetData(BrowseGridData gridData, ref object customData)
    {
      return Manager.GetData(gridData, ref customData);
    }

    /// <summary>
    /// Gets the records, corresponding to the interrogated EntityType
    /// </summary>
    /// <param name="gridData">Collection of parameters that define the query
    /// </param>
    /// <returns>A datatable containing the queried data</returns>
    GenericDataTable IEntityManager.GetData(BrowseGridData gridData, ref object customData)
    {
      GenericQuery queryForData = this.GetMyQueryForData(gridData);

      FunctionCustomData fnCustomData = customData as FunctionCustomData;
      if (fnCustomData != null)
      {
        // Calling a table function
        // Execute function and bind output to the grid.
        string functionCallString;
        object[] functionCallParameters;
        this.ParseFunctionCallXml(fnCustomData.Xml, out functionCallString, out functionCallParameters);

        return queryForData.ExecuteTableFunction(functionCallString, functionCallParameters);
      }

      // Internal method that gets data.
      return this.InternalGetData(queryForData, ref customData);
    }

    /// <summary>
    /// Gets data for this entity according to the security settings, recordset definitions and filter
    /// </summary>
    /// <param name="queryForData"></param>
    /// <returns>NameValueCollection</returns>
    protected virtual GenericDataTable InternalGetData(GenericQuery queryForData, ref object customData)
    {
      return queryForData.GetAllRows();
    }

    /// <summary>
    /// Parses a string containing xml data representing the function to be executed and its parameters
    /// </summary>
    /// <param name="xml"></param>
    /// <param name="functionCall">The function call statement</param>
    /// <param name="parameters">The function call parameters</param>
    private void ParseFunctionCallXml(string xml, out string functionCall, out object[] parameters)
    {
      ArrayList queryParams = new ArrayList();

      //Build the xml reader
      XmlTextReader r = new XmlTextReader(xml, XmlNodeType.Element, null);
      // Refuses DTDs and external resolution so the client-supplied XML cannot expand entities or
      // load outside files.
      r.DtdProcessing = DtdProcessing.Prohibit;
      r.XmlResolver = null;
      // Skips anything before the first element; input that contains no element ends the loop at the
      // end of the input, and the missing name is then refused.
      while (r.MoveToContent() != XmlNodeType.Element && r.Read())
      { }

      //The root element with name is the function call statement
      StringBuilder strQuery = new StringBuilder(CheckIdentifier(r["name"]));
      strQuery.Append("(");
      r.ReadStartElement();

      string paramName = null;
      //Each argument contains a name and / or a value
      while (r.MoveToContent() == XmlNodeType.Element)
      {
        paramName = CheckIdentifier(r["name"]);
        strQuery.Append(Database.ParameterPrefix);
        strQuery.Append(paramName);
        strQuery.Append(", ");

        // Parameters are stored as flat name/value pairs: name at even indexes, value at odd ones.
        queryParams.Add(paramName);
        queryParams.Add(r["value"]);

        r.ReadElementString();
      }

      r.ReadEndElement();
      // Removes the trailing ", " after the last argument; a function with no arguments renders as
      // "name()".
      if (paramName != null)
      {
        strQuery.Remove(strQuery.Length - 2, 2);
      }
      strQuery.Append(")");

      r.Close();

      functionCall = strQuery.ToString();
      parameters = queryParams.ToArray();
    }

    #endregion

    #region Static members
    /// <summary>
    /// Gets all BusinessEntity Objects
    /// BusinessEntity class must be registered in TypeCache for this method to succeed
    /// </summary>
    /// <param name="businessType"></param>
    /// <returns></returns>
    public static Entity[] GetAllEntities(Type businessType)
    {
      return GetQuery(businessType).GetEntitiesAll();
    }
    #endregion

    #region Object Hierarchy Methods
    /// <summary>
    /// Gets the parent entity
    /// </summary>
    /// <returns></returns>
    public virtual EntityBR GetParent()
    {
      return null;
    }

    /// <summary>
    /// Get a list with directly dependent objects
    /// </summary>
    /// <returns></returns>
    public virtual ArrayList GetChildEntities()
    {
      return new ArrayList();
    }
    #endregion

    private IEntityManager Manager { get { return this; } }

    /// <summary>
    /// Initializes the business entity with all information of specified id
    /// </summary>
    /// <param name="entityId"></param>
    protected void LoadEntityByPK(int entityId)
    {
      this.EntityId = entityId;
      this.LoadEntityByPK();
    }

    /// <summary>
    /// Initializes the business entity with all information of current id
    /// </summary>
    protected void LoadEntityByPK()
    {
      // Does nothing if an entity is already cached or there is no positive id.
      if ((this.entity != null) || (this.entityId <= 0))
        return;

      this.entity = this.Manager.GetEntityByPK(this.entityId);
    }

    #region Event helper funcitons for subclasses
    /// <summary>
    /// Raised before deleting from database
    /// </summary>
    protected virtual void OnBeforeDelete() { }
    /// <summary>
    /// Raised after the entity is deleted
    /// </summary>
    protected virtual void OnAfterDelete() { }
    /// <summary>
    /// Raised after the entity row is modified
    /// </summary>
    protected virtual void OnAfterModify() { }
    /// <summary>
    /// Raised before the entity is modified in the database
    /// </summary>
    protected virtual void OnBeforeModify() { }
    /// <summary>
    /// Raised after the entity is created
    /// </summary>
    protected virtual void OnAfterCreate() { }
    /// <summary>
    /// Raised before the entity is created
    /// </summary>
    protected virtual void OnBeforeCreate() { }
    /// <summary>
    /// Raised when modifying an entity
    /// </summary>
    protected virtual void OnErrorModifying() { }
    /// <summary>
    /// Raised when creating an entity
    /// </summary>
    protected virtual void OnErrorCreating() { }
    /// <summary>
    /// Raised when deleting an entity
    /// </summary>
    protected virtual void OnErrorDeleting() { }
    #endregion

    #region Methods need to be overwritten by subclasses to give type information and perform type specific actions

    /// <summary>
    /// Returns the type of Entity object corespounding to the business subclass
    /// </summary>
    /// <example>return typeof(EmployeeEntity);</example>
    protected abstract Type EntityType { get; }
    #endregion

    #region Helper methods
    /// <summary>
    /// Deletes the current entity instance from the database.
    /// </summary>
    /// <exception cref="IntegrityConstraintException">If specified entity has child objects.</exception>
    /// <exception cref="DataAccessException">if there is not a suitable row in the database or other database 
    /// errors occured.</exception>
    /// <remarks>Can be overriden in subclasses to change the deletion behavior.</remarks>
    protected virtual void DeleteDal()
    {
      // Uses the public property, so the id set through IEntityManager.Delete is the one deleted.
      new GenericDal().Delete(this.EntityId, TypeCache.GetMetadata(EntityType));
    }

    /// <summary>
    /// Saves the current entity.
    /// </summary>
    /// <exception cref="LockedRowException">If the row is locked.</exception>
    /// <exception cref="InvalidRowVersionException">If the entity is outdated</exception>
    /// <exception cref="DataAccessException">If there is a referential integrity violation</exception>
    /// <remarks>Can be overriden in subclasses to change the save behavior.</remarks>
    protected virtual void SaveDal()
    {
      GenericDal gen = new GenericDal();
      if (this.Existent)
      {
        gen.Update(this.entity);
      }
      else
      {
        gen.Insert(this.entity);
        // An insert sets the key on the entity; copying it here makes Existent true for the modify
        // hooks and for later saves.
        this.entityId = this.entity.IdPK.Value;
      }
    }
    #endregion

    #region ICloneable Members
    /// <summary>
    /// Clone the current object returning a new instance of the object (loaded or unloades)
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      object param = null;
      if (this.entity != null)
      {
        // A loaded entity is cloned so the copy does not share mutable state; otherwise only the
        // id is passed and the copy loads lazily. The subclass must provide matching constructors.
        param = this.entity.Clone();
      }
      else if (this.entityId > 0)
      {
        param = this.entityId;
      }

      if (param != null)
      {
        return ObjectFactory.CreateObject(this.GetType(), param);
      }
      else
      {
        return ObjectFactory.CreateObject(this.GetType());
      }
    }

    #endregion

    #region IBusinessObject Members

    DbEntityInfo IEntityManager.Save(Entity entity)
    {
      this.Entity = entity;
      return this.Save();
    }

    void IEntityManager.Delete(int entityId)
    {
      // Sets the property, so a cached entity for another id is dropped and not taken for this one.
      this.EntityId = entityId;
      this.Delete();
    }

    void IEntityManager.Delete(int[] entityIds, object customData)
    {
      // This outer context holds all deletes in one transaction: if one fails, the ones already
      // done are rolled back too.
      MyDbContext mdb = MyDbContext.GetDbContext();
      var manager = this.Manager;
      try
      {
        for (int i = 0; i < entityIds.Length; i++)
        {
          manager.Delete(entityIds[i]);
        }
        mdb.Commit();
      }
      catch (Exception)
      {
        mdb.Rollback();
        throw;
      }
      finally
      {
        mdb.Dispose();
      }
    }

    Entity IEntityManager.GetEntityByPK(int entityId)
    {
      return GetMyQuery().GetEntityByPK(entityId);
    }

    Entity IEntityManager.GetEntityByColumnValue(string memberName, object columnValue, bool throwDALRecordNotFound)
    {
      return GetMyQuery().GetEntityByColumnValue(memberName, columnValue, throwDALRecordNotFound);
    }

    Entity IEntityManager.GetEntityByColumnValues(bool throwDALRecordNotFound, params object[] parameters)
    {
      return GetMyQuery().GetEntityByColumnValue(throwDALRecordNotFound, parameters);
    }
    #endregion

    #region IClearable Members

    void IClearable.Clear(object state)
    {
      if (this.entity != null)
        this.entityId = this.entity.EntityId;
      this.entity = null;
    }

    #endregion

    #region IEntity Members
    object IEntity.GetData()
    {
      return this.entity;
    }
    #endregion

    #region Nested Class: EndTransactionHelper
    /// <summary>
    /// Helper class for Propagating EndTransaction event
    /// </summary>
    class EndTransactionHelper
    {
      EntityBR entity;

      private NullableTypes.NullableInt32 _version;
      private NullableTypes.NullableInt32 _idPk;

      public EndTransactionHelper(EntityBR entity, NullableTypes.NullableInt32 _idPk, NullableTypes.NullableInt32 _version)
      {
        this.entity = entity;
        this._idPk = _idPk;
        this._version = _version;
      }

      /// <summary>
      /// Rollback operation on local object
      /// </summary>
      public void OnEndTransaction(bool commit)
      {
        // Only a rollback has to undo the in-memory changes SaveDal made.
        if (commit)
          return;

        if (this.entity.Entity.HasVersion)
        {
          this.entity.Entity.Version = this._version;
        }

        if (this.entity.Entity.HasIdentityPK)
        {
          // An identity key assigned during a failed insert is cleared so the entity counts as new
          // again; an existing identity key is left as it was.
          if (this._idPk.ValueIfNullDefault == 0)
          {
            this.entity.Entity.ResetIdPK();
            this.entity.entityId = 0;
          }
        }
        else
        {
          // For non-identity keys the captured key and id are restored unchanged.
          this.entity.Entity.IdPK = this._idPk;
          this.entity.entityId = this._idPk.ValueIfNullDefault;
        }
      }
    }
    #endregion

    #region Static methods to support remotable objects
    /// <summary>
    /// Registers remote servers exposed by Draverix.BusinessRules.Entities assembly.
    /// </summary>
    /// <remarks>
    /// Must be called before using RemotingConfiguration.Configure.
    /// </remarks>
    public static void RegisterRemoteServers()
    {
      // Get all assemblies that may contain remote servers.
      NameValueCollection facadeAsms =
        ApplicationConfiguration.AppSettings.GetSection("FacadeAssemblies");
      foreach (string assemblyName in facadeAsms.Keys)
      {
        Trace.WriteLine("FacadeAssemblies: " + assemblyName);

        Assembly asm = Assembly.Load(assemblyName);
        Type[] exportedTypes = asm.GetTypes();

        // Register a remote server for each class that inherits Draverix.BusinessRules.Entities.EntityBR class.
        foreach (Type t in exportedTypes)
        {
          if (!t.IsSubclassOf(typeof(EntityBR)))
            continue;

          // Search for the interface that is the remote interface.
          Type[] ints = t.GetInterfaces();

          for (int i = 0; i < ints.Length; i++)
          {
            Type intf = ints[i];
            // Only interfaces derived from IRemoteObject count, not IRemoteObject itself; the
            // first match names the endpoint as "FullName.rem".
            if (intf != typeof(Draverix.Common.Data.IRemoteObject)
                && typeof(Draverix.Common.Data.IRemoteObject).IsAssignableFrom(intf))
            {
              // Register the found remote interface with the corresponding type.
              Debug.WriteLine("Remote Server Interface: " + intf.FullName);
              RemotingConfiguration.RegisterWellKnownServiceType(t, intf.FullName + ".rem",
                                                                 WellKnownObjectMode.SingleCall);
              break;
            }
          }
        }
      }

      // Propagate the BeforeCall event to remote code that may be called.
      ServerChannelSink.BeforeCall += new BeforeInterceptor(OnBeforeCallServerChannelSink);
    }

    /// <summary>
    /// If the call context contains an IOutOfBandParameters object, it takes ownership of it
    /// until the remote object is ready, then puts it back to serve the real remote object
    /// (i.e. the remote object that handles the BLL object.)
    /// </summary>
    /// <param name="methodCall"></param>
    private static void OnBeforeCallServerChannelSink(IMethodCallMessage methodCall)
    {
      // Duplicate the out-of-band parameters so the remote object that will use them can find them.
      IOutOfBandParameters parms =
        methodCall.LogicalCallContext.GetData("OutOfBandParameters") as IOutOfBandParameters;
      if (parms == null)
        return;

      // Moves the parameters from the logical call context into the local slot that the
      // parameterless constructor reads, so they are not passed on to further remote calls.
      methodCall.LogicalCallContext.FreeNamedDataSlot("OutOfBandParameters");
      CallContext.SetData("OutOfBandParameters", parms);
    }
    #endregion
  }
}
