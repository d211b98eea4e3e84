/*
 * Holds one package's static description, fixed at construction, together with mutable state that
 * internal setters fill in as detection, planning, execution and apply results arrive. Public
 * readers only see getters, and each Set method overwrites just the fields it names. Related
 * packages accumulate through AddRelatedPackage, which replaces the exposed sequence with a new
 * list on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneVex.BundleApplicationFramework
{
    public class BundlePackage
    {
        internal BundlePackage(string id, string displayName, string description, BundlePackageType type, bool permanent, bool vital, bool displayInternalUI, string productCode, string upgradeCode, Version version, string installCondition, BundlePackageCacheType cacheType, IEnumerable<BundleFeature> features)
        {
            Id = id;
            DisplayName = displayName;
            Description = description;
            Type = type;
            Permanent = permanent;
            Vital = vital;
            DisplayInternalUI = displayInternalUI;
            ProductCode = productCode;
            UpgradeCode = upgradeCode;
            Version = version;
            InstallCondition = installCondition;
            CacheType = cacheType;
            Features = features;
            // Starts empty so AddRelatedPackage can call ToList without a null check.
            RelatedPackages = Enumerable.Empty<BundleRelatedPackage>();
        }

        public string Id { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public BundlePackageType Type { get; }

        public bool Permanent { get; }

        public bool Vital { get; }

        public bool DisplayInternalUI { get; }

        public string ProductCode { get; }

        public string UpgradeCode { get; }

        public Version Version { get; }

        public string InstallCondition { get; }

        public BundlePackageCacheType CacheType { get; }

        public IEnumerable<BundleFeature> Features { get; }

        public IEnumerable<BundleRelatedPackage> RelatedPackages { get; private set; }

        public int DetectResult { get; private set; }

        public BundlePackageState State { get; private set; }

        /// <summary>
        /// False until SetRequestState runs, which separates an unset RequestState, still at its
        /// enum default, from an explicit request.
        /// </summary>
        public bool RequestStateSet { get; private set; }

        public BundleRequestState RequestState { get; private set; }

        public BundleActionState ExecuteAction { get; private set; }

        public BundleActionState RollbackAction { get; private set; }

        public BundleApplyPhase ApplyPhase { get; private set; }

        public BundleCacheOperation CacheOperation { get; private set; }

        /// <summary>
        /// Unlike the other state properties, any code in the assembly may assign this directly
        /// rather than through a Set method.
        /// </summary>
        public BundleSameVersionAction SameVersionAction { get; internal set; }

        internal void AddRelatedPackage(BundleRelatedPackage relatedPackage)
        {
            // Copies the current items into a new list, so a caller still enumerating the previous
            // sequence keeps the old snapshot; adding the same package twice stores it twice.
            var collection = RelatedPackages.ToList();

            collection.Add(relatedPackage);

            this.RelatedPackages = collection;
        }

        internal void SetRequestState(BundleRequestState requestState)
        {
            // Once set, the flag is never cleared, even if a later call passes
            // BundleRequestState.None.
            this.RequestStateSet = true;
            this.RequestState = requestState;
        }

        internal void SetPackageDetectState(int status, BundlePackageState state)
        {
            this.DetectResult = status;
            this.State = state;
        }

        internal void SetExecuteState(BundleActionState execute, BundleActionState rollback)
        {
            this.ExecuteAction = execute;
            this.RollbackAction = rollback;
        }

        /// <summary>
        /// Changes the phase only; the cache operation stays as last set.
        /// </summary>
        internal void SetApplyPhase(BundleApplyPhase phase)
        {
            this.ApplyPhase = phase;
        }

        /// <summary>
        /// Updates phase and cache operation together, unlike the one-argument overload.
        /// </summary>
        internal void SetApplyPhase(BundleApplyPhase phase, BundleCacheOperation operation)
        {
            this.ApplyPhase = phase;
            this.CacheOperation = operation;
        }
    }
}
