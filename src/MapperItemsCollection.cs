/*
 * Collection of MapperItem elements keyed by their key attribute, so entries are identified by key
 * rather than by XML name.
 */
using System.Configuration;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class MapperItemsCollection : ConfigurationElementCollection
    {
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((MapperItem)element).Key;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new MapperItem();
        }
    }
}
