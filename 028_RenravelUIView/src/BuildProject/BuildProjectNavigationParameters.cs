using System;
using Renravel.Infrastructure.Navigation;
using Renravel.Common.Utility;
using Prism.Regions;

namespace Renravel.UI.View.BuildProject
{
    /// <summary>
    /// Defines parameters that need to exist when navigating to the project view.
    /// </summary>
    public class BuildProjectNavigationParameters : RenravelNavigationParameters
    {
        #region PROPERTIES
        /// <summary>
        /// Gets/Sets the type of build that the build project view needs to perform.
        /// </summary>
        public BuildType BuildType { get; set; }

        /// <summary>
        /// When true, the view is expected to start the build without the user pressing a button;
        /// false unless the navigation query sets it.
        /// </summary>
        public bool AutoBuild { get; set; }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Instantiates and returns a new instance of the <see cref="BuildProjectNavigationParameters"/> class.
        /// </summary>
        public BuildProjectNavigationParameters()
        {
            // A parameterless instance always requests the default build type.
            BuildType = BuildType.Default;
        }

        public BuildProjectNavigationParameters(NavigationParameters navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            // Both values arrive as strings from the navigation query; a missing or empty entry
            // leaves the property at its default.
            string buildTypeString = navigationUriQueryParameters.GetValue<string>("BuildType");
            string autoBuildString = navigationUriQueryParameters.GetValue<string>("AutoBuild");

            if (buildTypeString.IsNotEmpty())
            {
                // Any non-empty build type text is converted to the enum here, with no fallback
                // shown for text that names no member.
                BuildType = buildTypeString.ToEnum<BuildType>();
            }

            if (autoBuildString.IsNotEmpty())
            {
                // Boolean.Parse accepts only "True" or "False", ignoring case; any other non-empty
                // text throws FormatException.
                AutoBuild = Boolean.Parse(autoBuildString);
            }
        }

        #endregion
    }
}
