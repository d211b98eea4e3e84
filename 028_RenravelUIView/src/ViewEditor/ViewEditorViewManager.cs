/*
 * Hosts one diagram surface per page region of a view editor, keyed by region name, and keeps
 * selection consistent across these surfaces. The surfaces are built from the view model's
 * RegionDiagramModels on Initialize, and rebuilt whenever that property changes; the "Header",
 * "Region", "Content" and "Footer" entries are placed into the matching slot of the region layout.
 * When the selection changes on one surface, selected elements on the other surfaces are
 * deselected. A set records those surfaces so that the selection events this deselection raises
 * are ignored. A view-wide mouse-down handler clears all selection and raises the page-selected
 * command, except for a click that HandleNonHandleNoContextSwitchMouseDownEvent has already taken.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JetBrains.Annotations;
using Renravel.Common.Extension;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ViewEditorCommon;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.View.ViewEditor
{
    public class ViewEditorViewManager : Renravel.UI.View.ViewEditorCommon.ViewElementContainerEditorViewManagerBase
    {
		#region Properties

        /// <summary>
        /// Casts the base view model to the editor's own type; it is null while the base has none,
        /// and only CreateDiagramSurfaces and MouseDownHandlerProxy check for that.
        /// </summary>
        [CanBeNull]
        private ViewEditorViewModel ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return (ViewEditorViewModel)base.ViewModel;
            }
        }

        #endregion

        #region Construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewEditorViewManager([NotNull] ViewElementContainerEditorView view)
            : base(view)
        {
            _selectedElementDiagrams = new HashSet<DiagramSurface>();
            // Passing true for handledEventsToo makes MouseDownHandlerProxy run even after a child
            // element has marked the click handled, so every click on the view reaches it.
            View.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(MouseDownHandlerProxy), true);
        }

        #endregion

        #region Instance Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize()
        {
            // _diagramSurfaces stays null until this call, and UnselectAllNodes, SelectNode and
            // the diagram mouse handler would throw on it before then.
            CreateDiagramSurfaces();

            base.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void UnselectAllNodes()
        {
            // Only surfaces in the current dictionary are cleared; surfaces from before a rebuild
            // are no longer reachable here.
            foreach (var diagramSurface in _diagramSurfaces.Values)
            {
                diagramSurface.SelectedItem = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void HandleNonHandleNoContextSwitchMouseDownEvent(object sender, [NotNull] MouseButtonEventArgs eventArgs)
        {
	        base.HandleNonHandleNoContextSwitchMouseDownEvent(sender, eventArgs);

            // Tells MouseDownHandlerProxy, which sees the same click on the view, to skip clearing
            // the selection and raising PageSelected once; the proxy sets the flag back to true.
            _handleMouseDown = false;
        }

        /// <summary>
        /// Takes the first ViewDiagramNode matching the predicate in each region model, then looks
        /// on every surface for the element that shows that node. A region named "Content" opens
        /// the expander named "ExpanderContent". Returns true at the first match, with the rest of
        /// the work handed to the dispatcher. Returns false when no region has a matching node or
        /// no surface shows it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool SelectNode(Func<MiriRa.View.ViewDiagramNode, bool> predicate)
        {
	        foreach (var regionDiagramModel in ViewModel.RegionDiagramModels)
	        {
                var viewDiagramModel = regionDiagramModel.Value;

                var searchRegionName = regionDiagramModel.Key;
                var searchViewDiagramNode = viewDiagramModel.Nodes.OfType<MiriRa.View.ViewDiagramNode>().FirstOrDefault(predicate);
                if (searchViewDiagramNode != null)
                {
                    foreach (var diagramSurfaceEntry in _diagramSurfaces)
                    {
                        var diagramSurface = diagramSurfaceEntry.Value;

                        var searchNodeDiagramElement  = diagramSurface.DiagramElements.OfType<DiagramNodeElement>().FirstOrDefault(element => element.Node == searchViewDiagramNode);
                        if (searchNodeDiagramElement != null)
                        {
                            var searchElement = View.ViewRegionLayout.Expanders.FirstOrDefault(renravelExpander => renravelExpander.Name == "Expander" + searchRegionName);
                            if (searchElement != null)
                            {
                                searchElement.IsExpanded = true;
                            }

                            // Parents are expanded before the diagrams are arranged, so the layout
                            // includes the node; it is scrolled into view and then selected.
                            View.Dispatcher.ExecAction(() =>
                                                      {
                                                          searchViewDiagramNode.ExpandParents();
                                                          ViewModel.ArrangeAllDiagrams(false);
                                                          ScrollIntoView(diagramSurface, searchNodeDiagramElement);
                                                          diagramSurface.SelectedElement = searchNodeDiagramElement;
                                                      });
                            return true;
                        }
                    }                    
                }
	        }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void HandleViewModelPropertyChangedEvent(object sender, [NotNull] PropertyChangedEventArgs eventArgs)
        {
	        base.HandleViewModelPropertyChangedEvent(sender, eventArgs);

            var propertyName = eventArgs.PropertyName;

            // The name comes from the lambda, so only a change to RegionDiagramModels rebuilds the
            // surfaces; other property changes are left to the base.
            if (propertyName == ViewModel.GetPropertyName(model => model.RegionDiagramModels))
	        {
                CreateDiagramSurfaces();
	        }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void HandleDiagramMouseDownEvent(object sender, [NotNull] MouseButtonEventArgs eventArgs)
        {
            base.HandleDiagramMouseDownEvent(sender, eventArgs);
           
            var diagramSurface = (DiagramSurface)sender;

            // A click on empty surface area clears that surface's selection and reports its region
            // as selected.
            if (diagramSurface.FindMouseOverElement() == null)
            {
                diagramSurface.SelectedItem = null;

                // Reverse lookup by value; First throws when the surface is not in the current
                // dictionary.
                var regionName = _diagramSurfaces.First(entry => Equals(entry.Value, diagramSurface)).Key;

                View.Dispatcher.QueueAction(() => ViewModel.RegionSelectedCommand.Execute(regionName));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DiagramSurface CreateDiagramSurface(ViewDiagramModel diagramModel, string diagramName)
        {
            var diagramSurface = base.CreateDiagramSurface(diagramModel, diagramName);

            // Registering by name lets the mouse handler map a surface back to its region; a
            // repeated name replaces the earlier entry.
            _diagramSurfaces[diagramName] = diagramSurface;

            return diagramSurface;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void HandleSelectedElementsChangedEvent(object sender, [NotNull] EventArgs eventArgs)
        {
            var diagramSurface = (DiagramSurface)sender;

            // A surface found in the set is raising the event caused by this method deselecting
            // it, so the marker is removed and the base handler is skipped.
            if (!_selectedElementDiagrams.Contains(diagramSurface))
            {
                foreach (var surface in _diagramSurfaces.Values)
                {
                    if (surface != diagramSurface)
                    {
                        // Copied to a list before IsSelected is cleared, since clearing it may
                        // change SelectedElements during the loop.
                        var selectedElements = surface.SelectedElements.Where(element => element.IsSelected).ToList();

                        if (selectedElements.Count > 0)
                        {
                            // Marked before deselecting so the event this raises on that surface
                            // is recognised and ignored.
                            _selectedElementDiagrams.Add(surface);

                            foreach (var diagramElement in selectedElements)
                            {
                                diagramElement.IsSelected = false;
                            }
                        }
                    }
                }

                base.HandleSelectedElementsChangedEvent(sender, eventArgs);
            }
            else
            {
                _selectedElementDiagrams.Remove(diagramSurface);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDiagramSurfaces()
        {
            // A fresh dictionary replaces the old one; layout slots keep their old surface unless
            // a region of the same name assigns a new one.
            _diagramSurfaces = new Dictionary<string, DiagramSurface>();

            var viewModel = ViewModel;

            if (viewModel != null)
            {
                foreach (var regionDiagramModel in viewModel.RegionDiagramModels)
                {
                    var diagramName = regionDiagramModel.Key;
                    var diagramModel = regionDiagramModel.Value;

                    var diagramSurface = CreateDiagramSurface(diagramModel, diagramName);

                    // Region names other than these four still get a registered surface but no
                    // slot in the layout.
                    switch(diagramName)
                    {
                        case "Header":
                            View.ViewRegionLayout.HeaderRegionContent = diagramSurface;
                            break;
                        case "Region":
                            View.ViewRegionLayout.RegionRegionContent = diagramSurface;
                            break;
                        case "Content":
                            View.ViewRegionLayout.ContentRegionContent = diagramSurface;
                            break;
                        case "Footer":
                            View.ViewRegionLayout.FooterRegionContent = diagramSurface;
                            break;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MouseDownHandlerProxy(object sender, MouseButtonEventArgs eventArgs)
        {
            // The flag is false only when HandleNonHandleNoContextSwitchMouseDownEvent has run
            // since the previous call.
            if (_handleMouseDown)
            {
                UnselectAllNodes();

                var viewModel = ViewModel;

                if (viewModel != null)
                {
                    // The command is queued on the dispatcher rather than run inside the mouse
                    // event.
                    View.Dispatcher.QueueAction(() => viewModel.PageSelectedCommand.Execute());
                }
            }

            // Re-armed on every call so that only one click is skipped.
            _handleMouseDown = true;
        }

        #endregion

        #region Fields

	    /// <summary>
	    /// Surfaces whose elements this class deselected and whose next selection-change event must
	    /// be swallowed.
	    /// </summary>
	    [NotNull]
        private readonly HashSet<DiagramSurface> _selectedElementDiagrams;

        /// <summary>
        /// Region name to surface; null until CreateDiagramSurfaces first runs.
        /// </summary>
        private Dictionary<string, DiagramSurface> _diagramSurfaces;

        private bool _handleMouseDown = true;

        #endregion
    }
}
