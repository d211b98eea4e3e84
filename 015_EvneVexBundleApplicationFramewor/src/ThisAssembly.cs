using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

/// <summary>
/// Provides information about this assembly as authored in git.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.3.37.35081")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly {
	/// <summary>
	/// The version of this assembly.
	/// </summary>
	internal const string AssemblyVersion = "3.11.0.0";

	/// <summary>
	/// The file version of this assembly.
	/// </summary>
	internal const string AssemblyFileVersion = "3.11.501.64449";

	/// <summary>
	/// The informational version of this assembly.
	/// </summary>
	internal const string AssemblyInformationalVersion = "3.11.501+c1fb68ef17";

	/// <summary>
	/// The friendly name for this project.
	/// </summary>
	internal const string AssemblyName = "EvneVex.BundleApplicationFramework";

	/// <summary>
	/// The title for this project.
	/// </summary>
	internal const string AssemblyTitle = "EvneVex.BundleApplicationFramework";

	/// <summary>
	/// The configuration used to build this binary.
	/// </summary>
	internal const string AssemblyConfiguration = "Release";

	/// <summary>
	/// The Git commit ID for this binary.
	/// </summary>
	internal const string GitCommitId = "c1fb68ef1775e99f6cd7e9b64cef9f1864d5bd6c";

	/// <summary>
	/// The Git commit date for this binary.
	/// </summary>
	internal static readonly DateTime GitCommitDate = new DateTime(637715848560000000L, DateTimeKind.Utc);

	/// <summary>
	/// Indicates whether the build was produced in a public context because it is a pull request build that the project
	/// maintainers trust or it is a build of a branch and the project maintainers considers public builds to be stable.
	/// </summary>
	internal const bool IsPublicRelease = true;

	/// <summary>
	/// Indicates whether the build was produced for a pre-release context.
	/// </summary>
	internal const bool IsPrerelease = false;

	/// <summary>
	/// Public key.
	/// </summary>
	internal const string PublicKey = "0024000004800000940000000602000000240000525341310004000001000100439ee9ae5df6b16edb31065671354356a2001a786d4d0c11d096d4e0fa8fefc93df0ad1f9a77908ca96271a9a764ea8ec853e4cfd7fd8f14292ba525aa3007a36afe57c2833d63de71619a6312e3cdb19558e8b760977099e782dd0bfd000af597dfe1549d44d6635ff83557bb04f4f5d0d430ad2668858f2db7b93dbea3ade8";

	/// <summary>
	/// Public key token.
	/// </summary>
	internal const string PublicKeyToken = "256b3414dfa97718";

	/// <summary>
	/// Root namespace of this project.
	/// </summary>
	internal const string RootNamespace = "EvneVex.BundleApplicationFramework";
}
