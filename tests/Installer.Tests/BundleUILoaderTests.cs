using EvneVex.BundleApplicationFramework;
using Xunit;

namespace Installer.Tests
{
    public class BundleUILoaderTests
    {
        /// <summary>
        /// This test project does not ship BundleUI.dll beside the framework, so there is no UI to load.
        /// </summary>
        [Fact]
        public void TryLoadBundleUI_WithoutBundleUIDll_ReturnsFalse()
        {
            Assert.False(BundleUILoader.TryLoadBundleUI(null, out var bundleUI));
            Assert.Null(bundleUI);
        }
    }
}
