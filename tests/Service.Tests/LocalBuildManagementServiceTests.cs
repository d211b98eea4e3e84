/*
 * Drives the local build-management service against real files, MSBuild and the local web server.
 * A throwaway project is built, then rebuilt with a compile error. A folder holding a read-only
 * file is purged. An existing web site is looked up by name, and a single MSBuild error is turned
 * into an error message. The file tests work in their own GUID-named temp folders.
 */
using System;
using System.IO;
using Microsoft.Build.Framework;
using Renravel.LocalAuthorizationService;
using Renravel.LocalAuthorizationService.Api;
using Renravel.LocalAuthorizationService.Utility;
using Xunit;

namespace Service.Tests
{
    public class LocalBuildManagementServiceTests
    {
        /// <summary>
        /// xUnit creates the class once per test, so registration runs before every test, including
        /// those that never use MSBuild.
        /// </summary>
        public LocalBuildManagementServiceTests()
        {
            // As the service's Main does, before anything loads MSBuild.
            MsBuildWrapperUtil.RegisterMsBuild();
        }

        [Fact]
        public void BuildProjectCompilesTheProjectAndGivesItsCompilerErrors()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var projectFile = Path.Combine(folder, "Sample.csproj");
            // The single Compile item is Greeter.cs. OutputPath bin\$(Configuration)\ puts the
            // Debug build at bin\Debug\Sample.dll, which is checked below.
            File.WriteAllText(projectFile, "<Project ToolsVersion=\"14.0\" DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><OutputType>Library</OutputType><AssemblyName>Sample</AssemblyName><TargetFrameworkVersion>v4.5</TargetFrameworkVersion><OutputPath>bin\\$(Configuration)\\</OutputPath></PropertyGroup><ItemGroup><Compile Include=\"Greeter.cs\" /></ItemGroup><Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" /></Project>");
            File.WriteAllText(Path.Combine(folder, "Greeter.cs"), "public class Greeter { public string Hello() { return \"hi\"; } }");
            var service = new LocalBuildManagementService();

            var result = service.BuildProject(projectFile, "Build", "Debug");

            Assert.True(result.BuildSuccessful);
            Assert.Empty(result.BuildErrors);
            Assert.True(File.Exists(Path.Combine(folder, "bin", "Debug", "Sample.dll")));

            File.WriteAllText(Path.Combine(folder, "Greeter.cs"), "public class Greeter {\n public string Hello() { return missing; } }");

            // The same service instance runs the Rebuild target, and exactly one compiler error is
            // expected back.
            var failed = service.BuildProject(projectFile, "Rebuild", "Debug");

            Assert.False(failed.BuildSuccessful);
            var error = Assert.Single(failed.BuildErrors);
            Assert.Contains("missing", error.ErrorMessage);
            Assert.Equal(2, error.LineNumber);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PurgeDirectoryContentsEmptiesTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "bin", "Debug"));
            Directory.CreateDirectory(Path.Combine(folder, "obj"));
            var readOnlyFile = Path.Combine(folder, "bin", "Debug", "Library.dll");
            File.WriteAllText(readOnlyFile, "x");
            // The read-only attribute makes the purge remove a file that a plain File.Delete would
            // refuse.
            File.SetAttributes(readOnlyFile, FileAttributes.ReadOnly);

            new LocalBuildManagementService().PurgeDirectoryContents(folder);

            // Purging empties the folder but keeps it, so the test deletes the folder itself
            // afterwards.
            Assert.True(Directory.Exists(folder));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
            Directory.Delete(folder);
        }

        [Fact]
        public void ExistingWebSiteIsNotCreatedAgainAndGivesItsPortAndUrl()
        {
            // The site is added through Microsoft.Web.Administration before the service looks, so
            // CreateWebSite must report false for the existing name.
            Microsoft.Web.Administration.ServerManager.OpenRemote("localhost").Sites.Add("Sample", Path.GetTempPath(), 8081);
            var service = new LocalBuildManagementService();

            Assert.False(service.CreateWebSite("localhost", "Sample", Path.GetTempPath(), "Sample", "secret"));
            Assert.Equal(8081, service.RetrieveWebsitePortNumber("localhost", "Sample"));
            Assert.Equal("http://localhost:8081/", service.RetrieveWebsiteUrl("localhost", "Sample"));
            // A site name that does not exist gives null rather than an exception.
            Assert.Null(service.RetrieveWebsiteUrl("localhost", "Missing"));
        }

        /// <summary>
        /// Each row gives a source path and the sub-category and component expected from it. A file
        /// under Controllers\Orders named OrderEntryController becomes View Behavior and
        /// OrderEntry. A file under Utility becomes Web (Utility) and Formatting. An empty path
        /// gives Web and an empty component.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Build\CSharp\Web\Controllers\Orders\OrderEntryController.cs", "View Behavior", "OrderEntry")]
        [InlineData(@"C:\Build\CSharp\Web\Utility\Formatting.cs", "Web (Utility)", "Formatting")]
        [InlineData("", "Web", "")]
        public void BuildErrorBecomesErrorMessageOfItsComponent(string file, string subCategory, string component)
        {
            var messages = new System.Collections.Generic.List<CSharpErrorMessage>();

            new StringLoggerEventRedirector(messages).ForwardEvent(new BuildErrorEventArgs(null, "CS0103", file, 12, 5, 0, 0, "The name 'x' does not exist", null, null) { ProjectFile = Path.Combine("Build", "Sample.Web.csproj") });

            var message = Assert.Single(messages);
            Assert.Equal(subCategory, message.SubCategory);
            Assert.Equal(component, message.ComponentDisplay);
            Assert.Equal("Sample.Web", message.Library);
            Assert.Equal(12, message.LineNumber);
            Assert.Equal(5, message.ColumnNumber);
        }
    }
}
