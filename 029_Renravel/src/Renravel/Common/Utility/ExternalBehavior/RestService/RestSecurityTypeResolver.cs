/*
 * Maps either a security definition object or a text name to a RestSecurityType, with Unknown as
 * the fallback for anything unmatched.
 */
namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestSecurityTypeResolver
    {
        public static RestSecurityType ResolveSecurityType(RestSecurityDefinition restSecurityDefinition)
        {
            // Matches the runtime class name, so a plain RestSecurityDefinition or any further
            // subclass gives Unknown, and a null argument throws.
            switch (restSecurityDefinition.GetType().Name)
            {
                case "RestApiKeySecurityDefinition":
                    return RestSecurityType.ApiKey;
                case "RestBasicSecurityDefinition":
                    return RestSecurityType.Basic;
                default:
                    return RestSecurityType.Unknown;
            }
        }

        public static RestSecurityType ResolveSecurityType(string restSecurityType)
        {
            // Exact, case-sensitive match: "apikey" or null falls to Unknown.
            switch (restSecurityType)
            {
                case "ApiKey":
                    return RestSecurityType.ApiKey;
                case "Basic":
                    return RestSecurityType.Basic;
                default:
                    return RestSecurityType.Unknown;
            }
        }
    }
}
