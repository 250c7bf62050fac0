using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Remoting;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;
using Draverix.Common.Util;
using Draverix.SystemFrameworks;
using NullableTypes;
using Draverix.SystemFrameworks.Collections.Variance;

namespace Draverix.Common.Data
{

	/// <summary>
	/// A plain row holding an id and a version. Clone copies the fields shallowly.
	/// </summary>
	[Serializable]
	public class QueryRow: System.ICloneable
	{
		public NullableInt32 IdPK;
		public NullableInt32 Version;
		public QueryRow() { }
		 /// <summary>
		/// Creates a shallow copy of the object
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	/// <summary>
	/// Clasa de baz„ pentru obiectele reprezent‚nd entit‚˛ile de business.
	/// </summary>
	/// <remarks>
	/// Deriv‚nd aceast‚ clas‚ pentru entit‚˛ile de business specifice putem furniza
	/// membri specifici suplimentari, incluz‚nd metode de business care lucreaz‚ cu
	/// datele.
	/// <para>
	/// Implementarea de baz„ furnizeaz‚ urm‚torii membri:
	/// <list type="bullet">
	///		<item>
	///			<description>Manager</description>
	///		</item>
	///	</list>
	/// </para>
	/// Responsabilit‚˛ile acestei clase:
	/// <list type="table">
	///		<listheader>
	///			<term>Responsabilit‚˛ile generale</term>
	///			<description>Descrierea:</description>
	///		</listheader>
	///		<item>
	///			<term>Activitatea solicitat„ de cod</term>
	///			<description>
	///			Pentru a lucra cu datele:
	///				<list type="bullet">
	///					<item>
	///							<description>Void Get(int entityId)</description>
	///						</item>
	///						<item>
	///							<description>Void Save()</description>
	///						</item>
	///				</list>
	///			</description>
	///		</item>
	///		<item>
	///			<term>Ac˛iunile pe care le efectueaz„</term>
	///			<description>
	///				<list type="bullet">
	///					<item>
	///						<description>Verific„ sau seteaz„ maparea c‚tre Manager</description>
	///					</item>
	///				</list>
	///			</description>
	///		</item>
	///		<item>
	///			<term>Datele cu care lucreaz„</term>
	///			<description>Entity Manager</description>
	///		</item>
	///		<item>
	///			<term>Starea pe care o starea p‚streaz‚</term>
	///		</item>
	///		<item>
	///			<term>Descrierea</term>
	///			<description>Aceste responsabilităţi fac parte din Entity mapper</description>
	///		</item>
	///</list>
	/// </remarks>
	[Serializable]
	[XmlType(Namespace = "http://webservices.vendor.example/Entity/")]
	public abstract class Entity : IBindedEntity, IEntity, System.ICloneable, IClearable
	{
		
		#region Members

		/// <summary>
		/// The version reported by entities that do not override Version.
		/// </summary>
		public const int	 NoVersion = -1;

		/// <summary>
		/// Bit 0 of FlaggedFieldsMask is reserved for IdPK. Derived masks must keep their other
		/// field bits clear of it.
		/// </summary>
		private const ulong IdPKFieldMask = 1UL;

		[NonSerialized]
		private IEntityManager manager;

		/// <summary>
		/// Prin aceste metode se asigura OID-ul entitatii
		/// </summary>
		#region Metode OID

		/// <summary>
		/// Furnizeaza o lista formata din numele campurilor "Flagged" (campurile modificate).
		/// </summary>
		/// <returns></returns>
		public abstract string[] GetFlaggedFieldNames();
		#endregion

		/// <summary>
		/// Furnizeaza biti "Flagged" (biti modificati). SetareÅ bitilor prin setarea unei măşti
		/// </summary>
		protected abstract ulong FlaggedFieldsMask{get;set;}


		/// <summary>
		/// Furnizeaza valoarea "AllFieldsMask"
		/// </summary>
		protected abstract ulong AllFieldMask{get;}
		/// <summary>
		/// OID-ul: referinta in baza de date pentru inregistrarea curenta. 
		/// </summary>
		[XmlIgnore]
		public abstract NullableInt32 IdPK {get;set;}


