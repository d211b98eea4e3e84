/*
 * Declares the properties editor for a list view element diagram node, linked to a container
 * editor view model and a ChangeMonitor.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    public interface IListViewElementPropertiesEditorViewModel : 
        IDataEditorViewModel
    {
        ChangeMonitor ChangeMonitor { get; set; }
        ViewElementContainerEditorViewModelBase ViewEditorViewModel { get; set; }
        ListViewElementDiagramNode ViewElementDiagramNode { get; set; }
    }
}
