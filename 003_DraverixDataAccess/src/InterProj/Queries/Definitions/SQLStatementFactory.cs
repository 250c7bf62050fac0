/*
 * Maps an abstract statement type to an instance of its SQL Server subclass, found by naming
 * convention among the executing assembly's types, and caches one instance per type name. The
 * static constructor indexes every type by name before any lookup. GetSelectStatement checks the
 * configured provider, GetSQLServerStatement consults the cache, and InternalGetSQLServerStatement
 * builds the subclass name and creates the object. Only SqlServer is handled; any other provider
 * raises DALProviderNotImplementedException.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Collections;

using Draverix.SystemFrameworks.ApplicationConfiguration;
using Draverix.SystemFrameworks.Exceptions.DAL;
using Draverix.SystemFrameworks.Definitions;
using Draverix.SystemFrameworks.ErrorManagement;


namespace Draverix.DataAccess.InterProj.Queries.Definitions
{
	/// <summary>
	/// Summary description for SQLStatementFactory.
	/// </summary>
	public class SQLStatementFactory
	{
		/// <summary>
		/// Type.ToString() name to Type for every type in the executing assembly; filled once in
		/// the static constructor and only read afterwards.
		/// </summary>
		static private SortedList typesOfCurrentAssembly;
		/// <summary>
		/// Type name to created statement object, shared by all callers.
		/// </summary>
		static private Hashtable statementsCache;

		private SQLStatementFactory()
		{
		}
		static SQLStatementFactory()
		{
			statementsCache = new Hashtable();
			typesOfCurrentAssembly = new SortedList();
			Assembly currentAssembly = Assembly.GetExecutingAssembly();
			foreach (Type type in currentAssembly.GetTypes())
			{
				typesOfCurrentAssembly.Add(type.ToString(), type);
			}
		}

		static private SortedList GetTypesOfCurrentAssembly()
		{
			Debug.Assert(typesOfCurrentAssembly != null, "No types loaded");
			return typesOfCurrentAssembly;
		}
		static public Object GetSelectStatement(Type typeOfSelect)
		{
			ProviderType providerType = 
				AppSettings.DbSettings.ProviderType;

			switch (providerType)
			{
				case ProviderType.SqlServer:
					return GetSQLServerStatement(typeOfSelect);
				default:
					throw new DALProviderNotImplementedException();
			}
		}
		static private Object GetSQLServerStatement(Type typeOfSelect)
		{
			String typeName = typeOfSelect.ToString();
			
			// The first check runs without the lock. On a miss a new object is built, and if
			// another thread cached one meanwhile, this call still returns its own instance.
			if (statementsCache.ContainsKey(typeName))
				return statementsCache[typeName];

			Object statementObject = InternalGetSQLServerStatement(typeOfSelect);
			lock(statementsCache)
			{
				if (!statementsCache.ContainsKey(typeName))
				{
					statementsCache.Add(typeName, statementObject);
				}
			}
			return statementObject;			
		}
		static private Object InternalGetSQLServerStatement(Type typeOfSelect)
		{
			#region Initialization
			SortedList typesOfCurrentAssembly = SQLStatementFactory.GetTypesOfCurrentAssembly();
			String typeName = typeOfSelect.ToString();
			Object statementObject = null;
			#endregion

			if (typesOfCurrentAssembly.ContainsKey(typeName))
			{
				// For Draverix.DataAccess.InterProj.Queries.Definitions.AlertaInstantaSQLStatement
				// the names below give
				// Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer.AlertaInstantaSQLStatementSQLServer.
				int lastIndexOfDot = typeName.LastIndexOf(".");

				Debug.Assert(lastIndexOfDot != -1, 
					"Invalid type format " + typeName);

				String namespaceName = typeName.Substring(0, lastIndexOfDot);
				String className = 
					typeName.Substring(lastIndexOfDot + 1, typeName.Length - lastIndexOfDot - 1);
				String assemblyNamespaceName = 
					namespaceName + ".SQLServer";
				String assemblyClassName = 
					className + "SQLServer";
				String assemblyTypeName = 
					assemblyNamespaceName + "." + assemblyClassName;

				// With no matching subclass in the assembly, the requested type itself is
				// instantiated.
				Type assemblyTypeOfSelect = typeOfSelect;

				if (typesOfCurrentAssembly.ContainsKey(assemblyTypeName))
				{
					assemblyTypeOfSelect = (Type) typesOfCurrentAssembly[assemblyTypeName];
				}

				statementObject = 
					Assembly.GetExecutingAssembly().CreateInstance(assemblyTypeOfSelect.ToString());
			}

			// Null here means the requested type is not in this assembly, or CreateInstance found
			// no type by that name.
			if (statementObject == null)
			{
				throw new ArgumentException("Can't create type " + typeName);
			}

			return statementObject;
		}
	}
}
