/*
 * Immutable record of one package related to a BundlePackage: its id, product code, scope, version
 * and operation. The constructor is internal, so only this assembly creates instances, which
 * BundlePackage.AddRelatedPackage then collects.
 */
using System;

namespace EvneVex.BundleApplicationFramework
{
    public class BundleRelatedPackage
    {
        internal BundleRelatedPackage(string packageId, string productCode, bool perMachine, Version version, BundleRelatedOperation operation)
        {
            this.PackageId = packageId;
            this.ProductCode = productCode;
            this.PerMachine = perMachine;
            this.Version = version;
            this.Operation = operation;
        }


        public string PackageId { get; }

        public string ProductCode { get; }

        public bool PerMachine { get; }

        public Version Version { get; }

        public BundleRelatedOperation Operation { get; }
    }
}
