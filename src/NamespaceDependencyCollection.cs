/*
 * Collection of NamespaceDependency elements keyed by namespace name, which the base collection
 * uses to identify entries while reading configuration.
 */
using System.Configuration;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class NamespaceDependencyCollection : ConfigurationElementCollection
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((NamespaceDependency)element).Namespace;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new NamespaceDependency();
        }
    }
}
