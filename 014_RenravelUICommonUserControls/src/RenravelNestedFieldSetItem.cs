/*
 * Provides a tree item that opens and closes when its header area is clicked and closes all nested
 * items along with it. OnApplyTemplate finds the two header borders, sends their mouse presses to
 * ToggleExpanded, and marks the item top-level when it sits directly in a TreeView. Once loaded,
 * SaveSize sizes and shifts the background border a single time, using the header height and the
 * enclosing TreeView width. Child containers are created as this same type, so click handling and
 * collapse behavior apply at every depth.
 */
namespace Renravel.UI.Common.UserControls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    [SuppressMessage(category: "StyleCop.CSharp.OrderingRules",
                     checkId: "SA1204:StaticElementsMustAppearBeforeInstanceElements",
                     Justification = "Exception to style cop rule")]
    public class RenravelNestedFieldSetItem : TreeViewItem
    {
        public static readonly DependencyProperty IsTopLevelProperty =
            DependencyProperty.Register("IsTopLevel",
                                        typeof(bool),
                                        typeof(RenravelNestedFieldSetItem),
                                        new PropertyMetadata(false));

        private Border background;
        /// <summary>
        /// Set once SaveSize has adjusted the background, so later Loaded events, such as when the
        /// item is re-added to the tree, leave the sizes alone.
        /// </summary>
        private bool firstLoad;
        private Border header;

        public bool IsTopLevel
        {
            get => (bool)GetValue(IsTopLevelProperty);
            set => SetValue(IsTopLevelProperty, value);
        }

        static RenravelNestedFieldSetItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelNestedFieldSetItem),
                                                     new FrameworkPropertyMetadata(typeof(RenravelNestedFieldSetItem)));
        }

        public RenravelNestedFieldSetItem()
        {
            Loaded += SaveSize;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            header = (Border)GetTemplateChild("HeaderBorder");
            background = (Border)GetTemplateChild("HeaderBackgroundBorder");
            header.PreviewMouseDown += ToggleExpanded;
            background.PreviewMouseDown += ToggleExpanded;

            if (Parent is TreeView)
            {
                IsTopLevel = true;
            }
        }

        protected override void OnCollapsed(RoutedEventArgs eventArgs)
        {
            base.OnCollapsed(eventArgs);
            // Collapsing a child of this type runs that child's own OnCollapsed, so the whole
            // subtree closes; only entries in Items that are TreeViewItem objects are reached.
            foreach (var treeViewItem in Items.OfType<TreeViewItem>())
            {
                treeViewItem.IsExpanded = false;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RenravelNestedFieldSetItem
            {
                IsTopLevel = false
            };
        }

        private void SaveSize(object o, RoutedEventArgs args)
        {
            if (!firstLoad && background != null)
            {
                // Example: a 30-pixel header gives a 32-pixel background; a background 300 wide
                // inside a TreeView 280 wide moves its left margin by 20.
                background.Height = header.ActualHeight + 2;
                var treeView = background.FindParentOfType<TreeView>();
                var leftMargin = background.ActualWidth - treeView.ActualWidth;
                background.Margin = new Thickness(background.Margin.Left + leftMargin, background.Margin.Top, background.Margin.Right, background.Margin.Bottom);
                firstLoad = true;
            }
        }

        private void ToggleExpanded(object o, MouseButtonEventArgs args)
        {
            if (HasItems)
            {
                IsExpanded = !IsExpanded;
            }
        }
    }
}
