/*
 * Shared security-definition data whose runtime subclass decides the resolved security type.
 */
namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestSecurityDefinition
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public string ContractName { get; set; }
    }
}
