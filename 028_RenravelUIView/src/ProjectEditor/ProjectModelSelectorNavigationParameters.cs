/*
 * Carries the ProjectEditorMode for model-selector navigation. It can be read back from Prism
 * NavigationParameters or built directly from a mode value when navigating in code.
 */
namespace Renravel.UI.View.ProjectEditor
{
    using System;
    using Renravel.Common.Utility;
    using Infrastructure.Navigation;
    using Prism.Regions;

    public class ProjectModelSelectorNavigationParameters : RenravelNavigationParameters
    {
        public ProjectEditorMode ProjectEditorMode { get; private set; }

        public ProjectModelSelectorNavigationParameters(NavigationParameters navigationUriQueryParameters)
            : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            // The query value is looked up under the property's own name, "ProjectEditorMode".
            var projectEditorModeValue = navigationUriQueryParameters.GetValue<string>(nameof(ProjectEditorMode));
            // When the value is missing or empty, ProjectEditorMode keeps the enum's default
            // value.
            if (projectEditorModeValue.IsNotEmpty())
            {
                ProjectEditorMode = projectEditorModeValue.ToEnum<ProjectEditorMode>();
            }
        }

        /// <summary>
        /// This overload relies on the base type's parameterless constructor and sets only the
        /// mode.
        /// </summary>
        public ProjectModelSelectorNavigationParameters(ProjectEditorMode projectEditorMode)
        {
            ProjectEditorMode = projectEditorMode;
        }
    }
}
