/*
 * Collects what is known of a gRPC service definition: namespace, syntax version, base URL, and
 * lists of entities, services, enums and extensions.
 */
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcServiceInformation:ExternalBehaviorInformation
    {
        public string ServiceNamespace { get; set; }
        public string SyntaxVersion { get; set; }
        public List<GrpcEntity> Entities { get; set; }
        public List<GrpcService> Services { get; set; }
        public List<GrpcEnum> Enums { get; set; }
        public List<GrpcProperty> Extensions { get; set; }
        public string BaseUrl { get; set; }

        /// <summary>
        /// Starts every list empty so callers can add items without null checks. ServiceNamespace
        /// defaults to a fixed namespace URI and SyntaxVersion to proto3 until they are
        /// overwritten.
        /// </summary>
        public GrpcServiceInformation()
        {
            Entities = new List<GrpcEntity>();
            Services = new List<GrpcService>();
            Enums = new List<GrpcEnum>();
            Extensions = new List<GrpcProperty>();
            ServiceNamespace = "http://tempuri.org/";
            SyntaxVersion = "proto3";
        }

        public override string ToString()
        {
            return $"Name: {Name}";
        }
    }
}