		[XmlIgnore]
		public EntityMemberCollection AdditionalValues = new EntityMemberCollection();
		
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Derived types' IdPK and mask storage must be usable from here, because the int
		/// constructor below sets IdPK before derived constructors run.
		/// </summary>
		protected Entity(){}

		protected Entity(int entityId)
		{
			this.IdPK = entityId;
		}
		 
		#endregion

		#region Public Methods
		
		[XmlIgnore]
		public IEntityManager Manager
		{
			get
			{
				if (this.manager == null)
				{
					 // The manager is created lazily and bound to this instance. The field is
					 // NonSerialized, so a deserialized copy builds a new manager on first use.
					 this.manager = GetManager(this.GetType(), 0, this);
				}
				return this.manager;
			}
			set
			{
				this.manager = value;
			}
		}

		/// <summary>
		/// true if the entity has IdPK (assuming IdPK is greater than zero)
		/// </summary>
		public bool Existent
		{
			get
			{
				// A null IdPK counts as 0, so new and reset entities are not existent.
				return this.EntityId > 0;
			}
		}

		public QueryMetadata Metadata
		{
			get
			{
				return TypeCache.GetMetadata(this.GetType());
			}
		}

		public QueryMetadata TableMetadata
		{
			get
			{
				return this.Metadata;
			}
		}

		[XmlIgnore]
		public virtual NullableInt32 Version
		{
			get
			{
				return NoVersion;
			}
			set
			{
			}
		}

		public virtual bool HasVersion
		{
			get
			{
				return false;
			}
		}

		public virtual void Validate()
		{
		}


		public virtual bool HasIdentityPK
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Utilizare tehnica:
		/// Spune daca a fost facuta fetch-uire din baza de date, sau macar daca a fost facut
		/// Reset IdPK
		/// </summary>
		public bool IsPKSet
		{
			get
			{
				// True when the IdPK bit is flagged, which Refresh sets.
				return (FlaggedFieldsMask & IdPKFieldMask) != 0;
			}
			set
			{
				// Whatever value is assigned, the setter only clears the IdPK bit. It never sets
				// it.
				this.FlaggedFieldsMask &= ~IdPKFieldMask;
			}
		}

		/// <summary>
		/// salveaza (updateaza sau insereaza)
		/// </summary>
		/// <returns></returns>
		
		public DbEntityInfo Save()
		{
			// Validation and the pre-save hook run before the manager is contacted. If either
			// throws, nothing is saved and IdPK and Version stay unchanged.
			this.Validate();

			this.OnBeforeSave();

			DbEntityInfo entityInfo = this.Manager.Save(this);
			// The id and version returned by the manager are copied back, so a newly inserted
			// entity becomes Existent. If OnAfterSave throws, the save has already happened.
			this.IdPK = entityInfo.EntityId;
			this.Version = entityInfo.Version;

			this.OnAfterSave();

			return entityInfo;
		}

		protected virtual void OnAfterSave()
		{

		}

		protected virtual void OnBeforeSave()
		{

		}

		public void Delete()
		{
			// Refuses ids that are null, zero or negative before any manager call.
			this.CheckIdPK();
			this.Manager.Delete(this.IdPK.Value);
		}
		/// <summary>
		/// returneaza datele
		/// </summary>
		/// <param name="gridData"></param>
		/// <param name="customData"></param>
		/// <returns></returns>
		public GenericDataTable GetData(BrowseGridData gridData, ref object customData)
		{
			return this.Manager.GetData(gridData, ref customData);
		}


		/// <summary>
		/// refaceasa o entity cand se lucreaza pe o entity stearsa sau modificata de altcineva. Functie de apel pentru GetEntityByPk(IdPK)
		/// </summary>

		public void Refresh()
		{
			this.CheckIdPK();
			// Overwrites every instance field, including private ones, with the loaded copy. If
			// the manager returns null, Copy returns without changes but the mask below is still
			// reset.
			Copy(this.Manager.GetEntityByPK(this.IdPK.Value), this);
			// Only the IdPK bit stays flagged, so no other fields count as changed after a reload.
			this.FlaggedFieldsMask = IdPKFieldMask;
		}
		
		public void ResetIdPK()
		{
			this.IdPK = 0;
			// Zero id with a cleared bit makes the entity look new again. Existent becomes false.
			this.FlaggedFieldsMask &= ~IdPKFieldMask;
		}
		
