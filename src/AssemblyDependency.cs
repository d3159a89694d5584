/*
 * Configuration element naming one assembly that generated code must reference; EntityMapper adds
 * each name to the compile unit's referenced assemblies.
 */
using System.Configuration;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class AssemblyDependency : ConfigurationElement
    {
        #region Properties

        [ConfigurationProperty("assemblyName", IsKey = true, IsRequired = true)]
        public string AssemblyName
        {
            get
            {
                return base["assemblyName"] as string;
            }
            set
            {
                base["assemblyName"] = value;
            }
        }

        #endregion
    }
}
