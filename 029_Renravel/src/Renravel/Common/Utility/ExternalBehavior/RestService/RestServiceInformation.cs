/*
 * Gathers a REST service's name, title, base URL, methods, entities and enumerations, keeping
 * basic and API-key security definitions in two separate typed lists.
 */
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestServiceInformation
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string BaseUrl { get; set; }
        public List<RestMethod> RestMethods { get; set; }
        public List<RestEntity> RestEntities { get; set; }
        public List<RestEnumeration> RestEnumerations { get; set; }
        public List<RestBasicSecurityDefinition> RestBasicSecurityDefinitions { get; set; }
        public List<RestApiKeySecurityDefinition> RestApiKeySecurityDefinitions { get; set; }
    }
}
