/*
 * Describes one gRPC method: its name, owning service name, input and output property
 * descriptions, default address and streaming flags. ToString prints only the name.
 */
namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcMethod
    {       
        public string Name { get; set; }
        public string GrpcServiceName { get; set; }
        public GrpcProperty Input { get; set; }
        public GrpcProperty Output { get; set; }
        public string DefaultAddress { get; set; }
        public bool IsClientStreaming { get; set; }
        public bool IsServerStreaming { get; set; }

        public override string ToString()
        {
            return $"Name: {Name}";
        }
    }

}
