/*
 * Declares a diagram component for a view element's editor. It exposes the diagram's width and
 * height, an expand state with its command, a command to arrange the diagram, a command that takes
 * a graph node, and LoadDiagram to load its content.
 */
using Prism.Commands;
using MiriRa.View;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IViewElementDetailDiagramViewModel : IViewElementEditorComponentViewModel
    {
        DelegateCommand ArrangeDiagramCommand { get; set; }
        double DiagramHeight { get; set; }
        double DiagramWidth { get; set; }
        DelegateCommand ExpandCommand { get; set; }
        bool IsExpanded { get; set; }
        DelegateCommand<ViewElementGraphNode> NodeNavigationCommand { get; set; }

        void LoadDiagram();
    }
}
