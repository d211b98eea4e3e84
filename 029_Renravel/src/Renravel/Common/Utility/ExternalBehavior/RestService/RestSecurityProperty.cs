/*
 * Pairs a security entry's name and contact name with its resolved security type.
 */
namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestSecurityProperty
    {
        public string Name { get; set; }
        public string ContactName { get; set; }
        public RestSecurityType RestSecurityType { get; set; }
    }
}
