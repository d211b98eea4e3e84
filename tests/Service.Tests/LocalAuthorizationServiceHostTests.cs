/*
 * Checks the host's two guards on creating the build-management host. A second creation on the
 * same host throws InvalidOperationException, and a creation after Dispose throws
 * ObjectDisposedException.
 */
using System;
using Renravel.LocalAuthorizationService;
using Renravel.LocalAuthorizationService.Api;
using Xunit;

namespace Service.Tests
{
    public class LocalAuthorizationServiceHostTests
    {
        [Fact]
        public void HostIsCreatedOnlyOnce()
        {
            using (var host = new LocalAuthorizationServiceHost())
            {
                host.CreateBuildManagementHost<LocalBuildManagementService>();

                // The first call above succeeded, so this throw comes from the repeated creation
                // alone.
                Assert.Throws<InvalidOperationException>(() => host.CreateBuildManagementHost<LocalBuildManagementService>());
            }
        }

        [Fact]
        public void DisposedHostCannotBeCreated()
        {
            var host = new LocalAuthorizationServiceHost();
            host.Dispose();

            Assert.Throws<ObjectDisposedException>(() => host.CreateBuildManagementHost<LocalBuildManagementService>());
        }
    }
}
