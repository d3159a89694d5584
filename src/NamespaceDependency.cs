/*
 * Configuration element naming one namespace that EntityMapper adds as an import to the generated
 * code's main namespace.
 */
using System.Configuration;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class NamespaceDependency : ConfigurationElement
    {
        #region Properties

        [ConfigurationProperty("namespace", IsKey = true, IsRequired = true)]
        public string Namespace
        {
            get
            {
                return base["namespace"] as string;
            }
            set
            {
                base["namespace"] = value;
            }
        }

        #endregion
    }
}
