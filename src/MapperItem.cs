/*
 * One mapping rule: a schema type identified by xmlName and xmlNamespace, the CLR type name to
 * substitute for it, and the assemblies and namespaces that generated code needs for it.
 */
using System.ComponentModel;
using System.Configuration;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class MapperItem : ConfigurationElement
    {
        #region Properties

        /// <summary>
        /// Unique collection key, independent of the XML name, so two items may target the same
        /// schema type; EntityMapper then uses the one listed first.
        /// </summary>
        [ConfigurationProperty("key", IsKey = true, IsRequired = true)]
        public string Key
        {
            get
            {
                return base["key"] as string;
            }
            set
            {
                base["key"] = value;
            }
        }

        /// <summary>
        /// Compared with the schema type name using exact, case-sensitive equality.
        /// </summary>
        [ConfigurationProperty("xmlName", IsRequired = true)]
        public string XmlName
        {
            get
            {
                return base["xmlName"] as string;
            }
            set
            {
                base["xmlName"] = value;
            }
        }

        /// <summary>
        /// Also compared exactly, so it must be written exactly as the namespace appears in the
        /// schema.
        /// </summary>
        [ConfigurationProperty("xmlNamespace", IsRequired = true)]
        public string XmlNamespace
        {
            get
            {
                return base["xmlNamespace"] as string;
            }
            set
            {
                base["xmlNamespace"] = value;
            }
        }

        /// <summary>
        /// Optional; when it is null or empty, EntityMapper returns xmlName as the type name.
        /// </summary>
        [ConfigurationProperty("mapToType")]
        public string MapToType
        {
            get
            {
                return base["mapToType"] as string;
            }
            set
            {
                base["mapToType"] = value;
            }
        }

        /// <summary>
        /// Child elements are named AssemblyDependency, and an absent element yields an empty
        /// collection.
        /// </summary>
        [ConfigurationCollection(typeof(AssemblyDependencyCollection), AddItemName = "AssemblyDependency")]
        [ConfigurationProperty("AssemblyDependencies")]
        [Browsable(false)]
        public AssemblyDependencyCollection AssemblyDependencies
        {
            get
            {
                AssemblyDependencyCollection result = (AssemblyDependencyCollection)base["AssemblyDependencies"];

                if (result == null)
                {
                    result = new AssemblyDependencyCollection();
                }

                return result;
            }
        }

        /// <summary>
        /// Same pattern with NamespaceDependency elements, each of which becomes an import in the
        /// generated main namespace.
        /// </summary>
        [ConfigurationCollection(typeof(NamespaceDependencyCollection), AddItemName = "NamespaceDependency")]
        [ConfigurationProperty("NamespaceDependencies")]
        [Browsable(false)]
        public NamespaceDependencyCollection NamespaceDependencies
        {
            get
            {
                NamespaceDependencyCollection result = (NamespaceDependencyCollection)base["NamespaceDependencies"];

                if (result == null)
                {
                    result = new NamespaceDependencyCollection();
                }

                return result;
            }
        }
        #endregion
    }
}
