/*
 * Registers remoting client types and hands out proxies for them. InitTypeCache, or
 * InitTypeCacheOld when no CommonAsm section exists, loads assemblies and registers every type
 * whose full name contains "BusinessFacade" as a well-known client type. Each type gets an HTTP
 * URL built from RemoteServerName and RemoteServerPort. The cache is then filled from every
 * registered client type. GetObject and WellKnownTypes run that initialization on first use, so
 * the server name and port must be set before either is first called. All of this state is static
 * and shared across the AppDomain.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.Remoting;
using System.Diagnostics;

namespace Draverix.SystemFrameworks.Remoting
{
	public class RemotingCreatorHelper
	{
		/// <summary>
		/// Set to true once a registration pass has built the table.
		/// </summary>
		static bool isInitialized;

		/// <summary>
		/// Maps each registered Type to its WellKnownClientTypeEntry; each initialization pass
		/// replaces it with a new Hashtable.
		/// </summary>
		static IDictionary wellKnownTypes;

		public static IDictionary WellKnownTypes
		{
			get
			{
				if (!isInitialized)
					InitTypeCache();
				return wellKnownTypes;
			}
		}
		private static string remoteServerName;

		public static string RemoteServerName
		{
			set
			{
				RemotingCreatorHelper.remoteServerName = value;
			}
			get
			{
				return RemotingCreatorHelper.remoteServerName;
			}
		}


		private static int remoteServerPort;

		public static int RemoteServerPort
		{
			set
			{
				RemotingCreatorHelper.remoteServerPort = value;
			}
			get
			{
				return RemotingCreatorHelper.remoteServerPort;
			}
		}

		

		private void CheckParameters()
		{
			
		}

		/// <summary>
		/// Constructand returns a corresponding proxy for a given server type
		/// </summary>
		/// <param name="type">Type of server object for which we want a proxy</param>
		/// <returns>Appropriate proxy</returns>
		public static object GetObject(Type type)
		{
			if (!isInitialized)
				InitTypeCache();
            // The Hashtable indexer yields null for an unregistered type, and the next check turns
            // that into a RemotingException.
            WellKnownClientTypeEntry objEntry = (WellKnownClientTypeEntry)wellKnownTypes[type];
            
			if (objEntry == null) {
				throw new RemotingException("Type not found " + type.ToString());
				}
		    // Activator.GetObject creates a proxy for the entry's URL without contacting the
		    // server, so connection failures surface on the first call made through it.
		    return Activator.GetObject(objEntry.ObjectType, objEntry.ObjectUrl);
		}

        
		
			public static void InitTypeCacheOld()
			{
            int i;
            Assembly asm = Assembly.LoadFrom("Draverix.ERP.Common.dll");
            Type[] types = asm.GetTypes();
            // ToString gives the full type name, so a type qualifies when either its namespace or
            // its name contains "BusinessFacade".
            for (i=0;i<types.GetLength(0);i++)
                if (types[i].ToString().IndexOf("BusinessFacade") != -1)
                {
                    RemotingConfiguration.RegisterWellKnownClientType(types[i], string.Format("http://{0}:{1}/{2}", 
					    RemoteServerName, 
					    RemoteServerPort, 
					    types[i].Name.Substring(1)));
                    Trace.WriteLine(string.Format("Register client {0} on url {1}", types[i], types[i].Name.Substring(1)));
                }

            isInitialized = true;
						wellKnownTypes = new Hashtable();

						// see all registered proxies created by the factory. 
						WellKnownClientTypeEntry entry;
			
						// This lists all client types registered in the AppDomain, not only the
						// ones just added; Hashtable.Add throws on a duplicate key.
						WellKnownClientTypeEntry[] registeredClients = RemotingConfiguration.GetRegisteredWellKnownClientTypes();
						foreach (WellKnownClientTypeEntry wellKnownClientType in registeredClients) 
						{
							entry = wellKnownClientType;
							if (entry.ObjectType == null) 
							{
								throw new RemotingException("A configured type could not be found. Please check spelling");
							}
							wellKnownTypes.Add(entry.ObjectType, entry);
						}
		}

        public static void InitTypeCache()
        {
            // Without a CommonAsm section the fixed Draverix.ERP.Common.dll is scanned; otherwise
            // each assembly path listed there is scanned.
            if (!ApplicationConfiguration.AppSettings.HasSection("CommonAsm"))
                InitTypeCacheOld();
            else
            {
                NameValueCollection settings = ApplicationConfiguration.AppSettings.GetSection("CommonAsm");
                foreach (string key in settings.Keys)
                {
                    // Each setting value is an assembly path; the keys are used only to look up
                    // those values.
                    Assembly asm = Assembly.LoadFrom(settings[key]);
                    Type[] types = asm.GetTypes();
                    for (int i = 0; i < types.GetLength(0); i++)
                        if (types[i].ToString().IndexOf("BusinessFacade") != -1)
                        {
                            RemotingConfiguration.RegisterWellKnownClientType(types[i], string.Format("http://{0}:{1}/{2}",
                                RemoteServerName,
                                RemoteServerPort,
                                types[i].Name.Substring(1)));
                            Trace.WriteLine(string.Format("Register client {0} on url {1}", types[i], types[i].Name.Substring(1)));
                        }

                    // The table is rebuilt after every assembly from all registrations so far, so
                    // after the last key it holds the types of every listed assembly. If the
                    // section has no keys, nothing runs and isInitialized stays false.
                    isInitialized = true;
                    wellKnownTypes = new Hashtable();

                    // see all registered proxies created by the factory. 

                    foreach (WellKnownClientTypeEntry wellKnownClientType in RemotingConfiguration.GetRegisteredWellKnownClientTypes())
                    {
                        if (wellKnownClientType.ObjectType == null)
                        {
                            throw new RemotingException("A configured type could not be found. Please check spelling");
                        }
                        wellKnownTypes.Add(
                            wellKnownClientType.ObjectType, wellKnownClientType);
                    }
                }
            }
        }
    }
}