		/// <summary>
		/// Creates a shallow copy of the object but without the IdPK. 
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			Entity clone = (Entity) this.MemberwiseClone();
			// Dropping the manager makes the clone build its own on first use instead of sharing
			// one bound to the original.
			clone.manager = null;
			clone.IdPK = 0;
			// Every field except IdPK is flagged, so saving the clone writes all values as a new
			// record. For example, AllFieldMask 0b1111 gives 0b1110.
			clone.FlaggedFieldsMask = this.AllFieldMask & ~IdPKFieldMask;
			// MemberwiseClone shares the AdditionalValues instance, so the clone gets its own
			// collection with the same values, and these flags stay off the original's.
			clone.AdditionalValues = new EntityMemberCollection();
			foreach (string key in this.AdditionalValues.Keys)
			{
				clone.AdditionalValues.Add(key, this.AdditionalValues[key]);
			}
			clone.AdditionalValues.SetFlaggedFields(true);
			return clone;
		}
	
		/// <summary>
		/// Returns the value of the specified property (as a string).
		/// You have to make this overridable if you expect to have Func Parameters sent as entity properties in the Report!
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public string GetPropertyByName(string propertyName)
		{
			// Returns null for a null value or a null INullable. Any failure, including a missing
			// property, is rethrown wrapped in ApplicationException.
			string retVal = null;
			try
			{
				// The lookup ignores case, so "name" finds Name. Two public properties differing
				// only by case make GetProperty throw, and that is wrapped too.
				PropertyInfo prop = this.GetType().GetProperty(propertyName,
					BindingFlags.Instance |BindingFlags.IgnoreCase|BindingFlags.Public);
				if (prop == null)
				{
					throw new ApplicationException("Property <" + propertyName + "> of entity (" + this.GetType().FullName + ") does not exist.");
				}

				object propVal = prop.GetValue(this, null);
				if (propVal != null)
				{
					if (propVal is INullable)
					{
						INullable nullable = (INullable) propVal;
						if (! nullable.IsNull)
						{
							retVal = nullable.ToString();
						}
					}
					else
					{
						retVal = propVal.ToString();
					}

				}
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Could not get the <" + propertyName + "> property of this entity (" + this.GetType().FullName + ").", ex);
			}
			return retVal;
		}

		public virtual string EntityDescription
		{
			get
			{
				return this.Metadata.TableName;
			}
		}

		/// <summary>
		/// Returns a string description of the specified entity instance (be it a local or a remoting instance).
		/// </summary>
		/// <returns></returns>
		[XmlIgnore]
		public virtual NullableString EntityName
		{
			get
			{
				return "- null -";
			}
			set
			{
				Debug.WriteLine("This entity does not implement the Name property. It must be overriden in the xBaseClass.");
			}
		}
		#endregion

		#region Public static methods

		

		/// <summary>
		/// Find and return an IEntityManager (that can be used to perform Data Access Layer operations).
		/// If the configuration directions exist, (it is a remoting IEntityManager), it creates a transparent proxy to the
		/// remote object, providing a RemotingProxy that will do the IOutOfBandParameter parameter pass magic.
		/// </summary>
		/// <param name="entityType"></param>
		/// <returns></returns>
		public static IEntityManager GetManager(Type entityType)
		{
			return GetManager(entityType, 0, null);
		}
		/// <summary>
		/// Find and return an IEntityManager (that can be used to perform Data Access Layer operations).
		/// If the configuration directions exist, (it is a remoting IEntityManager), it creates a transparent proxy to the
		/// remote object, providing a RemotingProxy that will do the IOutOfBandParameter parameter pass magic.
		/// </summary>
		/// <param name="entityType"></param>
		/// <param name="entityId"></param>
		/// <returns></returns>
		public static IEntityManager GetManager(Type entityType, int entityId)
		{
			return GetManager(entityType, entityId, null);
		}
		/// <summary>
		/// Find and return an IEntityManager (that can be used to perform Data Access Layer operations).
		/// If the configuration directions exist, (it is a remoting IEntityManager), it creates a transparent proxy to the
		/// remote object, providing a RemotingProxy that will do the IOutOfBandParameter parameter pass magic.
		/// </summary>
		/// <param name="entityType"></param>
		/// <param name="entityId"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public static IEntityManager GetManager(Type entityType, int entityId, Entity entity)
		{
			// The type must pass the cache check. After that, the manager is resolved by full type
			// name.
			TypeCache.CheckEntityType(entityType);
			return GetExternManager(entityType.FullName, entityId, entity);
		}

