/*
 * Resolves reflection handles for the standard entity, browse and validation methods once, and
 * maps method strings to operation rows loaded during type initialisation. GetCallDetails turns an
 * intercepted remoting call into a CallDetails: it names the call's interface and method, attaches
 * the alerts Alerter holds for that operation, and takes the entity id from out-of-band
 * parameters. It then caches the result in the logical call context, so later lookups for the same
 * call reuse it. The remaining helpers classify calls as queries, deletes or entity reads, and
 * extract the ids of the entities a save or delete touched.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using Draverix.BusinessRules.Alerts;
using Draverix.BusinessRules.Entities;
using Draverix.Common.Data;
using Draverix.Common.Util;
using Draverix.DataAccess.InterProj.Queries;
using Draverix.ERP.Common.BusinessFacade;
using Draverix.ERP.Common.BusinessFacade.General;
using Draverix.InterProj.Common.Data.Queries.Row;
using MethodInfo = System.Reflection.MethodInfo;

namespace Draverix.BusinessRules
{
	public sealed class Operations
	{
		/// <summary>
		/// Intercepted calls are matched against these handles by reference, and each handle is
		/// found by name and exact parameter types.
		/// </summary>
		public static readonly MethodInfo EntitySave;
		public static readonly MethodInfo EntityDelete;
		public static readonly MethodInfo EntityDeleteRows;
		public static readonly MethodInfo GetEntityByPK;
		public static readonly MethodInfo GetEntityByColumnValue;
		public static readonly MethodInfo EntityGetData;
		public static readonly MethodInfo EntityGetAllRows;
		public static readonly MethodInfo DeleteRows;
		public static readonly MethodInfo DeleteRowsCustomData;
		public static readonly MethodInfo Validate;
		public static readonly MethodInfo ValidateRows;

		/// <summary>
		/// Keyed by each row's Method string, which lookups rebuild as type name, a dot, then the
		/// method name.
		/// </summary>
		private static readonly Hashtable hashOperations;

		private Operations()
		{
		}

		static Operations()
		{
			EntitySave =
				typeof(IEntityManager).GetMethod("Save", new Type[] { typeof(Entity) });
			EntityDelete =
				typeof(IEntityManager).GetMethod("Delete", new Type[] { typeof(int) });
			EntityDeleteRows =
				typeof(IEntityManager).GetMethod("Delete",
				new Type[] { typeof(int[]), typeof(object) });

			GetEntityByPK =
				typeof(IEntityManager).GetMethod("GetEntityByPK",
				new Type[] { typeof(int) });

			GetEntityByColumnValue =
				typeof(IEntityManager).GetMethod("GetEntityByColumnValue",
				new Type[] { typeof(string), typeof(object), typeof(bool) });

			// Looked up by name alone, so this resolves only while IEntityManager declares a
			// single GetData.
			EntityGetData = typeof(IEntityManager).GetMethod("GetData");
			// The empty Type array selects the parameterless GetAllRows overload.
			EntityGetAllRows = typeof(IEntityManager).GetMethod("GetAllRows",
				new Type[] { });

			DeleteRows =
				typeof(IBrowseManager).GetMethod("DeleteRows",
				new Type[] { typeof(ArrayList) });

			DeleteRowsCustomData =
				typeof(IBrowseManager).GetMethod("DeleteRows",
				new Type[] { typeof(ArrayList), typeof(object) });

			Validate = typeof(IValidableDocument).GetMethod("Validate",
				new Type[] { typeof(int), typeof(int) });
			ValidateRows = typeof(IValidableDocument).GetMethod("Validate",
				new Type[] { typeof(Draverix.SystemFrameworks.Collections.IntArrayList),
							  typeof(Draverix.SystemFrameworks.Collections.IntArrayList) });

			// Created before LoadOperations fills it; Hashtable.Add throws on a duplicate Method,
			// which would fail the type initializer and make every later use of Operations throw.
			hashOperations = new Hashtable();
			LoadOperations();
		}

		private static void LoadOperations()
		{
			ArrayList operations = new POperationQuery().GetOperations();

			foreach (POperationMethodQueryRow operation in operations)
				hashOperations.Add(operation.Method, operation);
		}

		public static POperationMethodQueryRow GetOperationInfo(string objectTypeName,
			string methodName)
		{
			// For example, ("IEntityManager", "Save") looks up "IEntityManager.Save", and an
			// absent key gives null.
			string method = objectTypeName + "." + methodName;
			return (POperationMethodQueryRow)hashOperations[method];
		}

		public static int GetOperationId(string objectTypeName, string methodName)
		{
			POperationMethodQueryRow poperation =
				GetOperationInfo(objectTypeName, methodName);

			// 0 stands for "no operation registered"; callers test idOperation > 0.
			if (poperation == null)
				return 0;

			return poperation.IdOperation;
		}

		public static int GetOperationIdForAlerts(string objectTypeName, string methodName)
		{
			POperationMethodQueryRow poperation =
				GetOperationInfo(objectTypeName, methodName);

			// Operations not flagged ForAlerts also yield 0, so no alerts get attached to their
			// calls.
			if (poperation == null || !poperation.ForAlerts)
				return 0;

			return poperation.IdOperation;
		}

		public static CallDetails GetCallDetails(IMethodCallMessage method)
		{
			return GetCallDetails(method, null);
		}

		public static CallDetails GetCallDetails(IMethodCallMessage method,
			Type serverType)
		{
			// A call already described on this logical call context is returned as is, without
			// resolving anything again.
			CallDetails callDetails =
				(CallDetails)method.LogicalCallContext.GetData("CallDetailsKey");

			if (callDetails != null)
			{
				// The only accepted name mismatch is a Save whose cached details were already
				// renamed to Modify or Add.
				System.Diagnostics.Debug.Assert(
					callDetails.MethodName == method.MethodName ||
					(method.MethodName == "Save" &&
					(callDetails.MethodName == "Modify" || callDetails.MethodName == "Add")));
				return callDetails;
			}

			callDetails = new CallDetails();
			// Without an explicit server type, the type is resolved from the call's URI.
			callDetails.ServerType = serverType == null ?
				RemotingServices.GetServerTypeForUri(method.Uri) :
				serverType;

			if (callDetails.ServerType.
				IsSubclassOf(typeof(Draverix.BusinessRules.Entities.EntityBR)))
			{
				callDetails.InterfaceName =
					EntityInfo.GetInterfaceName(callDetails.ServerType.Name);
				// Save is split by the entity's id: EntityId 42 gives "Modify", while 0 or less
				// gives "Add", so each maps to its own operation entry.
				if (GetInterfaceMethod(method) == EntitySave)
					callDetails.MethodName =
						((Entity)method.InArgs[0]).EntityId > 0 ?
						"Modify" : "Add";
				else
					callDetails.MethodName = method.MethodName;
			}
			else
			{
				// Other servers take the URI without its first character and prefix "I": "/Orders"
				// gives "IOrders".
				callDetails.InterfaceName = "I" +
					method.Uri.Substring(1, method.Uri.Length - 1);
				callDetails.MethodName = method.MethodName;
			}

			// Alerts are looked up only after Alerter.Initialize has run; GetAlerts returns null
			// for an operation that has no alerts.
			if (Alerter.Enabled)
			{
				int idOperation = GetOperationIdForAlerts(callDetails.InterfaceName,
					callDetails.MethodName);

				if (idOperation > 0)
				{
					callDetails.Alerts = Alerter.GetAlerts(idOperation);
				}
			}

			// Obtinem EntityId-ul 
			IOutOfBandParameters outOfBandParameters =
				method.LogicalCallContext.GetData("OutOfBandParameters") as
				IOutOfBandParameters;

			// Every out-of-band parameter object supplies EntityId, but only the entity variant
			// supplies the Entity itself.
			if (null != outOfBandParameters)
			{
				callDetails.EntityId = outOfBandParameters.EntityId;
				IEntityOutOfBandParameters entityOutOfBandParameters =
					outOfBandParameters as IEntityOutOfBandParameters;

				if (null != entityOutOfBandParameters)
				{
					callDetails.Entity = entityOutOfBandParameters.Entity;
				}
			}

			// Stored under the same key read above, so the next GetCallDetails on this call
			// context returns this object.
			method.LogicalCallContext.SetData("CallDetailsKey", callDetails);

			return callDetails;
		}

		public static bool IsAQuery(string type, string methodName)
		{
			// Browse-manager calls, and names starting with Get, get_, Has or Is, count as queries
			// unless the name contains GetData: "GetRows" counts, "GetDataSet" does not.
			return (type == "IInternalBrowseManager" ||
				methodName.StartsWith("Get") ||
				methodName.StartsWith("get_") ||
				methodName.StartsWith("Has") ||
				methodName.StartsWith("Is")) &&
				methodName.IndexOf("GetData") == -1;
		}

		public static object[] GetEntityIds(IMethodCallMessage methodCall,
			IMethodReturnMessage methodReturn)
		{
			MethodBase methodBase = GetInterfaceMethod(methodCall);
			if (methodBase == EntitySave)
			{
				// A failed Save has no return value to read an id from, so it yields no ids.
				if (methodReturn.Exception != null)
					return new object[] { };

				return new object[] { ((DbEntityInfo)methodReturn.ReturnValue).EntityId };
			}

			if (methodBase == EntityDelete)
				return new object[] { ((int)methodCall.GetInArg(0)) };

			// The int[] is copied into an object[], boxing each id.
			if (methodBase == EntityDeleteRows)
				return GetObjects((int[])methodCall.GetInArg(0));

			// Any other method yields an empty array after a debug trace.
			System.Diagnostics.Debug.WriteLine("GetEntityIds. There is an alert for a " +
				"non standard method. " + methodCall.MethodBase);

			return new object[] { };
		}

		/// <summary>
		/// The method of the interface that the call names. On the server, Mono gives a remote call
		/// the server type's method that implements it, where .NET gives the interface's method.
		/// </summary>
		private static MethodBase GetInterfaceMethod(IMethodCallMessage methodCall)
		{
			MethodBase method = methodCall.MethodBase;
			Type interfaceType = Type.GetType(methodCall.TypeName);
			// Nothing is mapped when the type name doesn't resolve to an interface, or when the
			// call already carries the interface method.
			if (interfaceType == null || !interfaceType.IsInterface || method.DeclaringType.IsInterface)
				return method;

			InterfaceMapping map = method.DeclaringType.GetInterfaceMap(interfaceType);
			// The implementing method's position in TargetMethods gives its interface method at
			// the same index in InterfaceMethods, and a miss keeps the original method.
			int index = Array.IndexOf(map.TargetMethods, method);
			return index < 0 ? method : map.InterfaceMethods[index];
		}

		private static object[] GetObjects(ICollection collection)
		{
			object[] objects = new object[collection.Count];
			collection.CopyTo(objects, 0);

			return objects;
		}

		public static bool IsDelete(IMethodCallMessage methodCall)
		{
			// Compared against MethodBase directly, without GetInterfaceMethod, so only calls
			// whose MethodBase is the interface method itself match.
			return methodCall.MethodBase == DeleteRows ||
				methodCall.MethodBase == DeleteRowsCustomData ||
				methodCall.MethodBase == EntityDelete ||
				methodCall.MethodBase == EntityDeleteRows;
		}

		public static bool IsEntityQuery(IMethodCallMessage methodCall)
		{
			// Like IsDelete, this matches by reference against the four entity read handles.
			return methodCall.MethodBase == EntityGetData ||
				methodCall.MethodBase == GetEntityByPK ||
				methodCall.MethodBase == GetEntityByColumnValue ||
				methodCall.MethodBase == EntityGetAllRows;
		}
	}
}
