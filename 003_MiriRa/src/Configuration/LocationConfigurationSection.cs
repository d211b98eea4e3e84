/*
 * Exposes the required locations collection of the configuration section. Each location in it is
 * keyed by its name. The getter uses an as-cast, so it yields null rather than throwing if the
 * stored value has another type.
 */
using System.Configuration;
using System.Diagnostics;

namespace MiriRa.Configuration
{
    public class LocationConfigurationSection : ConfigurationSection 
    {
        #region properties

        /// <summary>
        /// Gets the collection of configured locations.
        /// </summary>
        [ConfigurationCollection(typeof(LocationConfigurationElementCollection), AddItemName = "location")]
        [ConfigurationProperty("locations", IsRequired = true)]
        public LocationConfigurationElementCollection LocationConfigurationElementCollection {
            [DebuggerStepThrough]
            get => this["locations"] as LocationConfigurationElementCollection;
        }

        #endregion properties
    }
}
