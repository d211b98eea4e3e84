/*
 * Builds a sorted, text-filterable view of the view element definitions that a parent container
 * accepts in a given operating context. Changes to ParentContainer, OperatingContext or
 * ShowCompatibleNodes all run _updatePropertySufaces. Once all three are usable and no source
 * exists yet, it creates a CollectionViewSource and stores its filtered view in
 * SearchableCompatibleNodes. A change to NodeFilter refreshes that view, and the filter predicate
 * reads NodeFilter again on each refresh. AddViewNodeCommand is only stored and exposed here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.View;
using Renravel.UI.Common.UserControls.ViewEditor;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelFluidViewBuilderControl : UserControl
    {
        public RenravelFluidViewBuilderControl()
        {
        }

        static RenravelFluidViewBuilderControl()
        {
            // ParentContainer, OperatingContext and ShowCompatibleNodes share one callback, so the
            // list is built when the last of them is set, whatever order bindings apply them in.
            ParentContainerProperty = DependencyProperty.Register("ParentContainer", typeof (ICompatibleViewElementContainerProvider), typeof (RenravelFluidViewBuilderControl),
                new FrameworkPropertyMetadata(null, _onInstanceDataChanged));

            OperatingContextProperty = DependencyProperty.Register("OperatingContext", typeof (IOperatingContext), typeof (RenravelFluidViewBuilderControl),
                new FrameworkPropertyMetadata(null, _onInstanceDataChanged));

            // Only the filter text changes here; the underlying list stays the same and its view
            // is just refreshed.
            NodeFilterProperty = DependencyProperty.Register("NodeFilter", typeof (string), typeof (RenravelFluidViewBuilderControl),
                new FrameworkPropertyMetadata(null, _onCompatibleNodesCollectionSourceChanged));

            CompatibleNodesCollectionSourceProperty = DependencyProperty.Register("CompatibleNodesCollectionSource", typeof (CollectionViewSource), typeof (RenravelFluidViewBuilderControl),
                new PropertyMetadata(null));

            // Holds the view taken from CompatibleNodesCollectionSource, with the text filter
            // attached to it.
            SearchableCompatibleNodesProperty = DependencyProperty.Register("SearchableCompatibleNodes", typeof(ICollectionView), typeof(RenravelFluidViewBuilderControl), new PropertyMetadata(null));

            ShowCompatibleNodesProperty = DependencyProperty.Register("ShowCompatibleNodes", typeof (bool), typeof (RenravelFluidViewBuilderControl),
                new FrameworkPropertyMetadata(false, _onInstanceDataChanged));

            AddViewNodeCommandProperty = DependencyProperty.Register("AddViewNodeCommand", typeof (DelegateCommand<AddViewNodeRequest>), typeof (RenravelFluidViewBuilderControl),
                new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelFluidViewBuilderControl),
                new FrameworkPropertyMetadata(typeof(RenravelFluidViewBuilderControl)));
        }

        public DelegateCommand<AddViewNodeRequest> AddViewNodeCommand
        {
            get => (DelegateCommand<AddViewNodeRequest>) GetValue(AddViewNodeCommandProperty);
            set => SetValue(AddViewNodeCommandProperty, value);
        }

        public static readonly DependencyProperty AddViewNodeCommandProperty;
        public static readonly DependencyProperty ParentContainerProperty;
        public static readonly DependencyProperty OperatingContextProperty;
        public static readonly DependencyProperty NodeFilterProperty;
        public static readonly DependencyProperty CompatibleNodesCollectionSourceProperty;
        public static readonly DependencyProperty SearchableCompatibleNodesProperty;
        public static readonly DependencyProperty ShowCompatibleNodesProperty;

        public ICompatibleViewElementContainerProvider ParentContainer
        {
            get => (ICompatibleViewElementContainerProvider) GetValue(ParentContainerProperty);
            set => SetValue(ParentContainerProperty, value);
        }

        public IOperatingContext OperatingContext
        {
            get => (IOperatingContext) GetValue(OperatingContextProperty);
            set => SetValue(OperatingContextProperty, value);
        }

        public string NodeFilter
        {
            // Convert.ToString turns an unset null value into an empty string.
            get => Convert.ToString(GetValue(NodeFilterProperty));
            set => SetValue(NodeFilterProperty, value);
        }

        public CollectionViewSource CompatibleNodesCollectionSource
        {
            get => (CollectionViewSource) GetValue(CompatibleNodesCollectionSourceProperty);
            set => SetValue(CompatibleNodesCollectionSourceProperty, value);
        }

        public ICollectionView SearchableCompatibleNodes
        {
            get => (ICollectionView)GetValue(SearchableCompatibleNodesProperty);
            set => SetValue(SearchableCompatibleNodesProperty, value);
        }

        public bool ShowCompatibleNodes
        {
            // Convert.ToBoolean reads the registered default of false when nothing is bound.
            get => Convert.ToBoolean(GetValue(ShowCompatibleNodesProperty));
            set => SetValue(ShowCompatibleNodesProperty, value);
        }

        private static void _onCompatibleNodesCollectionSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var control = o as RenravelFluidViewBuilderControl;

            // Before the view exists, a new filter text is only stored; the predicate picks it up
            // once the view is created.
            if (control != null && control.SearchableCompatibleNodes != null)
            {
                _updatePropertySufaces(control);
                control.SearchableCompatibleNodes.Refresh();
            }
        }

        private static void _onInstanceDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            _updatePropertySufaces(o as RenravelFluidViewBuilderControl);
        }

        /// <summary>
        /// Creates the source at most once: the CompatibleNodesCollectionSource == null test means
        /// later changes to container or context do not rebuild the list.
        /// </summary>
        private static void _updatePropertySufaces(RenravelFluidViewBuilderControl o)
        {
            //NOTE: o.OperatingContext is literally the bound property in the usercontrol xaml, could be valid but still null.
            //  o.ParentContainer is literally the bound property in the usercontrol xaml, could be valid but still null.
            if (o != null && o.OperatingContext != null && o.ParentContainer != null && o.ShowCompatibleNodes && o.CompatibleNodesCollectionSource == null)
            {
                List<IViewElementDefinition> nonSystemCompatibleNodes = _getNonSystemCompatibleNodes(o.ParentContainer, o.OperatingContext);

                o.CompatibleNodesCollectionSource = new CollectionViewSource { Source = nonSystemCompatibleNodes };

                ICollectionView searchableCompatibleNodes = o.CompatibleNodesCollectionSource.View;
                // Hides any item that is not an IViewElementDefinition. It also hides items whose
                // DisplayName does not contain the filter text, compared case-insensitively by
                // lower-casing both sides. Example: with the filter "AB", "Table" stays because
                // "table" contains "ab", and "Chart" is hidden.
                searchableCompatibleNodes.Filter = potentialViewElementItem =>
                {
                    var viewElement = potentialViewElementItem as IViewElementDefinition;
                    if (viewElement == null)
                    {
                        return false;
                    }

                    if (o.NodeFilter.IsNotEmpty() &&
                        !viewElement.DisplayName.ToLower().Contains(o.NodeFilter.ToLower()))
                    {
                        return false;
                    }

                    return true;
                };
                o.SearchableCompatibleNodes = searchableCompatibleNodes;
            }
        }

        /// <summary>
        /// Takes the container's compatible definitions, drops system elements, then adds the
        /// element pack definition if the container accepts it, whether or not it is a system
        /// element.
        /// </summary>
        private static List<IViewElementDefinition> _getNonSystemCompatibleNodes(ICompatibleViewElementContainerProvider parentContainer, IOperatingContext operatingContext)
        {
            // A HashSet ensures that adding the element pack cannot create a second entry when it
            // is already in the set.
            HashSet<IViewElementDefinition> nonSystemCompatibleNodes = parentContainer.FindCompatibleViewElements(operatingContext).Where(viewElement => !viewElement.IsSystemElement).ToHashSet();

            IViewElementDefinition elementPack = ViewElementDefinitionService.Current.ElementPackViewElementDefinition;
            if (parentContainer.IsCompatibleChildViewElement(elementPack, operatingContext))
            {
                nonSystemCompatibleNodes.Add(elementPack);
            }

            // Sorts by DisplayName so the list appears alphabetically before any filter applies.
            return nonSystemCompatibleNodes.OrderBy(viewElement => viewElement.DisplayName).ToList();
        }
    }
}
