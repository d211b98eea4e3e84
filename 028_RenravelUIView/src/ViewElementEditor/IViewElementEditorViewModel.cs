/*
 * Declares the main view element editor. It is an editor that accepts
 * ViewElementEditorNavigationParameters and provides a project. It also exposes a behavior edit
 * command, an ignored-on-preview flag and a handler for tab selection.
 */
using Prism.Commands;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.Entity;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IViewElementEditorViewModel : IEditorViewModel, IAcceptsParameters<ViewElementEditorNavigationParameters>, IProjectProviderViewModel
    {
        DelegateCommand<ProcessEntityDefinitionProperty> EditBehaviorCommand { get; set; }

        /// <summary>
        /// Takes the tab item that has just been selected in the editor's tab control.
        /// </summary>
        void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem);
        bool IsIgnoredOnPreview { get; set; }
    }
}
