using System;
using System.ComponentModel;

using Prism.Commands;
using Prism.Events;
using Prism.Regions;

using Renravel.Common.ServiceLocation;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// An IViewModel with common properties specific to editiing a model
    /// </summary>
    public interface IEditorViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Get-only in this contract, so the edited component cannot be replaced through the
        /// interface.
        /// </summary>
        IEditableComponent EditableComponent { get;  }

        /// <summary>
        /// Returns true if the model underlying the editor has never been saved.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is model has never been saved; otherwise, <c>false</c>.
        /// </value>
        bool HasNeverBeenSaved { get; set; }

        /// <summary>
        ///   <c>true</c> if this instance is dirty.
        /// </summary>
        bool IsDirty { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is latest version.
        /// Value is true if the current version of this view
        /// is the same as the version in the repository.
        /// </summary>
        bool IsLatestVersion { get; }

        /// <summary>
        /// Gets or sets the save command which can be invoked by the user to 
        /// save the model to backing store
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        DelegateCommand SaveCommand { get; set; }

        /// <summary>
        /// Gets or sets the control file status.
        /// </summary>
        /// <value>
        /// The control file status.
        /// </value>
        Dal.Interface.VersionControlStatusInfo VersionControlStatusInfo { get; set; }

        /// <summary>
        /// Publishes the OnModelPropertiesUpdated event, which triggers a listener to 
        /// update the EditableEntity.  Then publishes the OnModelNamespceUpdated and 
        /// OnModelPropertyChanging events.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Triggers an asynchronous update of the editor's version control status.
        /// </summary>
        void UpdateVersionControlStatus(bool synchronous = false);

        /// <summary>
        /// Uses plain EventArgs, so handlers get no detail about the save from the event arguments.
        /// Any detail must be read from the editor itself.
        /// </summary>
        event EventHandler OnSaveModel;

    }
}
