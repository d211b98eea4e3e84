/*
 * Declares the properties editor for an element pack diagram node, linked to a container editor
 * view model and a ChangeMonitor.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;


namespace Renravel.UI.View.ViewEditorCommon
{
    public interface IElementPackPropertiesEditorViewModel : 
        IDataEditorViewModel
    {
        ChangeMonitor ChangeMonitor { get; set; }
        ViewElementPackDiagramNode ViewElementPackDiagramNode { get; set; }
        ViewElementContainerEditorViewModelBase ViewElementContainerViewModel { get; set; }
    }
}
