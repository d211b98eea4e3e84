/*
 * Container for one node of an EvneVexTreeView. It derives from ListBoxItem, so the parent ListBox
 * owns selection, while expansion state lives on the TreeNode the tree view assigns. With the
 * mouse, a double click flips expansion, and a press on an item that is already selected waits
 * until release to collapse or toggle the selection. With the keyboard, the numeric Multiply, Add
 * and Subtract keys and the arrow keys (mirrored for right-to-left flow) expand, collapse or move
 * focus. Keyboard focus arriving at the item moves the tree view's anchor to its node. The data
 * context is checked against ITreeNodeViewModel<> after initialization and on every change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvneVex.UI.Extensions;
using EvneVex.Utility;

namespace EvneVex.UI.Controls
{
    [DebuggerDisplay("{TreeNode}")]
    [DebuggerDisplay("{Header} Items.Count: {Items.Count}")]
    public class EvneVexTreeViewItem : ListBoxItem
    {
        /// <summary>
        /// Registered with a default of false, so an item has no expander behaviour until a style
        /// or binding turns it on.
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty;

        /// <summary>
        /// Gets/sets whether this item can be expanded (by the expander).
        /// </summary>

        public bool IsExpandable
        {
            get => (bool)GetValue(IsExpandableProperty);
            set => SetValue(IsExpandableProperty, value);
        }

        /// <summary>
        /// Defaults to true in the static constructor, so double clicks expand and collapse unless
        /// this is switched off.
        /// </summary>
        public static readonly DependencyProperty ExpandOnDoubleClickProperty;

        /// <summary>
        /// Gets/sets whether items are expanded when double-clicked.
        /// </summary>

        public bool ExpandOnDoubleClick
        {
            get => (bool)GetValue(ExpandOnDoubleClickProperty);
            set => SetValue(ExpandOnDoubleClickProperty, value);
        }

        /// <summary>
        /// Attached flag, default false, for elements inside the item. A left press that a child
        /// already handled still makes this item the single selection if the clicked element or one
        /// of its ancestors below the item carries the flag.
        /// </summary>
        public static readonly DependencyProperty IsSelectionTargetProperty;

        public static bool GetIsSelectionTarget(DependencyObject element)
        {
            // Throws ArgumentNullException for a null element.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            return (bool)element.GetValue(IsSelectionTargetProperty);
        }

        public static void SetIsSelectionTarget(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            element.SetValue(IsSelectionTargetProperty, Boxes.Box(value));
        }

        /// <summary>
        /// IsExpanded, OnGotKeyboardFocus and the arrow-key paths read this node and its
        /// ParentTreeView directly, so the node must be assigned before those run.
        /// </summary>
        public EvneVexTreeView.TreeNode TreeNode { get; internal set; }

        protected EvneVexTreeView ParentTreeView => TreeNode?.ParentTreeView;

        /// <summary>
        /// Expansion is stored on the TreeNode, not in a dependency property of the container.
        /// Setting it to true also asks the node to scroll the expansion into view.
        /// </summary>
        protected bool IsExpanded
        {
            get => TreeNode.IsExpanded;
            set
            {
                TreeNode.IsExpanded = value;
                if (value)
                {
                    TreeNode.ScrollExpansionIntoView();
                }
            }
        }

        private bool CanExpand => IsExpandable;

        /// <summary>
        /// True only when the item belongs to a tree view, is expandable and enabled, and either
        /// its parent node is not the virtual root or the tree view shows the root expander. For
        /// example, a top-level item under a virtual root, in a tree with ShowRootExpander false,
        /// cannot be expanded from the keyboard.
        /// </summary>
        protected bool CanExpandOnInput => ParentTreeView is not null && CanExpand && IsEnabled && (!TreeNode.Parent.IsVirtualRoot || ParentTreeView.ShowRootExpander);

        /// <summary>
        /// Both filter flags are registered without metadata, so each defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsIncludedInFilterProperty;
        public static readonly DependencyProperty IsExplicitlyIncludedInFilterProperty;

        public bool IsIncludedInFilter
        {
            get => (bool)GetValue(IsIncludedInFilterProperty);
            set => SetValue(IsIncludedInFilterProperty, value);
        }

        /// <summary>
        /// Sets or retrieves whether this item was explicitly included in the filter.
        /// </summary>

        public bool IsExplicitlyIncludedInFilter
        {
            get => (bool)GetValue(IsExplicitlyIncludedInFilterProperty);
            set => SetValue(IsExplicitlyIncludedInFilterProperty, value);
        }

        /// <summary>
        /// Registered as a read-only attached property, so writing needs this key. The setters are
        /// internal, and the public field exposes only the read side.
        /// </summary>
        private static readonly DependencyPropertyKey IsTentativelySelectedPropertyKey;

        public static readonly DependencyProperty IsTentativelySelectedProperty;

        public bool IsTentativelySelected
        {
            get => (bool)GetValue(IsTentativelySelectedProperty);
            internal set => SetValue(IsTentativelySelectedPropertyKey, value);
        }

        /// <summary>
        /// Works on any DependencyObject because the property is attached rather than owned only by
        /// items.
        /// </summary>
        public static bool GetIsTentativelySelected(DependencyObject target) => (bool)target.GetValue(IsTentativelySelectedProperty);

        internal static void SetIsTentativelySelected(DependencyObject target, bool value) => target.SetValue(IsTentativelySelectedPropertyKey, value);

        /// <summary>
        /// Registers every dependency property once for the type. It then points the default style
        /// key at this class, so its own theme style is used instead of ListBoxItem's.
        /// </summary>
        static EvneVexTreeViewItem()
        {
            IsExpandableProperty = DependencyProperty.Register(nameof(IsExpandable), typeof(bool), typeof(EvneVexTreeViewItem),
                new FrameworkPropertyMetadata(false));

            ExpandOnDoubleClickProperty = DependencyProperty.Register(nameof(ExpandOnDoubleClick), typeof(bool), typeof(EvneVexTreeViewItem),
                new FrameworkPropertyMetadata(true));

            IsSelectionTargetProperty = DependencyProperty.RegisterAttached("IsSelectionTarget", typeof(bool), typeof(EvneVexTreeViewItem),
                new FrameworkPropertyMetadata(Boxes.BooleanFalse));

            IsIncludedInFilterProperty = DependencyProperty.Register(nameof(IsIncludedInFilter), typeof(bool), typeof(EvneVexTreeViewItem));

            IsExplicitlyIncludedInFilterProperty = DependencyProperty.Register(nameof(IsExplicitlyIncludedInFilter), typeof(bool), typeof(EvneVexTreeViewItem));

            IsTentativelySelectedPropertyKey = DependencyProperty.RegisterAttachedReadOnly(nameof(IsTentativelySelected), typeof(bool), typeof(EvneVexTreeViewItem),
                new FrameworkPropertyMetadata(false));

            IsTentativelySelectedProperty = IsTentativelySelectedPropertyKey.DependencyProperty;

            DefaultStyleKeyProperty.OverrideMetadata(typeof(EvneVexTreeViewItem),
                new FrameworkPropertyMetadata(typeof(EvneVexTreeViewItem)));
        }

        public EvneVexTreeViewItem()
        {
            Focusable = true;
            // Registered with handledEventsToo set to true, so the handler still sees left presses
            // that a child control has already marked handled.
            AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler((sender, e) =>
            {
                if (e.Handled && e.ChangedButton == MouseButton.Left)
                {
                    // Walks from the clicked element up through visual or logical parents and
                    // stops at this item. The first element flagged IsSelectionTarget selects the
                    // item, and the item's own flag is never checked.
                    for (var element = e.OriginalSource as DependencyObject; element != null && element != this; element = element.GetVisualOrLogicalParent())
                    {
                        if (GetIsSelectionTarget(element))
                        {
                            MakeSingleSelection();

                            break;
                        }
                    }
                }
            }), true);

            // Each DataContext change is checked immediately.
            DataContextChanged += (sender, e) =>
            {
                this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(ITreeNodeViewModel<>));
            };
        }

        /// <summary>
        /// Tests only the Control bit, so Ctrl+Shift also counts. The mouse handlers instead
        /// compare the modifiers exactly.
        /// </summary>
        private static bool IsControlKeyDown => (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

        /// <summary>
        /// Set on left press and read on the matching release.
        /// </summary>
        private bool ShouldChangeSelectionOnMouseUp { get; set; }

        /// <summary>
        /// In right-to-left flow the Right arrow is the logical left, so collapse and
        /// move-to-parent follow the reading direction.
        /// </summary>
        private bool IsLogicalLeft(Key key) =>
            FlowDirection == FlowDirection.LeftToRight ? key == Key.Left : key == Key.Right;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The deferred check covers a data context that was already set before initialization
            // finished.
            this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(ITreeNodeViewModel<>));
        }

        protected virtual void MakeAnchorItem(Object item) => ParentTreeView?.SetAnchorItem(item);

        /// <summary>
        /// Acts only when the generating ItemsControl is a ListBox, and ItemFromContainer maps this
        /// container back to its data item.
        /// </summary>
        protected void MakeSingleSelection()
        {
            if (ItemsControl.ItemsControlFromItemContainer(this) is ListBox parent)
            {
                var item = parent.ItemContainerGenerator.ItemFromContainer(this);
                if (item is not null)
                {
                    // The selection is cleared and reset only when the item is not already the
                    // sole selection. The anchor moves only in that case, so a repeated click
                    // raises no new selection change.
                    if (parent.SelectedItems.Count != 1 || parent.SelectedItems[0] != item)
                    {
                        parent.SelectedItems.Clear();
                        parent.SelectedItem = item;
                        MakeAnchorItem(item);
                    }
                    // Focus is taken only if the list already had keyboard focus, so a
                    // mouse-driven selection does not pull focus into the list.
                    if (parent.IsKeyboardFocusWithin)
                    {
                        Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Adds or removes just this item from SelectedItems, leaving the rest of the selection and
        /// the anchor untouched.
        /// </summary>
        protected void MakeToggleSelection()
        {
            if (ItemsControl.ItemsControlFromItemContainer(this) is ListBox parent)
            {
                var item = parent.ItemContainerGenerator.ItemFromContainer(this);
                if (item is not null)
                {
                    if (parent.SelectedItems.Contains(item))
                    {
                        parent.SelectedItems.Remove(item);
                    }
                    else
                    {
                        parent.SelectedItems.Add(item);
                    }
                    if (parent.IsKeyboardFocusWithin)
                    {
                        Focus();
                    }
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // ClickCount % 2 == 0 treats the second, fourth and later even clicks of a rapid
            // series as double clicks, so each pair toggles expansion once.
            if (!e.Handled && IsEnabled && ExpandOnDoubleClick && e.ClickCount % 2 == 0 && CanExpand)
            {
                IsExpanded = !IsExpanded;
                e.Handled = true;
            }
            // An item that is already selected, pressed with no modifier or with Control alone,
            // defers its selection change to release. Marking the press handled makes the base
            // ListBoxItem skip its own selection on press, so the current multi-selection survives
            // until the button comes up.
            ShouldChangeSelectionOnMouseUp = IsSelected && (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Control);
            if (ShouldChangeSelectionOnMouseUp)
            {
                Focus();
                e.Handled = true;
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (ShouldChangeSelectionOnMouseUp)
            {
                // With three items selected, a plain click on one of them leaves only that item
                // selected on release, while Ctrl+click removes it. Other modifier combinations
                // change nothing here.
                switch (Keyboard.Modifiers)
                {
                    case ModifierKeys.None:
                        if (IsSelected)
                        {
                            MakeSingleSelection();
                        }
                        break;
                    case ModifierKeys.Control:
                        MakeToggleSelection();
                        break;
                    default:
                        break;
                }
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Focuses the item on a right press, before the base handling, unless focus is already
        /// inside it.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                Focus();
            }
            base.OnPreviewMouseRightButtonDown(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // While the tree view itself is directly gaining keyboard focus, the event is
            // re-raised with RaiseEvent instead of running the base ListBoxItem handling.
            if (ParentTreeView?.IsDirectlyGainingKeyboardFocus ?? false)
            {
                RaiseEvent(e);
            }
            else
            {
                base.OnGotFocus(e);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Every keyboard focus arrival makes this node the tree view's anchor item before the
            // base handling runs.
            ParentTreeView.ChangeSelection(TreeNode, TreeSelectionAction.SetAnchorItem, false);
            base.OnGotKeyboardFocus(e);
            // If nothing is selected yet and focus landed on this container itself rather than on
            // a child, a Selected event is raised for it.
            if (e.NewFocus == this && ParentTreeView.SelectedItem == null)
            {
                RaiseEvent(new RoutedEventArgs(SelectedEvent));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base ListBoxItem handling runs first, and the tree keys apply only if it left
            // the event unhandled.
            base.OnKeyDown(e);
            if (!e.Handled)
            {
                switch (e.Key)
                {
                    case Key.Multiply:
                        // Expands the whole subtree, but only when the key came to the container
                        // itself, so a focused child control keeps its own Multiply key.
                        if (ParentTreeView is not null && IsEnabled && e.OriginalSource == this)
                        {
                            ParentTreeView.ExpandNodeRecursively(TreeNode);
                            e.Handled = true;
                        }
                        break;

                    case Key.Add:
                        if (CanExpandOnInput && !IsExpanded && e.OriginalSource == this)
                        {
                            IsExpanded = true;
                            e.Handled = true;
                        }
                        break;

                    case Key.Subtract:
                        if (CanExpandOnInput && IsExpanded && e.OriginalSource == this)
                        {
                            IsExpanded = false;
                            e.Handled = true;
                        }
                        break;

                    case Key.Left:
                    case Key.Right:
                        if (IsLogicalLeft(e.Key))
                        {
                            // Ctrl with an arrow is left unhandled here.
                            if (IsControlKeyDown) { break; }
                            // Logical left collapses an expanded item, otherwise focuses the
                            // parent. The key is marked handled either way, even at the top level
                            // where there is no parent to move to.
                            if (IsExpanded && CanExpandOnInput)
                            {
                                IsExpanded = false;
                            }
                            else
                            {
                                HandleLogicalLeft();
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            if (IsControlKeyDown) { break; }
                            // Logical right expands a collapsed item and marks the key handled
                            // even when the item cannot expand. On an already expanded item it
                            // moves focus down and is handled only if the move succeeded.
                            if (!IsExpanded)
                            {
                                if (CanExpandOnInput)
                                {
                                    IsExpanded = true;
                                }
                                e.Handled = true;
                            }
                            else
                            {
                                if (HandleLogicalRight())
                                {
                                    e.Handled = true;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Returns false for a top-level node. Scrolling the parent into view first lets the
        /// generator produce its container before ContainerFromItem looks it up, and the cast
        /// expects that container to be an EvneVexTreeViewItem.
        /// </summary>
        private bool HandleLogicalLeft()
        {
            var parent = TreeNode.Parent;
            if (parent.IsVirtualRoot)
            {
                return false;
            }
            else
            {
                ParentTreeView.ScrollIntoView(parent.Item);
                var container = (EvneVexTreeViewItem)ParentTreeView.ItemContainerGenerator.ContainerFromItem(parent.Item);
                container.Focus();
                return true;
            }
        }

        /// <summary>
        /// Moves focus to the next element below, which for an expanded item is normally its first
        /// child; the result reports whether focus moved.
        /// </summary>
        private bool HandleLogicalRight() => MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
    }
}
