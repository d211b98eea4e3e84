using VelroLor.Core.Configuration.Model;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;


namespace VelroLor.Core.Configuration
{
    /// <summary>
    /// Most C# code should get configuration values through this class
    /// </summary>
    public sealed class AppSettings
    {
        private static AppSettings instance = null;
        private static readonly object padlock = new object();
        private readonly string connectedServicesBaseUrl;
        private readonly List<CorsConfiguration> corsConfigurations;

        private readonly List<ServiceAddressConfiguration> serviceAddresses;
        private readonly RestServiceConfigurationDefinition restServiceDefinition;

        private readonly Microsoft.Extensions.Configuration.IConfigurationSection corsSection = null;

        private readonly List<ServiceAddressConfiguration> serviceAddressConfigurations;
        private readonly Microsoft.Extensions.Configuration.IConfigurationSection serviceAddressesSection = null;

        /// <summary>
        /// AppSettings Singleton Setup
        /// </summary>
        public static AppSettings Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock once the instance
                // exists, the inner one stops two threads that both saw null from building it
                // twice.
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                           instance = new AppSettings();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns the connection string property value.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // Reads the "VelroLor" entry from the classic config file, not from
                // appsettings.json; a missing entry makes the indexer return null and this throws.
                return ConfigurationManager.ConnectionStrings["VelroLor"].ConnectionString;
            }
        }

        /// <summary>
        /// Returns the date based on the systemdate setting
        /// if not found, it will return the current date
        /// </summary>
        public DateTime SystemDate
        {
            get
            {
                var settingDate = this.GetSettingString("systemdate");
                // Parsing uses the current culture, so a date such as "03/04/2024" reads
                // differently per machine locale.
                return string.IsNullOrEmpty(settingDate) ? DateTime.Today : DateTime.Parse(settingDate);
            }
        }

        /// <summary>
        /// Singleton with constructor
        /// </summary>
        private AppSettings()
        {
            // find parent directory containing appsettings.json file
            string configPath = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the application base directory one parent at a time until a folder
            // holds appsettings.json; reaching the root with no match leaves an empty path and
            // ends the loop.
            while ((configPath.Length > 0) && (!Directory.GetFiles(configPath, "appsettings.json").Any()))
            {
                DirectoryInfo di = new DirectoryInfo(configPath);
                // An empty string marks "no more parents", which both stops the loop and triggers
                // the not-found exception below.
                configPath = di.Parent != null && Directory.Exists(di.Parent.FullName) ? di.Parent.FullName : "";
            }

            // should never happen but better safe than sorry
            if (configPath.Length == 0)
            {
                throw new FileNotFoundException("Unable to find appsettings.json file.");
            }

            // Later sources override earlier ones, so a machine-specific file beats
            // appsettings.json and environment variables beat both.
            var configBuilder = new Microsoft.Extensions.Configuration.ConfigurationBuilder()
                .SetBasePath(configPath)
				.AddJsonFile("appsettings.json", optional: false)
				.AddJsonFile($"appsettings.{Environment.MachineName}.json", optional: true)
				.AddEnvironmentVariables();

            // Calling .Build() will build our config objects 
            var config = configBuilder.Build();

            this.connectedServicesBaseUrl = config["Swagger:ConnectedServices:BaseUrl2"];

            // cors settings
            this.corsSection = config.GetSection("Cors");
            this.corsConfigurations = new List<CorsConfiguration>();
            // Binding into an empty list leaves it empty when the Cors section is missing, so
            // GetCorsOrigins then returns no origins.
            this.corsSection.Bind(this.corsConfigurations);


            // rest services
            this.serviceAddressConfigurations = new List<ServiceAddressConfiguration>();
            this.serviceAddressesSection = config.GetSection("RestServices:ServiceAddresses");
            this.serviceAddressesSection.Bind(this.serviceAddressConfigurations);

            // rest service addresses
            this.restServiceDefinition = new RestServiceConfigurationDefinition();            
            // Binds the whole RestServices section, so ServiceAddresses under it are bound a
            // second time into this definition object.
            config.GetSection("RestServices").Bind(this.restServiceDefinition);            
            // each rest service needs the corresponding service address url
            foreach (var restService in this.restServiceDefinition.RestServices)
            {
                // On entry the first service address's BaseUrl holds a name, not a URL; it is
                // replaced by the BaseUrl of the ServiceAddresses entry with that name. An unknown
                // name leaves serviceAddress null and the constructor throws.
                var serviceAddress = this.serviceAddressConfigurations.FirstOrDefault(serviceAddressConfiguration => serviceAddressConfiguration.Name.Equals(restService.ServiceAddresses[0].BaseUrl));
                // Only index 0 is resolved; every rest service must list at least one address and
                // one security definition or indexing throws.
                restService.ServiceAddresses[0].BaseUrl = serviceAddress.BaseUrl;

                // The first security definition's Name refers to a rest service, possibly this
                // one, whose SecurityDefinitions are copied over; an unmatched name makes
                // FirstOrDefault null and the constructor throws.
                var securityDefinition = this.restServiceDefinition.RestServices.Where(restServices => restServices.Name.Equals(restService.SecurityDefinitions[0].Name));
                restService.SecurityDefinitions = securityDefinition.FirstOrDefault().SecurityDefinitions;
            }
        }

        /// <summary>
        /// Gets a "string" value from the configuration based on the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetSettingString(string name)
        {
            // Only classic app settings are read here, never the JSON sources loaded in the
            // constructor.
            var value = ConfigurationManager.AppSettings[name];
            
            if (value != null)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Gets a "integer" value from the configuration based on the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetSettingInteger(string name)
        {
            // A missing setting arrives as null, which Convert.ToInt32 turns into 0 rather than
            // throwing; a non-numeric value throws FormatException.
            return Convert.ToInt32(this.GetSettingString(name));
        }

        /// <summary>
        /// Gets a "integer" value from the configuration based on the given name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int GetSettingInteger(string name, int defaultValue)
        {
            var setting = this.GetSettingString(name);
            // Empty and missing both fall back to defaultValue; only a present value is converted.
            return string.IsNullOrEmpty(setting) ? defaultValue : Convert.ToInt32(this.GetSettingString(name));
        }

        /// <summary>
        /// Gets a "decimal" value from the configuration based on the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public decimal GetSettingDecimal(string name)
        {
            // Missing setting gives 0 because Convert.ToDecimal maps null to zero.
            return Convert.ToDecimal(this.GetSettingString(name));
        }

        /// <summary>
        /// Gets a "decimal" value from the configuration based on the given name
        /// </summary>
        /// <param name="name"></param>/
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public decimal GetSettingDecimal(string name, decimal defaultValue)
        {
            var setting = this.GetSettingString(name);
            return string.IsNullOrEmpty(setting) ? defaultValue : Convert.ToDecimal(this.GetSettingString(name));
        }

        /// <summary>
        /// Gets a "date" value from the configuration based on the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DateTime GetSettingDateTime(string name)
        {
            // Missing setting gives DateTime.MinValue, since Convert.ToDateTime maps null to that
            // value.
            return Convert.ToDateTime(this.GetSettingString(name));
        }
        
        /// <summary>
        /// Gets a "date" value from the configuration based on the given name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public DateTime GetSettingDateTime(string name, DateTime defaultValue)
        {
            var settingValue = this.GetSettingString(name);            
            return string.IsNullOrEmpty(settingValue) ? defaultValue : Convert.ToDateTime(settingValue);
        }

        /// <summary>
        /// Gets a "boolean" value from the configuration based on the key given
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool GetSettingBoolean(string name)
        {
            // Missing setting gives false; accepted text is "true" or "false" in any case,
            // anything else throws FormatException.
            return Convert.ToBoolean(this.GetSettingString(name));
        }

        /// <summary>
        /// Gets a "boolean" value from the configuration based on the key given
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool GetSettingBoolean(string name, bool defaultValue)
        {
            var settingValue = this.GetSettingString(name);
            return string.IsNullOrEmpty(settingValue) ? defaultValue : Convert.ToBoolean(settingValue);
        }

        /// <summary>
        /// Gets a "string" value from the configuration based on the given key in Swagger section
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetSwaggerInfo(string name)
        {
            // Keys are prefixed, so name "Title" reads "Swagger:Info:Title"; an empty value is
            // reported as null.
            var appSetting = ConfigurationManager.AppSettings["Swagger:Info:" + name];
            if (!string.IsNullOrEmpty(appSetting))
            {
                return appSetting;
            }
            return null;
        }

        /// <summary>
        /// Get rest service based on name
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public RestServiceConfiguration GetRestService(string serviceName)
        {
            // SingleOrDefault throws if two rest services share the name; no match returns null.
            return this.restServiceDefinition.RestServices.SingleOrDefault(restServices => restServices.Name.Equals(serviceName));
        }

        /// <summary>
        /// Gets rest service base url based on name given
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public string GetRestServiceBaseUrl(string serviceName, string serviceAddressName)
        {
            // Matches the address by its Name; after construction only address 0 holds a resolved
            // URL, the others keep their bound BaseUrl.
            var restService = this.restServiceDefinition.RestServices.SingleOrDefault(restServices => restServices.Name.Equals(serviceName))?.ServiceAddresses.SingleOrDefault(serviceAddress => serviceAddress.Name.Equals(serviceAddressName));
            return restService?.BaseUrl;
        }

        /// <summary>
        /// Gets grpc service base url based on name given
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public string GetGrpcServiceBaseUrl(string serviceName)
        {
            // Searches the top-level service address list; duplicate names throw, no match returns
            // null.
            return this.serviceAddressConfigurations.SingleOrDefault(serviceAddressConfiguration => serviceAddressConfiguration.Name.Equals(serviceName))?.BaseUrl;
        }

        /// <summary>
        /// Gets Soap service base url based on name given
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public string GetSoapServiceBaseUrl(string serviceName)
        {
            // Same lookup as the grpc variant, over the same address list.
            return this.serviceAddressConfigurations.SingleOrDefault(serviceAddressConfiguration => serviceAddressConfiguration.Name.Equals(serviceName))?.BaseUrl;
        }

        /// <summary>
        /// Gets the <see cref="CorsConfiguration"/> of the <see cref="AppSettings"/>.
        /// </summary>
        /// <returns>The cors origins.</returns>
        public List<string> GetCorsOrigins()
        {
            // Null origins in the bound entries are passed through into the result.
            return this.corsConfigurations.Select(cors => cors.Origin).ToList();
        }
    }

}
