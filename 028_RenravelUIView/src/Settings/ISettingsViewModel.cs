/*
 * Declares the settings view model. It covers the build path, installing a project license and its
 * identifier, and entry of an encryption key. It also holds commands over trace processes: open
 * one as a process or entity, remove one, or remove all.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Process;
using MiriRa.Project;
using System.Security;
using System.Windows.Controls;
using Prism.Commands;

namespace Renravel.UI.View.Settings
{
    public interface ISettingsViewModel : IDataEditorViewModel 
    {
        bool AreEncryptionSettingsAvailable { get; }
        string BuildPath { get; set; }
        /// <summary>
        /// Write-only: a key can be handed in as a SecureString but never read back here;
        /// IsEncryptionKeyProvided and IsEncryptionKeyChanged report its state instead.
        /// </summary>
        SecureString EncryptionKey { set; }
        string RenravelStatus { get; set; }
        DelegateCommand InstallProjectLicenseCommand { get; set; }
        bool IsEncryptionKeyProvided { get; }
        bool IsEncryptionKeyChanged { get; set; }
        bool IsRemoveAllButtonVisible { get; set; }
        DelegateCommand<IProcessDefinition> NavigateToEntityCommand { get; set; }
        DelegateCommand<IProcessDefinition> NavigateToProcessCommand { get; set; }
        string ProjectProductIdentifier { get; set; }
        DelegateCommand RemoveAllCommand { get; set; }
        DelegateCommand<IProcessDefinition> RemoveTraceProcessCommand { get; set; }
        /// <summary>
        /// Receives both the newly selected and the previously selected TabItem from the settings
        /// tab control.
        /// </summary>
        void HandleSettingsTabControlSelectionChanged(
            TabItem newTabItem,
            TabItem oldTabItem);
    }
}
