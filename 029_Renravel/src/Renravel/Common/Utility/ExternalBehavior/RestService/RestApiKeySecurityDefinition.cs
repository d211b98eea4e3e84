/*
 * Holds where an API key goes and the name of the parameter that carries it.
 */
namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestApiKeySecurityDefinition : RestSecurityDefinition
    {
        public string Location { get; set; }

        public string ParameterName { get; set; }
    }
}
