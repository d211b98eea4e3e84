/*
 * Declares the environment list editor's bindings: the project the environments belong to, the
 * rows, and the commands on them.
 */
namespace Renravel.UI.View.DeploymentEnvironments
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Common.Configuration;
    using Renravel.Common.Extension;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Deployment;
    using MiriRa.Project;
    using Prism.Commands;
    using Prism.Regions;

    /// <summary>
    /// Defines the view model for the deployment environment list editor
    /// </summary>
    public interface IEnvironmentListEditorViewModel : IViewModel
    {
        IProjectDefinition ProjectDefinition { get; }
        /// <summary>
        /// Takes no parameter, unlike the row commands below.
        /// </summary>
        DelegateCommand AddEnvironmentCommand { get; }
        /// <summary>
        /// This command and the edit and delete commands each receive the
        /// DeploymentEnvironmentViewItem of the row they act on as their parameter.
        /// </summary>
        DelegateCommand<DeploymentEnvironmentViewItem> SetDefaultEnvironmentCommand { get; }
        DelegateCommand<DeploymentEnvironmentViewItem> EditEnvironmentCommand { get; }
        DelegateCommand<DeploymentEnvironmentViewItem> DeleteEnvironmentCommand { get; }
        /// <summary>
        /// Settable, so the whole list can be swapped instead of edited item by item.
        /// </summary>
        ObservableCollection<DeploymentEnvironmentViewItem> Environments { get; set; }
    }
}
