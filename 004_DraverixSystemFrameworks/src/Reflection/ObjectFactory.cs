using System;
using System.Reflection;
using System.Runtime.Remoting;

namespace Draverix.SystemFrameworks.Reflection
{
    /// <summary>
    /// Clasa de folos general care permite crearea de obiecte generice la runtime
    /// 
    /// Implementeaza metodele:
    /// CreateObject(Type typeOfObject)
    /// CreateObject(Type typeOfObject, object Param)
    /// CreateObjectArray(Type typeOfObject)
    /// CreateObject(string assemblyName, string objectName)
    /// CreateObject(string assemblyName, string objectName, object Param)
    /// CreateObject(string assemblyName, string objectName, object Param, bool loadAssembly)
    /// </summary>
    public class ObjectFactory
    {
        /// <summary>
        /// Metoda care creeaza un nou obiect
        /// </summary>
        /// <param name="typeOfObject">tipul acestora</param>
        /// <returns>referinta la obiect</returns>
        public static object CreateObject(Type typeOfObject)
        {
            // The type needs a public parameterless constructor, or Activator throws
            // MissingMethodException.
            object remoteObject = Activator.CreateInstance(typeOfObject);
            if (remoteObject == null)
            {
                throw new InvalidOperationException("Invalid context for creating remote object in process");
            }
            return remoteObject;
        }

        /// <summary>
        /// Metoda care creeaza un nou obiect
        /// </summary>
        /// <param name="typeOfObject">tipul acestora</param>
        /// <returns>referinta la obiect</returns>
        public static object CreateObjectArray(Type typeOfObject)
        {
            // Behaves exactly like CreateObject(Type). It builds one instance through the
            // parameterless constructor.
            object remoteObject = Activator.CreateInstance(typeOfObject);
            if (remoteObject == null)
            {
                throw new InvalidOperationException("Invalid context for creating remote object in process");
            }
            return remoteObject;
        }

        /// <summary>
        /// Metoda care creeaza un nou obiect
        /// </summary>
        /// <param name="typeOfObject">tipul acestora</param>
        /// <param name="Param">parameteri</param>
        /// <returns>referinta la obiect</returns>
        public static object CreateObject(Type typeOfObject, object Param)
        {
            // Param is passed as the only constructor argument, so the type needs a one-argument
            // constructor that accepts Param's type.
            object remoteObject = Activator.CreateInstance(typeOfObject, new object[] { Param });
            if (remoteObject == null)
            {
                throw new InvalidOperationException("Invalid context for creating remote object in process");
            }
            return remoteObject;
        }

		/// <summary>
		/// Creeaza in mod dinamic o clasa in interiorul unui asembly.
		/// </summary>
		/// <remarks>Metoda foloseste Activator.CreateInstance(string assemblyName, string typeName)</remarks>
		/// <param name="assemblyName">Numele asembly-ului.</param>
		/// <param name="objectName">Numele clasei care trebuie instantiata</param>
		/// <returns>Instanta a unui obiect</returns>
		public static object CreateObject(string assemblyName, string objectName)
		{
            // objectName must be the full type name. The handle is unwrapped so the caller gets
            // the object itself.
            ObjectHandle objHandle = Activator.CreateInstance(assemblyName, objectName);

			return objHandle.Unwrap();
		}

		/// <summary>
		/// Creeaza in mod dinamic o clasa in interiorul unui asembly.
		/// </summary>
		/// <remarks>Metoda foloseste Assembly.Load(string assemblyName)</remarks>
		/// <param name="assemblyName">Numele asembly-ului.</param>
		/// <param name="objectName">Numele clasei care trebuie instantiata</param>
		/// <returns>Instanta a unui obiect</returns>
		public static object CreateObject(string assemblyName, string objectName, object Param) 
		{
			// Assembly.Load throws if the name cannot be resolved. GetType returns null for an
			// unknown objectName, and CreateInstance then throws ArgumentNullException.
			Assembly asm = Assembly.Load(assemblyName);
			Type tempType = asm.GetType(objectName);
			return Activator.CreateInstance(tempType, new object[] {Param});
		}

        /// <summary>
        /// Creeaza in mod dinamic o clasa in interiorul unui asembly.
        /// </summary>
        /// <remarks>Cauta intai asembly-ul printre cele deja incarcate in domeniul curent</remarks>
        /// <param name="assemblyName">Numele asembly-ului.</param>
        /// <param name="objectName">Numele clasei care trebuie instantiata</param>
        /// <returns>Instanta a unui obiect</returns>
        public static object CreateObject(string assemblyName, string objectName, object Param, bool loadAssembly)
        {
            Assembly asm = null;
            // With loadAssembly true, an assembly already loaded in this domain is reused. In
            // every other case creation falls through to the two- or three-argument overloads
            // below.
            if (loadAssembly)
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                bool gasit = false;
                foreach (Assembly assembly in assemblies)
                {
                    // assemblyName is the simple or the full name: "Foo" matches "Foo, Version=..."
                    // but not "Foo.Bar, Version=...". The first loaded assembly of that name wins.
                    if (assembly.FullName == assemblyName || assembly.GetName().Name == assemblyName)
                    {
                        asm = assembly;
                        gasit = true;
                        break;
                    }
                }
                // When no match is found, the assembly is loaded into the current domain and
                // creation continues below. Load's return value is not kept.
                if (!gasit)
                    AppDomain.CurrentDomain.Load(assemblyName);
                else
                {
                        // A null Param selects the parameterless constructor. Otherwise the type
                        // is taken from the matched assembly.
                        if (Param == null)
                        {
                            ObjectHandle objHandle = Activator.CreateInstance(assemblyName, objectName);

                            return objHandle.Unwrap();
                        }
                        Type tempType = asm.GetType(objectName);
                        return Activator.CreateInstance(tempType, new object[] { Param });
                
                }
                
            }
            // A null Param uses the two-argument overload. Otherwise Param becomes the sole
            // constructor argument.
            if (Param == null)
            {
                return CreateObject(assemblyName, objectName);
            }

            return CreateObject(assemblyName, objectName, Param);

        }


    }
}
