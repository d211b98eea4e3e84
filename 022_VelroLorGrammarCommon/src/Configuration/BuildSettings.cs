using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the build settings that will be used to generate source code
    /// </summary>
    public class BuildSettings : IBuildSettings
    {
        /// <summary>
        /// Gets or sets whether or not the project is an implementation build
        /// </summary>
        public bool IsImplementation { get; set; }

        /// <summary>
        /// Gets or sets whether or not this is a web build
        /// </summary>
        public bool WebBuild { get; set; }

        /// <summary>
        /// Gets or sets whether or not this is a unit test build
        /// </summary>
        public bool UnitTestBuild { get; set; }

        /// <summary>
        /// Gets or sets whether or not the project has enabled batch processing
        /// </summary>
        public bool IsBatchProcessingEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether or not this is a debug build
        /// </summary>
        public bool DebugBuild { get; set; }

        /// <summary>
        /// Gets or sets whether or not to generate the repository
        /// </summary>
        public bool GenerateRepository { get; set; }
    }
}
