/*
 * Supplies the tree item container for the legacy tree view. It uses its own default style, makes
 * each nested child container of this same type, and checks its data context against
 * ILegacyTreeNodeViewModel<> at two points: whenever the data context changes, and once more after
 * initialization.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a node within a System.Windows.Controls.TreeView control.
    /// </summary>
    [DebuggerDisplay("{Header} Items.Count: {Items.Count}")]
    public class LegacyEvneVexTreeViewItem : TreeViewItem
    {
        #region INITIALIZERS

        static LegacyEvneVexTreeViewItem()
        {
            // Redirects the default style lookup to a theme style keyed by this type rather than
            // the TreeViewItem style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LegacyEvneVexTreeViewItem),
                    new FrameworkPropertyMetadata(typeof(LegacyEvneVexTreeViewItem)));
        }

        public LegacyEvneVexTreeViewItem()
        {
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Nested children get this same container type, so the data context check runs at every
        /// depth of the tree.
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
            this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(ILegacyTreeNodeViewModel<>));
        }
        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The deferred check covers an item whose data context is already in place at
            // initialization.
            this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(ILegacyTreeNodeViewModel<>));
        }
    }
}
