/*
 * Declares the service reference editor view model, which accepts
 * ServiceReferenceEditorNavigationParameters and tracks the selected tab item and the default tab
 * type.
 */
using MiriRa.Process;
using MiriRa.View;
using System;
using MiriRa;
using MiriRa.Common;
using MiriRa.VariableDefinition;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.Project;
using Prism.Commands;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IServiceReferenceEditorViewModel 
        : IEditorViewModel,
        IAcceptsParameters<ServiceReferenceEditorNavigationParameters>
    {
        ModelEditorTabItem SelectedEditorTabItem { get; set; }
        ModelEditorTabItemType DefaultTabItem { get; set; }
        /// <summary>
        /// A settable Action with no value given here, so it can be null when invoked.
        /// </summary>
        Action AdditionalInitializationAction { get; set; }

        /// <summary>
        /// Called with the tab the view reports as newly selected.
        /// </summary>
        void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem);
    }
}
