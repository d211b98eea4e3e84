using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using VelroLor.Grammar.Common.Configuration;
using VelroLor.Grammar.Common.Interface;
using Xunit;

// The gateways share one cached parser per grammar and the grammar parts append to one exception log file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grammar.Tests
{
    /// <summary>
    /// Lays out an IL folder the way the studio's build does (IL/&lt;library&gt;/...) and the settings
    /// RenravelLibrary.GenerateLibraryCSharp hands every gateway; records what the parser logs.
    /// </summary>
    internal sealed class GrammarBuildHarness : ILogger, IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "grammar-tests-" + Guid.NewGuid().ToString("N"));
        public readonly List<BuildErrorEventArgs> Errors = new List<BuildErrorEventArgs>();
        public bool? Succeeded;
        public readonly ParserSettings Settings;

        public GrammarBuildHarness(string libraryName = "Sales")
        {
            Settings = new ParserSettings
            {
                InputPath = Path.Combine(Root, "IL", libraryName),
                OutputPath = Path.Combine(Root, "CSharp"),
                Project = new ProjectSettings { ProjectId = "p1", ProjectName = "Shop", GroupName = "Acme", LibraryName = libraryName, RenravelProvidedFullyQualifiedNames = new List<string> { "Renravel.Security.SecurityGroup", "Renravel.Security.User" } },
                Build = new BuildSettings { IsImplementation = true, WebBuild = true },
                IdentityToken = new IdentityTokenSettings { QualifiedName = "Security.Identity.User", UniqueIdentifierType = "String" },
                EntityClassification = new EntityClassificationSettings { UiEntities = new List<string>(), EventEntities = new List<string>(), ReadOnlyEntities = new List<string>() },
                Debug = new DebugSettings(),
                ServiceSettings = new ServiceSettings { ServiceModels = new List<string>() },
                ViewElementSettings = new ViewElementSettings()
            };
            Directory.CreateDirectory(Settings.InputPath);
        }

        /// <summary>Writes one model's IL text as the build service names it.</summary>
        // As the studio's build runs a gateway: logger registered for the parse only.
        public bool Parse(IParserGateway gateway)
        {
            gateway.RegisterLogger(this);
            try
            {
                return gateway.Parse(Settings);
            }
            finally
            {
                gateway.UnregisterLogger();
            }
        }

        public void WriteIl(string fileName, string text) => File.WriteAllText(Path.Combine(Settings.InputPath, fileName), text);

        /// <summary>The generated file whose name ends so (the writers join paths with '\').</summary>
        public string Output(string nameEnd) =>
            File.ReadAllText(Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Single(f => f.Replace('\\', '/').EndsWith(nameEnd)));

        public LoggerVerbosity Verbosity { get; set; }
        public string Parameters { get; set; }

        public void Initialize(IEventSource eventSource)
        {
            eventSource.ErrorRaised += (sender, e) => Errors.Add(e);
            eventSource.BuildFinished += (sender, e) => Succeeded = e.Succeeded;
        }

        public void Shutdown()
        {
        }

        public void Dispose()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }
}
