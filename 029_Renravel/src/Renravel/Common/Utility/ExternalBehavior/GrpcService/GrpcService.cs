/*
 * Names a gRPC service and holds its methods. The constructor sets Methods to an empty list, so
 * methods can be added at once.
 */
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcService
    {
        public string Name { get; set; }
        public List<GrpcMethod> Methods { get; set; }

        public GrpcService()
        {
            Methods = new List<GrpcMethod>();
        }

        public override string ToString()
        {
            return $"Name: {Name}";
        }
    }
}
