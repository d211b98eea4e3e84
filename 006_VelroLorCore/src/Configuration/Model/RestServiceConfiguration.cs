/*
 * Models the RestServices section: named services, each with address and security lists.
 */
using System.Collections.Generic;

namespace VelroLor.Core.Configuration.Model
{
    public class RestSecurityConfiguration
    {
        public string Name { get; set; }
        public string ApiKey { get; set; }
        public string ParameterName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }                
    }

    public class RestServiceConfiguration
    {
        public string Name { get; set; }
        /// <summary>
        /// On load, the first entry's BaseUrl holds an address name and is replaced by that
        /// address's URL.
        /// </summary>
        public List<ServiceAddressConfiguration> ServiceAddresses { get; set; }
        /// <summary>
        /// On load, this list is replaced by that of the service named by its first entry.
        /// </summary>
        public List<RestSecurityConfiguration> SecurityDefinitions { get; set; }        
    }

    public class RestServiceConfigurationDefinition
    {
        public List<RestServiceConfiguration> RestServices { get; set; }
    }
}
