/*
 * Reads the project editor mode from navigation query parameters, or takes it directly from a
 * caller that builds the parameters in code.
 */
using System;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ProjectEditor
{
    public class ProjectEditorNavigationParameters : RenravelNavigationParameters
    {
        public ProjectEditorMode ProjectEditorMode { get; private set; }

        public ProjectEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
            : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, "navigationUriQueryParameters");

            var projectEditorMode = navigationUriQueryParameters.GetValue<String>("ProjectEditorMode");
            // An absent or empty value leaves ProjectEditorMode at the enum's default value.
            if (projectEditorMode.IsNotEmpty())
            {
                ProjectEditorMode = projectEditorMode.ToEnum<ProjectEditorMode>();
            }
        }

        /// <summary>
        /// Uses the base's parameterless constructor, so no query parameters are copied.
        /// </summary>
        public ProjectEditorNavigationParameters(ProjectEditorMode projectEditorMode)
        {
            ProjectEditorMode = projectEditorMode;
        }
    }
}
