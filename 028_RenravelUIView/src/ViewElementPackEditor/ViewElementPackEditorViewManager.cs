 /*
  * Hosts the pack editor's diagram surface inside the view and keeps it in step with the view
  * model. Initialize builds a surface from the current DiagramModel before the base initialization
  * runs, and each later DiagramModel change notification builds and shows a new one. SelectNode
  * finds a model node by predicate, expands its parents, then through the view's dispatcher
  * rearranges the diagrams, scrolls to the node's element and selects it.
  */
 using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Renravel.Common.Extension;
using MiriRa.View;
using Renravel.UI.View.ViewEditorCommon;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using ObjectExtensions = System.ObjectExtensions;

namespace Renravel.UI.View.ViewElementPackEditor
{
    public class ViewElementPackEditorViewManager : ViewElementContainerEditorViewManagerBase
    {
        /// <summary>
        /// The surface currently on screen; it is replaced on every CreateDiagramSurface call, so
        /// selection methods always act on the latest one.
        /// </summary>
        private DiagramSurface _diagramSurface;

        /// <summary>
        /// A view model of any other type makes this cast throw InvalidCastException.
        /// </summary>
        private new ViewElementPackEditorViewModel ViewModel => (ViewElementPackEditorViewModel)base.ViewModel;

        public ViewElementPackEditorViewManager(ViewElementContainerEditorView view) : base(view)
        {

        }

        public override void Initialize()
        {
            CreateDiagramSurface(ViewModel.DiagramModel);
            base.Initialize();
        }

        public override void UnselectAllNodes()
        {
            _diagramSurface.SelectedItem = null;
        }

        public override bool SelectNode(Func<ViewDiagramNode, bool> predicate)
        {
            var node = ViewModel.DiagramModel.Nodes.OfType<ViewDiagramNode>().FirstOrDefault(predicate);
            if (node == null)
                return false;

            var nodeElement = _diagramSurface.DiagramElements.OfType<DiagramNodeElement>().FirstOrDefault(element => element.Node == node);
            // Parents are expanded as soon as the node is found, even if no element matches it
            // below.
            node.ExpandParents();

            // The node exists in the model but has no element on the surface, so nothing is
            // selected.
            if (nodeElement == null)
                return false;

            View.Dispatcher.ExecAction(() =>
            {
                ViewModel.ArrangeAllDiagrams(false);
                ScrollIntoView(_diagramSurface, nodeElement);
                _diagramSurface.SelectedElement = nodeElement;
            });
            // True means both the node and its element were found.
            return true;
        }

        protected override void HandleViewModelPropertyChangedEvent(object sender, PropertyChangedEventArgs eventArgs)
        {
            base.HandleViewModelPropertyChangedEvent(sender, eventArgs);

            var propertyName = eventArgs.PropertyName;
            // Other property changes only go through the base handler; the surface is rebuilt only
            // for DiagramModel.
            if (propertyName == ViewModel.GetPropertyName(model => model.DiagramModel))
            {
                CreateDiagramSurface(ViewModel.DiagramModel);
            }
        }

        protected override DiagramSurface CreateDiagramSurface(ViewDiagramModel diagramModel, string diagramName = null)
        {
            _diagramSurface = base.CreateDiagramSurface(diagramModel);
            // Setting Content swaps the new surface in place of the previous one.
            View.ViewDiagramContent.Content = _diagramSurface;
            return _diagramSurface;
        }
    }
}
