/*
 * Finds the types that belong to an entity by naming convention and caches them. The full type
 * name is split into a project name, taken from the second dot-separated segment, and an entity
 * name, taken from the last segment. Those two parts are placed into fixed namespace and assembly
 * patterns to name the query, manager, manager-interface and metadata types. TypeCache keeps one
 * EntityInfo per full name in a static Hashtable, and each EntityInfo loads each type on first use
 * under a lock and then keeps it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using Draverix.Common.Data;

namespace Draverix.Common.Util
{
	public sealed class TypeCache
	{
		private TypeCache() {}
		
		/// <summary>
		/// Creates a new query object on each call through Activator, so the query type needs a
		/// public parameterless constructor; only the type lookup is cached.
		/// </summary>
		public static object GetQuery(string entityFullTypeName)
		{
			return Activator.CreateInstance(GetEntityInfo(entityFullTypeName).QueryType);
		}
		public static object GetQuery(Type entityType)
		{
			return GetQuery(entityType.FullName);
		}
		public static QueryMetadata GetMetadata(string entityFullTypeName)
		{
			return GetEntityInfo(entityFullTypeName).Metadata;
		}
		public static QueryMetadata GetMetadata(Type entityType)
		{
			return GetMetadata(entityType.FullName);
		}
		/// <summary>
		/// Reads without a lock and locks only on a miss. Inside the lock it looks again, so two
		/// threads that both missed do not both call Add, which Hashtable would reject as a
		/// duplicate key.
		/// </summary>
		public static EntityInfo GetEntityInfo(string entityFullTypeName)
		{
			EntityInfo retValue = (EntityInfo) entityInfos[entityFullTypeName];
			if (retValue == null)
			{
				lock(entityInfos.SyncRoot)
				{
					retValue = (EntityInfo) entityInfos[entityFullTypeName];
					if (retValue == null)
					{
						retValue = new EntityInfo(entityFullTypeName);
						entityInfos.Add(entityFullTypeName, retValue);
					}
				}
			}
			return retValue;
		}
		public static EntityInfo GetEntityInfo(Type entityType)
		{
			CheckEntityType(entityType);
			return GetEntityInfo(entityType.FullName);
		}
		/// <summary>
		/// Because of the Conditional attribute, calls are compiled out of callers built without
		/// the DEBUG symbol.
		/// </summary>
		[Conditional("DEBUG")]
		public static void CheckEntityType(Type entityType)
		{
			if (!typeof(Entity).IsAssignableFrom(entityType))
			{
				throw new ArgumentException("You must pass the type of the simple entity. Invalid type: " + entityType.FullName);
			}
		}
		/// <summary>
		/// Keyed by full entity type name. Nothing here removes entries, so each EntityInfo and its
		/// loaded types stay for the life of the process.
		/// </summary>
		private static Hashtable entityInfos = new Hashtable();
	}
	/// <summary>
	/// Each lazy property checks its field, locks the instance and checks again, so a type is
	/// loaded once. A failed load stores nothing and throws again on the next read.
	/// </summary>
	public sealed class EntityInfo
	{
		private Type queryType;
		private Type managerType;
		private Type iManagerType;
		private QueryMetadata metadata;
		private readonly string projectName;
		private readonly string entityName;
		public EntityInfo(string projectName, string entityName)
		{
			this.projectName = projectName;
			this.entityName = entityName;
		}
		public EntityInfo(string entityFullTypeName)
		{
			ParseEntityTypeName(entityFullTypeName, out projectName, out entityName);
		}
		public QueryMetadata Metadata
		{
			get
			{
				if (metadata == null)
				{
					lock(this)
					{
						if (metadata == null )
						{
							// For project 'Sales' and entity 'Order' this is
							// 'Draverix.Sales.Common.Data.Metadata.OrderMetadata,
							// Draverix.Sales.Common'.
							string metadataTypeName = "Draverix." + projectName + ".Common.Data.Metadata." + entityName + "Metadata, " + "Draverix." + projectName + ".Common";
							metadata = QueryMetadata.GetInstance(GetType(metadataTypeName));
						}
					}
				}
				return metadata;
			}
		}
		public Type IManagerType
		{
			get 
			{
				if (iManagerType == null)
				{
					lock (this)
					{
						if (iManagerType == null)
						{
							iManagerType = GetType(IManagerTypeAssemblyQualifiedName);
						}
					}
				}
				return iManagerType; 
			}
		}
		public string IManagerTypeFullName
		{
			get { return GetInterfaceFullName(this); }
		}
		public string IManagerTypeAssemblyQualifiedName
		{
			get { return GetInterfaceAssemblyQualifiedName(this); }
		}
		public Type QueryType
		{
			get 
			{
				if (queryType == null)
				{
					lock (this)
					{
						if (queryType == null)
						{
							queryType = GetQueryType(projectName, entityName);
						}
					}
				}
				return queryType; 
			}
		}
		public Type ManagerType
		{
			get 
			{
				if (managerType == null)
				{
					lock(this)
					{
						if (managerType == null)
						{
							string managerTypeName = "Draverix." + projectName + ".BusinessRules.Entities." + entityName + "BR, " + "Draverix." + projectName + ".BusinessRules";
							managerType = GetType(managerTypeName);
						}
					}
				}
				return managerType;
			} 
		}
		public static Type GetEntityType(string entityTypeName)
		{
			string projectName;
			string entityName;
			string typeName;
			
			ParseEntityTypeName(entityTypeName, out projectName, out entityName);

			typeName = entityTypeName + ", " + "Draverix." + projectName + ".Common";
			return GetType(typeName);
		}
		public static Type GetBrowseType(string brFullTypeName)
		{
			string projectName;
			string brName;
			string typeName;
			
			ParseEntityTypeName(brFullTypeName, out projectName, out brName);

			// Uses projectName without the 'Draverix.' prefix and keeps brName whole:
			// 'Draverix.Sales.BusinessRules.Entities.OrderBR' gives
			// 'SalesWeb.Entities.ListOrderBR, SalesWeb'.
			typeName = projectName + "Web.Entities.List" + brName + ", " + projectName + "Web";
			return GetType(typeName);
		}
		public static Type GetDetailType(string brFullTypeName)
		{
			string projectName;
			string brName;
			string typeName;
			
			ParseEntityTypeName(brFullTypeName, out projectName, out brName);

			typeName = projectName + "Web.Entities.Detail" + brName + ", " + projectName + "Web";
			return GetType(typeName);
		}
		
		/// <summary>
		/// Drops the last two characters and wraps the rest, so 'OrderBR' gives 'IOrderManager'.
		/// </summary>
		public static string GetInterfaceName(string brClassName)
		{
			return "I" + brClassName.Substring(0, brClassName.Length-2) + "Manager";
		}
		public static string GetInterfaceFullName(EntityInfo entityInfo)
		{
			return "Draverix." + entityInfo.projectName + ".Common.Data.I" + entityInfo.entityName + "Manager";
		}
		public static string GetInterfaceAssemblyQualifiedName(EntityInfo entityInfo)
		{
			return "Draverix." + entityInfo.projectName + ".Common.Data.I" + entityInfo.entityName + "Manager, " + "Draverix." + entityInfo.projectName + ".Common";
		}
		public static string GetEntityFullTypeName(string projectName, string entityName)
		{
			return "Draverix." + projectName + ".Common.Data." + entityName;
		}
		
		public static Type GetQueryType(string brFullTypeName)
		{
			string projectName;
			string brName;

			ParseEntityTypeName(brFullTypeName, out projectName, out brName);
			// Strips the last two characters of the parsed name before building the query type
			// name, so 'OrderBR' looks up 'OrderQuery'.
			return GetQueryType(projectName, brName.Substring(0, brName.Length-2));
		}
		private static Type GetQueryType(string projectName, string entityName)
		{
			string queryTypeName = "Draverix." + projectName + ".DataAccess.Queries." + entityName + "Query, " + "Draverix." + projectName + ".DataAccess";
			return GetType(queryTypeName);
		}

		public static Type GetType(string fullTypeName)
		{
			// This overload returns null instead of throwing when the type is not found, so the
			// null check turns that into an ApplicationException.
			Type type = System.Type.GetType(fullTypeName);
			if (type == null)
			{
				throw new ApplicationException("Cannot find the type " + fullTypeName);
			}
			return type;
		}

		public static void ParseBRTypeName(string brFullTypeName, out string projectName, out string entityName)
		{
			ParseEntityTypeName(brFullTypeName, out projectName, out entityName);
			entityName = entityName.Substring(0, entityName.Length - 2); // remove the "BR"
		}
		public static void ParseInterfaceTypeName(string interfaceFullTypeName, out string projectName, out string entityName)
		{
			ParseEntityTypeName(interfaceFullTypeName, out projectName, out entityName);
			// Drops one leading and seven trailing characters: 'IOrderManager' has 13 characters,
			// so Substring(1, 5) gives 'Order'.
			entityName = entityName.Substring(1, entityName.Length-1-7);// remove the "I/Manager"
		}

		/// <summary>
		/// Needs at least two dots. 'Draverix.Sales.Common.Data.Order' gives project 'Sales', the
		/// text between the first and second dots, and entity 'Order', the text after the last dot.
		/// With only one dot the second IndexOf returns -1 and Substring throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static void ParseEntityTypeName(string entityFullTypeName, out string projectName, out string entityName)
		{
			int projectNameStart = entityFullTypeName.IndexOf(Type.Delimiter) + 1;
			int projectNameEnd = entityFullTypeName.IndexOf(Type.Delimiter, projectNameStart + 1);
			projectName = entityFullTypeName.Substring(projectNameStart, projectNameEnd - projectNameStart);

			int lastIndex = entityFullTypeName.LastIndexOf(Type.Delimiter, entityFullTypeName.Length-1)  + 1;
			entityName = entityFullTypeName.Substring(lastIndex, entityFullTypeName.Length - lastIndex);
		}
	}
}
