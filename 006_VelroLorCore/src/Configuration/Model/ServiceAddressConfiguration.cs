/*
 * Pairs a name with a base URL; lookups match on Name.
 */
namespace VelroLor.Core.Configuration.Model
{
    public class ServiceAddressConfiguration
    {
        public string Name { get; set; }
        public string BaseUrl { get; set; }
    }
}