		/// <summary>
		/// Find and return an IEntityManager (that can be used to perform Data Access Layer operations).
		/// If the configuration directions exist, (it is a remoting IEntityManager), it creates a transparent proxy to the
		/// remote object, providing a RemotingProxy that will do the IOutOfBandParameter parameter pass magic.
		/// </summary>
		/// <param name="entityFullTypeName"></param>
		/// <returns></returns>
		public static IEntityManager GetExternManager(string entityFullTypeName)
		{
			return GetExternManager(entityFullTypeName, 0, null);
		}
		/// <summary>
		/// Find and return an IEntityManager (that can be used to perform Data Access Layer operations).
		/// If the configuration directions exist, (it is a remoting IEntityManager), it creates a transparent proxy to the
		/// remote object, providing a RemotingProxy that will do the IOutOfBandParameter parameter pass magic.
		/// </summary>
		/// <param name="entityFullTypeName"></param>
		/// <param name="entityId"></param>
		/// <returns></returns>
		public static IEntityManager GetExternManager(string entityFullTypeName, int entityId)
		{
			return GetExternManager(entityFullTypeName, entityId, null);
		}
		/// <summary>
		/// Find and return an IEntityManager (that can be used to perform Data Access Layer operations).
		/// If the configuration directions exist, (it is a remoting IEntityManager), it creates a transparent proxy to the
		/// remote object, providing a RemotingProxy that will do the IOutOfBandParameter parameter pass magic.
		/// </summary>
		/// <param name="entityFullTypeName"></param>
		/// <param name="entityId"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		public static IEntityManager GetExternManager(string entityFullTypeName, int entityId, Entity entity)
		{
			EntityInfo entityInfo = TypeCache.GetEntityInfo(entityFullTypeName);
			// If the manager interface was registered as a well-known client type, the remote path
			// is used. Otherwise the manager is created in this process.
			WellKnownClientTypeEntry wke = RemotingConfiguration.IsWellKnownClientType(entityInfo.IManagerType);
			if (wke == null)
			{
				// is not remoting => local client
				object[] managerConstructorParameters;

				// A positive id takes precedence over the entity. With neither, the parameterless
				// constructor is used, and ManagerType must have a constructor matching the
				// argument chosen.
				if (entityId > 0)
				{
					managerConstructorParameters = new object[] {entityId};
				}
				else if (entity != null)
				{
					managerConstructorParameters = new object[] {entity};
				}
				else
				{
					managerConstructorParameters = null;
				}

				MarshalByRefObject localManager = (MarshalByRefObject) Activator.CreateInstance(entityInfo.ManagerType, managerConstructorParameters);
				// we are going to use this only on client side, so if it is remoteable call GetObjRef here
				return (IEntityManager) InterceptionProxy.GetProxyIfNeeded(localManager, entityInfo.IManagerType);
			}
			else
			{
				IOutOfBandParameters outOfBandParams;
				// Same choice as the local path, but the id or entity travels as out-of-band
				// parameters through the proxy instead of through a constructor.
				if (entityId > 0)
				{
					outOfBandParams = new SimpleOutOfBandParameters(entityId);
				}
				else if (entity != null)
				{
					outOfBandParams = new EntityOutOfBandParameters(entity);
				}
				else
				{
					outOfBandParams = null;
				}

				Debug.WriteLine("Entity.GetManager: new RemotingProxy: " + wke.ObjectUrl);
				// Activator.GetObject only builds a client proxy and does not contact the server.
				// Connection errors appear on the first call.
				MarshalByRefObject remoteRealObject = (MarshalByRefObject) Activator.GetObject(wke.ObjectType, wke.ObjectUrl);
				return (IEntityManager) new RemotingProxy(remoteRealObject, entityInfo.IManagerType, outOfBandParams).GetTransparentProxy();
			}
		}


