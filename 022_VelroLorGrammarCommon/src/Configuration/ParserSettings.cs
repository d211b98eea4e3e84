using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the parser settings that will be used to generate source code
    /// </summary>
    public class ParserSettings : IParserSettings
    {
        #region Implementation

        /// <summary>
        /// Gets or sets the path that holds the various model files to parse and generate from
        /// </summary>
        public string InputPath { get; set; }

        /// <summary>
        /// Gets or sets the output path where the generated files will be placed
        /// </summary>
        public string OutputPath { get; set; }

        #endregion

        #region Concrete

        /// <summary>
        /// Gets or sets the project settings
        /// </summary>
        public IProjectSettings Project { get; set; }

        /// <summary>
        /// Gets or sets the build settings
        /// </summary>
        public IBuildSettings Build { get; set; }

        /// <summary>
        /// Gets or sets the identity token settings
        /// </summary>
        public IIdentityTokenSettings IdentityToken { get; set; }

        /// <summary>
        /// Gets or sets the entity classification settings
        /// </summary>
        public IEntityClassificationSettings EntityClassification { get; set; }

        /// <summary>
        /// Gets or sets the debug settings
        /// </summary>
        public IDebugSettings Debug { get; set; }

        /// <summary>
        /// Gets or sets the service settings
        /// </summary>
        public IServiceSettings ServiceSettings { get; set; }

        /// <summary>
        /// Gets or sets the view element settings
        /// </summary>
        public IViewElementSettings ViewElementSettings { get; set; }

        #endregion
    }
}
