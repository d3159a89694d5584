/*
 * Collection of AssemblyDependency elements, keyed by assembly name, which the base collection
 * uses to identify entries and create new ones while reading configuration.
 */
using System.Configuration;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class AssemblyDependencyCollection : ConfigurationElementCollection
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((AssemblyDependency)element).AssemblyName;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new AssemblyDependency();
        }
    }
}
