/*
 * Describes one gRPC enum as plain data: its name, namespace, named values and reserved numbers
 * and names, with all three lists created empty by the constructor.
 */
using System;
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    public class GrpcEnum : ICloneable
    {
        public string Name { get; set; }
        public string TargetNamespace { get; set; }
        public List<GrpcReservedRange> ReservedRanges { get; set; }
        public List<GrpcEnumValue> Values { get; set; }
        public List<string> ReservedNames { get; set; }

        public GrpcEnum()
        {
            this.ReservedRanges = new List<GrpcReservedRange>();
            this.Values = new List<GrpcEnumValue>();
            this.ReservedNames = new List<string>();
        }

        /// <summary>
        /// The copy gets the same ReservedRanges and Values list objects, not copies, so changing a
        /// list through one instance shows through the other.
        /// </summary>
        public object Clone()
        {
            return new GrpcEnum
            {
                Name = Name,
                ReservedRanges = ReservedRanges,
                Values = Values,
                TargetNamespace = TargetNamespace
            };
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
