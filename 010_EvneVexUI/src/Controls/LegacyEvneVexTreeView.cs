using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Behaviors;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a System.Windows.Controls.TreeView whose data context is a legacy tree view model.
    /// </summary>
    public class LegacyEvneVexTreeView : TreeView
    {
        #region INITIALIZERS

        static LegacyEvneVexTreeView()
        {
            // Makes the control look up its own default style instead of the TreeView style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LegacyEvneVexTreeView),
                new FrameworkPropertyMetadata(typeof(LegacyEvneVexTreeView)));
        }

        public LegacyEvneVexTreeView()
        {
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Containers are always LegacyEvneVexTreeViewItem, so the data context check for node
        /// view models also runs on every generated node.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is LegacyEvneVexTreeViewItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LegacyEvneVexTreeViewItem();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Checked at once when the data context changes; OnInitialized defers the check, since
            // the data context may not be set yet during initialization.
            this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(ILegacyTreeViewViewModel<>));
        }

        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(ILegacyTreeViewViewModel<>));
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);

            // Apply what was selected to whatever models are referenced in the SelectedItems binding (if any)
            var selectedItems = (IList)GetValue(LegacyTreeViewSelector.SelectedItemsProperty);
            if (selectedItems != null)
            {
                // The bound list is rewritten only when it disagrees with SelectedItem, which
                // avoids change notifications when they already agree.
                if (SelectedItem == null ? selectedItems.Count > 0 : !selectedItems.Contains(SelectedItem))
                {
                    // Notifications are suspended, when the list supports it, so Clear followed by
                    // Add is not observed as an empty selection in between.
                    using (((selectedItems as ISuspendableChangeNotification)?.SuspendChangeNotification()))
                    {
                        selectedItems.Clear();
                        if (SelectedItem != null)
                        {
                            selectedItems.Add(SelectedItem);
                        }
                    }
                }
            }
        }
    }
}
