/*
 * Describes one gRPC message type as plain data: name, namespace and base class, fields and
 * extensions, plus the nested messages, enums, oneof groups, reserved and extension ranges and
 * reserved names declared inside it.
 */
using NJsonSchema;
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcEntity
    {
        public string Name { get; set; }
        public string TargetNamespace { get; set; }
        public string BaseClass { get; set; }

        public List<GrpcProperty> Properties { get; set; }
        public List<GrpcProperty> Extensions { get; set; }
        /// <summary>
        /// Nesting is recursive through further GrpcEntity instances.
        /// </summary>
        public List<GrpcEntity> NestedTypes { get; set; }
        public List<GrpcEnum> Enums { get; set; }
        public List<GrpcOneOfDeclaration> OneOfDeclarations { get; set; }
        public List<GrpcReservedRange> ReservedRanges { get; set; }
        public List<GrpcExtensionRange> ExtensionRanges { get; set; }
        public List<string> ReservedNames { get; set; }

        /// <summary>
        /// Every list starts empty, not null, so callers can add to it at once.
        /// </summary>
        public GrpcEntity()
        {
            this.Properties = new List<GrpcProperty>();
            this.OneOfDeclarations = new List<GrpcOneOfDeclaration>();
            this.Enums = new List<GrpcEnum>();
            this.ReservedRanges = new List<GrpcReservedRange>();
            this.ExtensionRanges = new List<GrpcExtensionRange>();
            this.NestedTypes = new List<GrpcEntity>();
            this.ReservedNames = new List<string>();
            this.Extensions = new List<GrpcProperty>();
        }

        /// <summary>
        /// Returns just Name, which is null until one is set.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
