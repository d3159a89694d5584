/*
 * Configuration section read by EntityMapper, made of a required list of mapper items plus logging
 * switches. With default values logging is off; when it is enabled, only failed lookups are logged
 * unless logFailedAttemptsOnly is false.
 */
using System.ComponentModel;
using System.Configuration;

namespace Cylarel.Schema.Extensions.EntityMapping
{
    public class MapperConfiguration : ConfigurationSection
    {
        #region Properties

        /// <summary>
        /// Child elements of the list are named MapperItem instead of add.
        /// </summary>
        [ConfigurationCollection(typeof(MapperItemsCollection), AddItemName = "MapperItem")]
        [Browsable(false)]
        [ConfigurationProperty("MapperItems", IsRequired = true)]
        public MapperItemsCollection MapperItems
        {
            get
            {
                MapperItemsCollection result = (MapperItemsCollection)base["MapperItems"];

                // The fallback is a new empty collection that is not attached to this section.
                if (result == null)
                {
                    result = new MapperItemsCollection();
                }

                return result;
            }
        }

        [ConfigurationProperty("enableLogging", DefaultValue = false)]
        public bool EnableLogging
        {
            get
            {
                return (bool)base["enableLogging"];
            }
            set
            {
                base["enableLogging"] = value;
            }
        }

        [ConfigurationProperty("logFailedAttemptsOnly", DefaultValue = true)]
        public bool LogFailedAttemptsOnly
        {
            get
            {
                return (bool)base["logFailedAttemptsOnly"];
            }
            set
            {
                base["logFailedAttemptsOnly"] = value;
            }
        }

        /// <summary>
        /// Optional and read-only here; when it is empty, EntityMapper writes its log beside its
        /// own assembly.
        /// </summary>
        [ConfigurationProperty("logPath")]
        public string LogPath
        {
            get
            {
                return (string)base["logPath"];
            }
        }

        #endregion
    }
}