		/// <summary>
		/// Loads a specific entity from the database by it's PK.
		/// </summary>
		/// <param name="entityType"></param>
		/// <param name="entityId"></param>
		/// <returns></returns>
		public static Entity Get(Type entityType, int entityId)
		{
			return Entity.GetManager(entityType).GetEntityByPK(entityId);
		}

		/// <summary>
		/// Loads a specific entity from the database that matches the specified column value.
		/// The columnValue paremeter gets escaped (if it is a string type).
		/// </summary>
		/// <param name="entityType"></param>
		/// <param name="memberName">The member of the entity</param>
		/// <param name="columnValue">The column value that should be in the database</param>
		/// <returns></returns>
		public static Entity Get(Type entityType, string memberName, object columnValue)
		{
			return Get(entityType, memberName, columnValue, true);
		}

		/// <summary>
		/// Loads a specific entity from the database that matches the specified column value.
		/// The columnValue paremeter gets escaped (if it is a string type).
		/// </summary>
		/// <param name="entityType"></param>
		/// <param name="memberName">The member of the entity</param>
		/// <param name="columnValue">The column value that should be in the database</param>
		/// <param name="throwDALRecordNotFound">If true and there is no row matching the column criteria, 
		/// the method throws an exception of type DALRecordNotFoundException.</param>
		/// <returns></returns>
		public static Entity Get(Type entityType, string memberName, object columnValue, bool throwDALRecordNotFound)
		{
			return Entity.GetManager(entityType).GetEntityByColumnValue(memberName, columnValue, throwDALRecordNotFound);
		}

		/// <summary>
		/// Stergerea unei entitati
		/// </summary>
		/// <param name="entityType"></param>
		/// <param name="entityId"></param>
		public static void Delete(Type entityType, int entityId)
		{
			Entity.GetManager(entityType).Delete(entityId);
		}
		
		/// <summary>
		/// Returneaza o mulţime de Entity(inregistari tip obiect)
		/// </summary>
		/// <param name="entityType"></param>
		/// <returns></returns>
		public static GenericDataTable GetAllRows(Type entityType)
		{
			return Entity.GetManager(entityType).GetAllRows();
		}
		
		/// <summary>
		/// Returneaza datele de tip set de inregistrări (multe rânduri) qurefolosite pentru cautare, browsare(NULL) si view pe tabele intermediare
		/// </summary>
		/// <param name="entityType"></param>
		/// <param name="gridData"></param>
		/// <param name="customData"></param>
		/// <returns></returns>
		public static GenericDataTable GetData(Type entityType, BrowseGridData gridData, ref object customData)
		{
			return Entity.GetManager(entityType).GetData(gridData, ref customData);
		}
		
		#endregion
		
		#region Helper functions

		public static void RegisterRemoteClients()
		{
			RegisterRemoteClients(ApplicationConfiguration.AppSettings.GetValue("BusinessServerURL"));
		}

		/// <summary>
		/// Every interface deriving from IRemoteObject in the listed assemblies is registered at
		/// serverUrl + full name + ".rem". The URL must therefore end with a separator. Registering
		/// the same type twice makes remoting throw.
		/// </summary>
		public static void RegisterRemoteClients(string serverUrl)
		{
			// dynamic register
			System.Collections.Specialized.NameValueCollection assemblyList = ApplicationConfiguration.AppSettings.GetSection("CommonAssemblies");
			// A missing CommonAssemblies section gives null here and throws.
			foreach (string assemblyname in assemblyList.Keys)
			{
				Trace.WriteLine("CommonAssemblies: " + assemblyname);
				System.Reflection.Assembly ass = System.Reflection.Assembly.Load(assemblyname);
				foreach (Type iType in ass.GetTypes())
				{
					if (iType.IsInterface && typeof(IRemoteObject).IsAssignableFrom(iType))
					{
						Debug.WriteLine("Remote Client Interface: " + iType.FullName);
					RemotingConfiguration.RegisterWellKnownClientType(iType, serverUrl + iType.FullName + ".rem");
					}
				}
			}
		}

