/*
 * Created once by the static constructor, the singleton reads each configured entry as a pair of
 * type names: a service type and a provider type. It resolves both names, instantiates the
 * provider through its parameterless constructor and stores it under the service type. Any
 * unresolvable name, wrong provider type or duplicate throws. GetService<T> looks up T and
 * delegates creation to the stored provider.
 */
using System;
using System.Collections.Generic;


namespace Draverix.Common.Data
{
    /// <summary>
    /// Process-wide registry that maps a service interface type to the provider that creates it,
    /// filled once from the "DraverixServiceProvider" configuration section.
    /// </summary>
    public class ServiceProvider
    {
        private Dictionary<Type, ITNIServiceProvider> serviceCache;
        private static ServiceProvider instance;

        public static ServiceProvider Instance
        {
            get { return instance; }
        }

        static ServiceProvider()
        {
            // Because the build runs in the static constructor, a bad configuration surfaces as
            // TypeInitializationException on first use, and ServiceProvider stays unusable
            // afterwards.
            instance = new ServiceProvider();
        }

        private ServiceProvider()
        {
            serviceCache = new Dictionary<Type, ITNIServiceProvider>();

            ServiceProviderSectionHandler section = ServiceProviderSectionHandler.GetSection("DraverixServiceProvider");
            // No section means an empty registry, in which GetService returns null for every type.
            if (null != section)
            {
                Type serviceType;
                Type serviceProviderType;
                ITNIServiceProvider serviceProvider;
                foreach (ServiceImplementation implementation in section.Services)
                {
                    // Type.GetType resolves types outside this assembly and mscorlib only when
                    // given assembly-qualified names; an unresolved name returns null and is
                    // reported below.
                    serviceType = Type.GetType(implementation.ServiceType);
                    serviceProviderType = Type.GetType(implementation.ServiceTypeProvider);
                    if (null == serviceType)
                    {
                        throw new ApplicationException(string.Format("Type \"{0}\" cannot be loaded!", implementation.ServiceType));
                    }
                    if (null == serviceProviderType)
                    {
                        throw new ApplicationException(string.Format("Type \"{0}\" cannot be loaded!", implementation.ServiceTypeProvider));
                    }
                    // Activator needs a public parameterless constructor; as turns a type that
                    // does not implement the interface into null for the check below.
                    serviceProvider = Activator.CreateInstance(serviceProviderType) as ITNIServiceProvider;
                    if (null == serviceProvider)
                    {
                        throw new ApplicationException(string.Format("Type \"{0}\" does not implement \"{1}\".", serviceProviderType.FullName, typeof(ITNIServiceProvider).FullName));
                    }
                    // The configuration collection keys on the name string, but two differently
                    // written names can resolve to the same Type, which this catches.
                    if (serviceCache.ContainsKey(serviceType))
                    {
                        throw new ApplicationException(string.Format("Type \"{0}\" is allready implemented by \"{1}\". You tried to implement it with \"{2}\".", serviceType.FullName, serviceCache[serviceType].GetType().FullName, serviceProviderType.FullName));
                    }
                    serviceCache.Add(serviceType, serviceProvider);
                }
            }
        }

        public T GetService<T>() where T : class
        {
            Type t = typeof(T);
            // An unregistered T yields null, not an exception.
            if (!serviceCache.ContainsKey(t))
            {
                return null;
            }
            return serviceCache[t].GetService<T>();
        }
    }
}
