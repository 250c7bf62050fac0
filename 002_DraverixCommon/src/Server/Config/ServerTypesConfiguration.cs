/*
 * Declares the shape of a custom configuration section named ServerTypes: three required groups,
 * TypeFilters, Assemblies and Types, each holding a default collection of entries keyed by a
 * required attribute. Filters are keyed by type; assemblies and types are keyed by name. The
 * configuration system builds the objects itself, calling each collection's CreateNewElement for
 * every entry and GetElementKey to index it. Code reaches the data only through GetSection and the
 * typed properties.
 */
using System;
using System.Configuration;

namespace Draverix.Common.Server.Config
{
	public class ServerTypesConfigurationSection : ConfigurationSection
	{
		public static ServerTypesConfigurationSection GetSection(Configuration config) 
		{
			// Returns null when the section is not declared or is handled by another type, because
			// of the as cast.
			return config.GetSection("ServerTypes") as ServerTypesConfigurationSection;
		}

		/// <summary>
		/// IsRequired makes reading the section fail when this group element is missing; the same
		/// holds for Assemblies and Types.
		/// </summary>
		[ConfigurationProperty("TypeFilters", IsRequired = true, IsDefaultCollection = false)]
		public TypeFilterGroupElement TypeFilters
		{
			get { return base["TypeFilters"] as TypeFilterGroupElement; }
			set { base["TypeFilters"] = value; }
		}

		[ConfigurationProperty("Assemblies", IsRequired = true, IsDefaultCollection = false)]
		public AssemblyGroupElement Assemblies
		{
			get { return base["Assemblies"] as AssemblyGroupElement; }
			set { base["Assemblies"] = value; }
		}

		[ConfigurationProperty("Types", IsRequired = true, IsDefaultCollection = false)]
		public TypeGroupElement Types
		{
			get { return base["Types"] as TypeGroupElement; }
			set { base["Types"] = value; }
		}
	}

	public class TypeFilterGroupElement : ConfigurationElement
	{
		/// <summary>
		/// The empty property name with IsDefaultCollection maps the entries written directly
		/// inside the group element, by default as add elements, onto this collection.
		/// </summary>
		[ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
		public TypeFilterElementCollection FilterTypes 
		{
			get
			{
				return base[""] as TypeFilterElementCollection;
			}
		}
	}

	public class TypeFilterElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new TypeFilterElement();
		}

		protected override Object GetElementKey(ConfigurationElement element)
		{
			// Entries are indexed by their type attribute, which IsKey marks as each entry's
			// identity.
			return ((TypeFilterElement)element).Type;
		}
	}

	public class TypeFilterElement : ConfigurationElement
	{
		[ConfigurationProperty("type", IsKey = true, IsRequired = true)]
		public string Type 
		{
			get
			{
				return (string) base["type"];
			}

			set
			{
				base["type"] = value;
			}
		}
	}

	public class AssemblyGroupElement : ConfigurationElement
	{
		[ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
		public AssemblyElementCollection Assemblies 
		{
			get
			{
				return base[""] as AssemblyElementCollection;
			}
		}
	}

	public class AssemblyElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new AssemblyElement();
		}

		protected override Object GetElementKey(ConfigurationElement element)
		{
			// Keyed by the name attribute, as are the entries of TypeElementCollection.
			return ((AssemblyElement)element).Name;
		}
	}

	public class AssemblyElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name 
		{
			get
			{
				return (string) base["name"];
			}

			set
			{
				base["name"] = value;
			}
		}
	}

	public class TypeGroupElement : ConfigurationElement
	{
		[ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
		public TypeElementCollection Types 
		{
			get
			{
				return base[""] as TypeElementCollection;
			}
		}
	}

	public class TypeElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new TypeElement();
		}

		protected override Object GetElementKey(ConfigurationElement element)
		{
			return ((TypeElement)element).Name;
		}
	}

	public class TypeElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name 
		{
			get
			{
				return (string) base["name"];
			}

			set
			{
				base["name"] = value;
			}
		}
	}

}
