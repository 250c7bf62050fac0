/*
 * Configuration classes for the service registry: the section exposes a Services collection of
 * elements, each with a required ServiceType string and a required ServiceTypeProvider string. The
 * collection keys elements by ServiceType, so two entries with the same ServiceType string are
 * rejected while the configuration loads. GetSection reads a named section by name.
 */
using System.Configuration;


namespace Draverix.Common.Data
{
    internal class ServiceImplementation : ConfigurationElement
    {
        [ConfigurationProperty("ServiceType", IsRequired = true, IsKey  = true)]
        public string ServiceType
        {
            get
            {
                // The indexer looks the value up by the name given in ConfigurationProperty, so
                // the two strings must match.
                return (string)this["ServiceType"];
            }
            set
            {
                this["ServiceType"] = value;
            }
        }

        [ConfigurationProperty("ServiceTypeProvider", IsRequired = true)]
        public string ServiceTypeProvider
        {
            get
            {
                return (string)this["ServiceTypeProvider"];
            }
            set
            {
                this["ServiceTypeProvider"] = value;
            }
        }

        public ServiceImplementation(string serviceType, string serviceTypeProvider)
        {
            this.ServiceType = serviceType;
            this.ServiceTypeProvider = serviceTypeProvider;
        }

        public ServiceImplementation()
        {
        }
    }

    public class ServiceImplementationCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            // Called by the configuration system for each child element it reads.
            return new ServiceImplementation();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ServiceImplementation)element).ServiceType;
        }
    }

    public class ServiceProviderSectionHandler : ConfigurationSection
    {
        
        /// <summary>
        /// With IsDefaultCollection false, entries sit inside a Services element rather than
        /// directly inside the section.
        /// </summary>
        [ConfigurationProperty("Services", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(ServiceImplementationCollection))]
        public ServiceImplementationCollection Services
        {
            get
            {
                return (ServiceImplementationCollection)this["Services"];
            }
        }

        public static ServiceProviderSectionHandler GetSection(string sectionName)
        {
            // as yields null both when the section is missing and when it uses another handler
            // type; ServiceProvider treats both cases as having no services.
            return ConfigurationManager.GetSection(sectionName) as ServiceProviderSectionHandler;
        }
    }
}
