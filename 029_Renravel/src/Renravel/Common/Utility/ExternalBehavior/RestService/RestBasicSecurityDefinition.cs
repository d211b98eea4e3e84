/*
 * Marks basic authentication; it adds no members to the base definition.
 */
namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestBasicSecurityDefinition : RestSecurityDefinition
    {
    }
}
