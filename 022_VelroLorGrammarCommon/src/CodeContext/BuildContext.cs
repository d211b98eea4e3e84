using System;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.CodeContext
{
    /// <summary>
    /// Represents <see cref="IBuildSettings"/> as part of the context to the generator, allowing for a level of indirection and detaching the source generator from the settings architecture
    /// </summary>
    public class BuildContext : ICloneable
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

        /// <summary>
        /// Initializes a default buildContext
        /// </summary>
        public BuildContext()
        {
        }

        /// <summary>
        /// Creates a BuildContext from the BuildSettings
        /// </summary>
        /// <param name="buildSettings">The build settings to use to create this context</param>
        public BuildContext(IBuildSettings buildSettings)
        {
            // When the settings are null, every flag is left at false, just as the parameterless
            // constructor leaves it.
            if (buildSettings != null)
            {
                this.IsImplementation = buildSettings.IsImplementation;
                this.WebBuild = buildSettings.WebBuild;
                this.UnitTestBuild = buildSettings.UnitTestBuild;
                this.IsBatchProcessingEnabled = buildSettings.IsBatchProcessingEnabled;
                this.DebugBuild = buildSettings.DebugBuild;
                this.GenerateRepository = buildSettings.GenerateRepository;
            }
        }

        /// <summary>
        /// Clones the build context
        /// </summary>
        /// <returns>An instance of the cloned build context</returns>
        public virtual object Clone()
        {
            // The copy is always a plain BuildContext, so a subclass must override Clone to keep
            // its own type and fields.
            var newBuildContext = new BuildContext();
            // The protected helper copies the fields and takes ref so that subclasses can reuse it
            // on their own new instance.
            Clone(ref newBuildContext, this);

            return newBuildContext;
        }

        /// <summary>
        /// Clones the BuildContext <paramref name="originalbuildContext"/> to <paramref name="newbuildContext"/>
        /// </summary>
        /// <param name="newbuildContext">The BuildContext to clone the the original into</param>
        /// <param name="originalbuildContext"><see cref="BuildContext"/> to use as the base for cloning</param>
        protected void Clone(ref BuildContext newbuildContext, BuildContext originalbuildContext)
        {
            // Every settable property has to be copied here; a flag added to the class but left
            // out of this method would silently revert to false on clone.
            newbuildContext.WebBuild = originalbuildContext.WebBuild;
            newbuildContext.DebugBuild = originalbuildContext.DebugBuild;
            newbuildContext.GenerateRepository = originalbuildContext.GenerateRepository;
            newbuildContext.IsBatchProcessingEnabled = originalbuildContext.IsBatchProcessingEnabled;
            newbuildContext.IsImplementation = originalbuildContext.IsImplementation;
            newbuildContext.UnitTestBuild = originalbuildContext.UnitTestBuild;
        }
    }
}
