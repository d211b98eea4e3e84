using System;

namespace Renravel.UI.View.BuildProject
{
    /// <summary>
    /// Provides data for the build complete event.
    /// </summary>
    public class BuildCompleteEventArgs : EventArgs
    {
        #region PROPERTIES

        /// <summary>
        /// Gets the type of build that was the result of the build.
        /// </summary>
        public BuildType BuildType { get; private set; }

        /// <summary>
        /// Gets a value indicating whether or not the build was successful.
        /// </summary>
        public bool Successful { get; private set; }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Instantiates and returns a new instance of the <see cref="BuildCompleteEventArgs"/> class.
        /// </summary>
        /// <param name="buildType">The type of build that was the result of the build.</param>
        /// <param name="successful">Indicates whether or not the build was successful.</param>
        public BuildCompleteEventArgs(BuildType buildType, bool successful)
        {
            // Both values are set once here and only privately settable, so a handler sees the
            // build result as it stood when the event was raised.
            BuildType = buildType;
            Successful = successful;
        }

        #endregion
    }
}