		/// <summary>
		/// Copies the data from the source object to the destionation object.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		private static void Copy(object source, object destination)
		{
			if (source == null) 
			{
				return;
			}
			if (source.GetType() != destination.GetType()) 
			{
				throw new ArgumentException("The objects to be copied must be of the same type.");
			}
			FieldInfo[] fields = source.GetType().GetFields( BindingFlags.Instance |BindingFlags.NonPublic|BindingFlags.Public);
			for (int i = 0; i < fields.Length; i++)
			{
				fields[i].SetValue(destination, fields[i].GetValue(source));
			}
		}

		private void CheckIdPK()
		{
			// A null id counts as 0 and is rejected together with non-positive ids.
			if (this.IdPK.ValueIfNullDefault <= 0)
			{
				throw new ArgumentException("The IdPK is not set.");
			}
		}

		void IClearable.Clear(object state)
		{
			// Drops the cached manager so the next Manager access creates a new one.
			this.manager = null;
		}


		#endregion
		
		#region Interface Methods
		[XmlIgnore]
		public int EntityId
		{
			get
			{
				return this.IdPK.ValueIfNullDefault;
			}
			set
			{
				this.IdPK = value;
			}
		}
		bool IBindedEntity.DisableBaseQueryFilter
		{
			get
			{
				return false;
			}
			set
			{
				
			}
		}

		void IBindedEntity.RefreshEntity()
		{
			this.Refresh();
		}

		object IEntity.GetData()
		{
			return this;
		}

		public List<string> GetFlaggedAdditionalFieldNames()
		{
			return AdditionalValues.GetFlaggedFieldNames();
		}

		[NonSerialized]
		PropertyInfo _dynamicPropertyIndexer = null;
		/// <summary>
		/// Caches the collection's indexer, found through DefaultMemberAttribute, so bindings can
		/// read and write additional values by name.
		/// </summary>
		private PropertyInfo GetDynamicPropertyIndexer()
		{
			if (this._dynamicPropertyIndexer == null)
			{
				object[] customAttributes = this.AdditionalValues.GetType().GetCustomAttributes(typeof(DefaultMemberAttribute), true);
				Debug.Assert(customAttributes != null && customAttributes.Length > 0 && customAttributes[0] is DefaultMemberAttribute, "Could not find the attribtute");
				this._dynamicPropertyIndexer = this.AdditionalValues.GetType().GetProperty(((DefaultMemberAttribute)customAttributes[0]).MemberName, BindingFlags.Instance |BindingFlags.Public |BindingFlags.NonPublic| BindingFlags.GetProperty | BindingFlags.SetProperty);
			}
			return this._dynamicPropertyIndexer;
		}

		BindTarget IBindedEntity.GetBindTarget(string name)
		{
			BindTarget bindTarget = new BindTarget();
			bindTarget.Metadata = this.Metadata.MemberDefinitions[name];
			bindTarget.Entity = this;
			// Lookup order is public field, then public property, then AdditionalValues. A name
			// that is both a property and an additional key binds to the additional value.
			bindTarget.Field = this.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public);
			if (bindTarget.Field == null)
			{
				bindTarget.Property = this.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
				if (bindTarget.Property == null && ! this.AdditionalValues.ContainsKey(name))
				{
					throw new ApplicationException(name + " nu e nici proprietate nici camp. Se incearca bind pe " + name);
				}

				if (this.AdditionalValues.ContainsKey(name))
				{
					// da eroare la lookup dupa nume pt NumeColoana_DisplayMember asta ca e schema 
					bindTarget.DynamicProperty = this.GetDynamicPropertyIndexer();
					// A null stored value has no type, so values set through it are not converted.
					bindTarget.DynamicTypeName = this.AdditionalValues[name] == null ? null : this.AdditionalValues[name].GetType().Name;
					bindTarget.Entity = this.AdditionalValues;
				}
			}
			return bindTarget;
		}

		QueryMetadata IBindedEntity.QueryMetadataEntity
		{
			get
			{
				return this.Metadata;
			}
		}

