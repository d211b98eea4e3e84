/*
 * Runs an action only when no editor open in the primary workspace region has unsaved changes it
 * could save now; otherwise it shows an alert naming those editors' components and does not run
 * the action. Each call first stores the message and action in fields.
 */
using System.Collections.Generic;
using Renravel.Common.Utility;
using MiriRa.Common;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure;
using Renravel.Infrastructure.UserInterface;
using Prism.Regions;
using System;
using System.Linq;
using ConfirmationResult = Renravel.Infrastructure.UserInterface.ConfirmationResult;

namespace Renravel.UI.View
{
    public class SaveModelPromptHelper
    {
        private readonly IRegionManager _primaryWorkspaceRegionManager;
        /// <summary>
        /// Overwritten on every call to TryPerformAction.
        /// </summary>
        private Action _action;
        private string _warningMessage;

        public SaveModelPromptHelper(IRegionManager primaryWorkspaceRegionManager)
        {
            _primaryWorkspaceRegionManager = primaryWorkspaceRegionManager;
        }

        public void TryPerformAction(string warningMessage,
                                     Action action)
        {
            Guard.EmptyArgument(warningMessage, "warningMessage");
            Guard.NullArgument(action, "action");

            _warningMessage = warningMessage;
            _action = action;

            var dirtyProviders = new List<INamespaceProvider>();

            // The as-cast turns views that are not IEditorViewModel into null, and the null check
            // below skips them.
            foreach (var viewModel in _primaryWorkspaceRegionManager.Regions[RegionNames.PrimaryWorkSpace].Views
                                                                    .Select(x => x as IEditorViewModel))
            {
                // A view counts only if it is dirty, shows the latest version and its save command
                // can run right now; for example, a dirty editor on an older version is not
                // listed.
                if (viewModel != null && viewModel.IsDirty && viewModel.IsLatestVersion && viewModel.SaveCommand.CanExecute())
                {
                    dirtyProviders.Add(viewModel.EditableComponent);
                }
            }

            if (dirtyProviders.IsNotEmpty())
            {
                // In this branch the stored action is not called here; the dialog gets the message
                // and the list of dirty components.
                ConfirmationDialogService.Current.Show(ConfirmationType.Alert, _warningMessage, dirtyProviders, null);
            }
            else
            {
                // No dirty editor was found, so the action runs immediately.
                _action();
            }
        }
    }
}
