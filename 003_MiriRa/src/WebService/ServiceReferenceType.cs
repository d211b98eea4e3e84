/*
 * Lists the service reference kinds, each tagged with a display name through FriendlyName.
 */
using Renravel.Common.Attribute;

namespace MiriRa.WebService
{
    public enum ServiceReferenceType
    {
        [FriendlyName("REST")]
        Rest,

        [FriendlyName("SOAP")]
        Soap,

        [FriendlyName("gRPC")]
        Grpc
    }
}
