using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.Project
{
    /// <summary>
    /// &lt;auto-generated&gt;
    /// This class contains the members for the ProjectDisplaySettings class.
    /// &lt;/auto-generated&gt;
    /// </summary>
    public class ProjectDisplaySettings : IProjectDisplaySettings
    {
        #region Private Fields...

        /// <summary>
        /// Every property reads and writes straight through to this carrier, so no value is cached
        /// here and changes made elsewhere to the same carrier show up at once.
        /// </summary>
        private readonly ProjectDco _projectDco;

        #endregion

        #region Public Properties...

        #region DefaultContentPath

        /// <summary>
        /// Sets or gets the DefaultContentPath of the ProjectDisplaySettings.
        /// </summary>
        /// <value>The DefaultContentPath.</value>
        public string DefaultContentPath
        {
            // Nothing is validated or defaulted in this wrapper; a null or empty path is stored
            // and returned as given.
            get => _projectDco.DefaultContentPath;
            set => _projectDco.DefaultContentPath = value;
        }

        #endregion // DefaultContentPath

        #region DefaultLocale

        /// <summary>
        /// Sets or gets the DefaultLocale of the ProjectDisplaySettings.
        /// </summary>
        /// <value>The DefaultLocale.</value>
        public string DefaultLocale
        {
            get => _projectDco.DefaultLocale;
            set => _projectDco.DefaultLocale = value;
        }

        #endregion // DefaultLocale

        #region DefaultTheme

        /// <summary>
        /// Sets or gets the DefaultTheme of the ProjectDisplaySettings.
        /// </summary>
        /// <value>The DefaultTheme.</value>
        public string DefaultTheme
        {
            get => _projectDco.DefaultTheme;
            set => _projectDco.DefaultTheme = value;
        }

        #endregion // DefaultTheme

        #region DefaultSpinner

        /// <summary>
        /// Sets or gets the spinner definition to be used when loading portal on server.
        /// </summary>
        /// <value>The DefaultSpinner.</value>
        public string DefaultSpinner
        {
            // Stored as an opaque string; this class does not interpret or check the spinner
            // definition.
            get => _projectDco.DefaultSpinner;
            set => _projectDco.DefaultSpinner = value;
        }

        #endregion // DefaultSpinner

        #region DefaultViewSize

        /// <summary>
        /// Sets or gets the DefaultViewSize of the ProjectDisplaySettings.
        /// </summary>
        /// <value>The DefaultViewSize.</value>
        public string DefaultViewSize
        {
            get => _projectDco.DefaultViewSize;
            set => _projectDco.DefaultViewSize = value;
        }

        #endregion // DefaultViewSize

        #region PrintTheme

        /// <summary>
        /// Sets or gets the print theme setting of the project.
        /// </summary>
        /// <value>The PrintTheme.</value>
        public string PrintTheme
        {
            get => _projectDco.PrintTheme;
            set => _projectDco.PrintTheme = value;
        }

        #endregion // PrintTheme

        #endregion // Public Properties...

        #region Constructors...

        /// <summary>
        /// Initializes a new instance of the &lt;see cref="ProjectDisplaySettings" /&gt; class.
        /// </summary>
        /// <param name="projectDco">The project DCO.</param>
        public ProjectDisplaySettings(ProjectDco projectDco)
        {
            // The carrier is kept by reference, not copied, and is not checked for null, so a null
            // argument only fails on the first property access.
            _projectDco = projectDco;
        }

        #endregion
    }
}
