/*
 * Checks how the bundle's application-data XML becomes bundle, condition, package and feature
 * objects. One test writes the XML beside the framework assembly and goes through Parse. The other
 * passes the parsed root straight to ParsePackages. The shared XML holds a package with readable
 * values, a package whose version cannot be read, and a feature row naming a package that is not
 * listed.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EvneVex.BundleApplicationFramework;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so tests writing this same file beside
    /// the assembly do not overlap.
    /// </summary>
    [Collection("BootstrapperApplicationData.xml")]
    public class BundleApplicationDataTests
    {
        private const string Data = @"<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>
  <WixBundleProperties DisplayName='Studio' LogPathVariable='WixBundleLog_Studio' PerMachine='yes' />
  <WixBalCondition Condition='VersionNT &gt;= v6.1' Message='Windows 7 or later is required.' />
  <WixPackageProperties Package='StudioMsi' DisplayName='Studio' PackageType='Msi' Vital='yes' Version='3.11.0.0' CacheType='yes' />
  <WixPackageProperties Package='Libraries' PackageType='Exe' Permanent='yes' Version='latest' />
  <WixPackageFeatureInfo Package='StudioMsi' Feature='Core' Title='Core' Size='1024' Level='1' />
  <WixPackageFeatureInfo Package='Other' Feature='Samples' Size='99999999999' />
</BootstrapperApplicationData>";

        [Fact]
        public void Parse_ReadsTheManifestBesideTheAssembly()
        {
            // CodeBase is a URI, so LocalPath turns it into a file path; its folder is where Parse
            // is expected to find the manifest.
            var folder = Path.GetDirectoryName(new System.Uri(typeof(BundlePackage).Assembly.CodeBase).LocalPath);
            File.WriteAllText(Path.Combine(folder, "BootstrapperApplicationData.xml"), Data);

            var data = BundleApplicationData.Parse();

            Assert.True(data.PerMachine);
            Assert.Equal("WixBundleLog_Studio", data.LogVariable);
            Assert.Equal("Windows 7 or later is required.", data.Conditions.Single().Message);
            var studio = data.Packages[0];
            // Packages keep document order, and the feature row for package Other adds no third
            // package.
            Assert.Equal(new[] { "StudioMsi", "Libraries" }, data.Packages.Select(p => p.Id));
            Assert.Equal(BundlePackageType.Msi, studio.Type);
            Assert.True(studio.Vital);
            Assert.Equal(new System.Version(3, 11, 0, 0), studio.Version);
            // Only the Core row is attached to StudioMsi, so features are joined to packages by
            // their Package attribute.
            Assert.Equal(1024, studio.Features.Single().Size);
        }

        [Fact]
        public void ParsePackages_LeavesUnreadableValuesAtTheirDefaults()
        {
            // Last is the Exe package: 'latest' cannot become a System.Version, it has no Vital
            // attribute, and no feature row names it.
            var libraries = BundleApplicationData.ParsePackages(XDocument.Parse(Data).Root).Last();

            Assert.Null(libraries.Version);
            Assert.True(libraries.Permanent);
            Assert.False(libraries.Vital);
            Assert.Empty(libraries.Features);
        }
    }
}
