/*
 * Holds the data that a project-location control's template binds to: the project definition, a
 * location-available flag that starts false, and a derived check for whether the project's
 * location type is Team Foundation Server.
 */
namespace Renravel.UI.Common.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using MiriRa.Project;

    public class RenravelProjectLocation : Control
    {
        public static readonly DependencyProperty IsLocationAvailableProperty =
            DependencyProperty.Register("IsLocationAvailable",
                                        typeof(bool),
                                        typeof(RenravelProjectLocation),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Typed as IProjectDefinition and null until it is bound or set.
        /// </summary>
        public static readonly DependencyProperty ProjectDefinitionProperty =
            DependencyProperty.Register("ProjectDefinition",
                                        typeof(IProjectDefinition),
                                        typeof(RenravelProjectLocation),
                                        new PropertyMetadata(null));

        public IProjectDefinition ProjectDefinition
        {
            get => (IProjectDefinition)GetValue(ProjectDefinitionProperty);
            set => SetValue(ProjectDefinitionProperty, value);
        }

        public bool IsProjectUnderVersionControl
        {
            // Recomputed on every read and not a dependency property, so no change notice is
            // raised when ProjectDefinition changes; a null definition gives false.
            get
            {
                return ProjectDefinition != null && ProjectDefinition.LocationDco.LocationType == Renravel.Common.Configuration.LocationType.TeamFoundationServer;
            }
        }

        public bool IsLocationAvailable
        {
            get => (bool)GetValue(IsLocationAvailableProperty);
            set => SetValue(IsLocationAvailableProperty, value);
        }

    }
}
