/*
 * Builds, once in the static constructor, a list of concrete types from the ServerTypes
 * configuration section. The list holds every type in each listed assembly that derives from or
 * implements a configured filter type, plus types named individually. The three public methods all
 * return that same list and ignore their arguments, so the GetKnownTypes overloads can serve as
 * known-type lookups with either signature.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;
using Draverix.Common.Server.Config;

namespace Draverix.Common.Server
{
    public static class DataContractTypeProvider
    {
        static List<Type> typeList = new List<Type>();
        static List<Type> filterTypes;

        #region private methods

        private static bool CanAddType(Type type, bool filter)
        {
            if (null == type) return false;
            // Rules out duplicates: a type found in an assembly and also named explicitly is added
            // once.
            if (typeList.Contains(type)) return false;
            if (type.IsAbstract) return false;
            if (type.IsInterface) return false;
            // A filtered type needs at least one filter type assignable from it; an empty filter
            // list admits none.
            if (filter)
            {
                foreach (Type filterType in filterTypes)
                {
                    if (filterType.IsAssignableFrom(type))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        #endregion
        
        #region static constructor

        static DataContractTypeProvider()
        {
            ServerTypesConfigurationSection section = ConfigurationManager.GetSection("ServerTypes") as ServerTypesConfigurationSection;
            // Without the section, filterTypes stays null and the list stays empty; CanAddType is
            // never called in that case.
            if (null == section) return;
            filterTypes = new List<Type>();

            Type filterType;
            foreach (TypeFilterElement tfe in section.TypeFilters.FilterTypes)
            {
                filterType = Type.GetType(tfe.Type);
                // Unresolvable filter names are skipped silently, as the explicit entries below.
                if (null != filterType)
                    filterTypes.Add(filterType);
            }

            foreach(AssemblyElement ae in section.Assemblies.Assemblies)
            {
                // A missing assembly, or a type in it that fails to load, throws here and fails
                // the whole static constructor.
                Assembly assembly = Assembly.Load(ae.Name);
                foreach(Type type in assembly.GetTypes())
                {
                    if (CanAddType(type, true))
                    {
                        typeList.Add(type);
                    }
                }
            }
            Type ntype;
            foreach(TypeElement te in section.Types.Types)
            {
                ntype = Type.GetType(te.Name);
                // Named types bypass the filters; an unresolved name gives null, which CanAddType
                // rejects.
                if (CanAddType(ntype, false))
                    typeList.Add(ntype);
            }
        }
        #endregion
        public static IEnumerable<Type> GetAllTypes()
        {
            // All three methods return this same list object.
            return typeList;
        }

        public static IEnumerable<Type> GetKnownTypes(Type queryingType)
        {
            return typeList;
        }

        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            return typeList;
        }
    }
}