		#endregion
	}

	/// <summary>
	/// A string-keyed value store that records, per key, whether the value was set since the flags
	/// were last cleared.
	/// </summary>
	[Serializable]
	public class EntityMemberCollection:  IDictionary<string, object>
	{
		#region Inner classes
		//using our pair, we will memorize the flag and the value in our internalValues collection
		[Serializable]
		class Pair
		{
			public object Value;
			public bool Flag;

			public Pair(object Value, bool Flag)
			{
				this.Value = Value;
				this.Flag = Flag;
			}
		}
		#endregion

		Dictionary<string,Pair> internalValues = new Dictionary<string,Pair>();
		bool _hasFlaggedFields = false;
		/// <summary>
		/// sets or replaces the key with value, setting the flag for saving
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		private void SetValue(string key, object value)
		{
			// Values are compared by reference. Boxed value types never match, so assigning an
			// equal int still flags the key.
			if (this.internalValues.ContainsKey(key) && this.internalValues[key] != null && this.internalValues[key].Value == value)
			{
				return;
			}
			if (! this.internalValues.ContainsKey(key))
			{
				// A new key is added unflagged and then flagged just below, so setting it through
				// the indexer always marks it.
				this.Add(key, value);
			}
			Pair pair = this.internalValues[key];
			pair.Value = value;
			pair.Flag = true;
			this._hasFlaggedFields = true;
		}
		public bool HasFlaggedFields
		{
			get
			{
				return _hasFlaggedFields;
			}
		}
		internal void ClearFlaggedFields()
		{
			SetFlaggedFields(false);
		}
		internal void SetFlaggedFields(bool flagValue)
		{
			foreach (string key in this.internalValues.Keys)
			{
				Pair pair = this.internalValues[key];
				pair.Flag = flagValue;
			}
			// Clearing resets HasFlaggedFields, and setting true marks it even for an empty
			// collection.
			this._hasFlaggedFields = flagValue;
		}

		public List<string> GetFlaggedFieldNames()
		{
			List<string> extraFields = new List<string>();
			
			foreach (string key in this.internalValues.Keys)
			{
				Pair pair = this.internalValues[key];
				if (pair.Flag)
				{
					extraFields.Add(key);
				}
			}
			return extraFields;
		}

		public void Add(string key, object value)
		{
			 // Added values start unflagged. A duplicate key throws.
			 this.internalValues.Add(key, new Pair(value, false));
		}
		public void Add(object Obj)
		{
			
		}

		public bool ContainsKey(string key)
		{
			return this.internalValues.ContainsKey(key);
		}

		public ICollection<string> Keys
		{
			get
			{
				return this.internalValues.Keys;
			}
		}

		public bool Remove(string key)
		{
			return this.internalValues.Remove(key);
		}

		public bool TryGetValue(string key, out object value)
		{
			value = null;
			Pair pair;
			bool ret = this.internalValues.TryGetValue(key, out pair);
			// When the key is missing, value stays null and the method returns false.
			if (pair != null)
			{
				value = pair.Value;
			}
			return ret;
		}

		

		ICollection<object> IDictionary<string, object>.Values
		{
			get
			{
				// Values are exposed as Pair objects, not the stored values.
				return VarianceHelper.Convert<Pair, object>(this.internalValues.Values);
			}
		}

		public object this[string key]
		{
			get
			{
				return this.internalValues[key].Value;
			}
			set
			{
				this.SetValue(key, value);
			}
		}





		void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
		{
			this.internalValues.Add(item.Key, new Pair(item.Value, false));
		}

		void ICollection<KeyValuePair<string, object>>.Clear()
		{
			this.internalValues.Clear();
		}

		bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
		{
			return this.internalValues.ContainsKey(item.Key);
		}

		void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		public int Count
		{
			get { return this.internalValues.Count; }
		}

		bool ICollection<KeyValuePair<string, object>>.IsReadOnly
		{
			get { throw new NotImplementedException("The method or operation is not implemented."); }
		}

		bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
		{
			return this.internalValues.Remove(item.Key);
		}

		IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
		{
			throw new NotImplementedException("EntityMemberCollection.GetEnumerator");
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Non-generic enumeration yields only keys.
			return this.Keys.GetEnumerator();
		}
	}

	[Serializable]
	public struct DbEntityInfo
	{
		public int EntityId;
		public int Version;

		public DbEntityInfo(int entityId, int version)
		{
			this.EntityId	= entityId;
			this.Version	= version;
		}
	}
}
