/*
 * Loads the bootstrapper application data XML that sits next to this assembly and turns it into
 * bundle-wide settings, a list of bundle conditions, and packages with their features. Parse is
 * the entry point: it loads the document, reads WixBundleProperties, then calls ParseConditions
 * and ParsePackages, which scan only direct children of the root. ParsePackages calls
 * ParsePackageFeatures once for each package. Attributes missing from the XML come through as
 * null, and values that fail to parse fall back to the enum default, a null version or zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace EvneVex.BundleApplicationFramework
{
    internal class BundleApplicationData
    {
        /// <summary>
        /// Names in the bootstrapper application data namespace; elements are matched by namespace
        /// plus local name, so elements without this namespace are not found.
        /// </summary>
        private static class Elements
        {
            public static readonly XNamespace BootstrapperApplicationDataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
            // Found in root element.
            public static readonly XName WixBundleProperties = BootstrapperApplicationDataNamespace + "WixBundleProperties";
            // Found in root element.
            public static readonly XName WixPackageProperties = BootstrapperApplicationDataNamespace + "WixPackageProperties";
            // Found in root element.
            public static readonly XName WixPackageFeatureInfo = BootstrapperApplicationDataNamespace + "WixPackageFeatureInfo";
            // Found in root element.
            public static readonly XName WixBalCondition = BootstrapperApplicationDataNamespace + "WixBalCondition";
        }

        private BundleApplicationData(XDocument document, bool perMachine, string logVariable, List<BundleCondition> conditions, List<BundlePackage> packages)
        {
            this.Document = document;
            this.PerMachine = perMachine;
            this.LogVariable = logVariable;
            this.Conditions = conditions;
            this.Packages = packages;
        }

        public XDocument Document { get; }

        public bool PerMachine { get; }

        public string LogVariable { get; }

        public List<BundleCondition> Conditions { get; }

        public List<BundlePackage> Packages { get; }

        public static BundleApplicationData Parse()
        {
            // Load the document from the BootstrapperApplicationData.xml file (which is in the same directory as this assembly).
            var assemblyDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            var document = XDocument.Load(Path.Combine(assemblyDirectory, "BootstrapperApplicationData.xml"));

            // Get the root WixBundleProperties and pull out some properties.
            var root = document.Root.Element(Elements.WixBundleProperties);
            // Only the exact lowercase "yes" counts as per-machine; a missing attribute or "Yes"
            // gives false.
            var perMachine = root.Attribute("PerMachine")?.Value == "yes";
            var logVariable = root.Attribute("LogPathVariable")?.Value;

            // Find all the conditions under all the WixBalCondition elements in the document.
            var conditions = ParseConditions(document.Root).ToList();

            // Find all the packages under all the WixPackageProperties elements in the document.
            var packages = ParsePackages(document.Root).ToList();

            // Return the final data.
            return new BundleApplicationData(document, perMachine, logVariable, conditions, packages);
        }

        public static IEnumerable<BundleCondition> ParseConditions(XElement root)
        {
            // Each WixBalCondition directly under the root yields one condition, with null for any
            // absent attribute.
            foreach (var wixBalCondition in root.Elements(Elements.WixBalCondition))
            {
                // Find all the conditions under all the WixBalCondition elements in the document.
                var condition = wixBalCondition.Attribute("Condition")?.Value;
                var message = wixBalCondition.Attribute("Message")?.Value;

                yield return new BundleCondition(condition, message);
            }
        }

        public static IEnumerable<BundlePackage> ParsePackages(XElement root)
        {
            // Find all the packages under all the WixPackageProperties elements in the document.
            foreach (var wixPackageProperties in root.Elements(Elements.WixPackageProperties))
            {
                var id = wixPackageProperties.Attribute("Package")?.Value;
                var name = wixPackageProperties.Attribute("DisplayName")?.Value;
                var description = wixPackageProperties.Attribute("Description")?.Value;
                // Parsing ignores case; an absent or unrecognised value leaves packageType at the
                // enum's default value.
                Enum.TryParse(wixPackageProperties.Attribute("PackageType")?.Value, true, out BundlePackageType packageType);
                // Uses the same exact "yes" test as PerMachine.
                var permanent = wixPackageProperties.Attribute("Permanent")?.Value == "yes";
                var vital = wixPackageProperties.Attribute("Vital")?.Value == "yes";
                var displayInternalUI = wixPackageProperties.Attribute("DisplayInternalUI")?.Value == "yes";
                var productCode = wixPackageProperties.Attribute("ProductCode")?.Value;
                var upgradeCode = wixPackageProperties.Attribute("UpgradeCode")?.Value;
                // A missing or malformed version leaves version null.
                Version.TryParse(wixPackageProperties.Attribute("Version")?.Value, out var version);
                var installCondition = wixPackageProperties.Attribute("InstallCondition")?.Value;
                Enum.TryParse(wixPackageProperties.Attribute("CacheType")?.Value, true, out BundlePackageCacheType cacheType);
                // Scans the feature elements again from the root for each package; ToList
                // materializes them before the package is built.
                var features = ParsePackageFeatures(root, id).ToList();

                yield return new BundlePackage(id, name, description, packageType, permanent, vital, displayInternalUI, productCode, upgradeCode, version, installCondition, cacheType, features);
            }
        }

        /// <summary>
        /// Walks every WixPackageFeatureInfo under the root and keeps those whose Package attribute
        /// matches packageId with ordinal, case-sensitive comparison.
        /// </summary>
        private static IEnumerable<BundleFeature> ParsePackageFeatures(XElement root, string packageId)
        {
            foreach (var wixPackageFeatureInfo in root.Elements(Elements.WixPackageFeatureInfo))
            {
                var id = wixPackageFeatureInfo.Attribute("Package")?.Value;
                if (packageId.Equals(id, StringComparison.Ordinal))
                {
                    var name = wixPackageFeatureInfo.Attribute("Feature")?.Value;
                    var parent = wixPackageFeatureInfo.Attribute("Parent")?.Value;
                    var title = wixPackageFeatureInfo.Attribute("Title")?.Value;
                    var description = wixPackageFeatureInfo.Attribute("Description")?.Value;
                    // Size, Display, Attributes and Level become 0 when absent or not a whole
                    // number; "12a" gives 0.
                    int.TryParse(wixPackageFeatureInfo.Attribute("Size")?.Value, out var size);
                    int.TryParse(wixPackageFeatureInfo.Attribute("Display")?.Value, out var display);
                    int.TryParse(wixPackageFeatureInfo.Attribute("Attributes")?.Value, out var attributes);
                    int.TryParse(wixPackageFeatureInfo.Attribute("Level")?.Value, out var level);

                    yield return new BundleFeature(packageId, name, parent, title, description, size, display, attributes, level);
                }
            }
        }
    }
}
