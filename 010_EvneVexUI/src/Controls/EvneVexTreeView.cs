/*
 * Shows a hierarchy of data items as a flat ListBox. Each row of Items is one visible item, and
 * rows are kept in depth-first order. A TreeNode per item, held in LogicalTree under that item as
 * key, tracks the item's parent, children, depth, expansion state and filter state. Expanding a
 * node binds its ItemsSource to the item's ItemsPath property and inserts the child rows directly
 * after the parent's row. Collapsing removes the rows up to the node's last visible descendant,
 * and collection change events keep ChildNodes and the rows in step. FilteredItemsSource marks
 * nodes as included, propagates inclusion up through per-parent counts, and hides the rows of
 * excluded nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using EvneVex.UI.Behaviors;
using EvneVex.UI.Extensions;
using EvneVex.Utility;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// The base ListBox handles container generation, selection and scrolling over the flat row
    /// list. TreeNode methods insert and remove rows through InternalItems, so a row's position
    /// always reflects its place in the expanded hierarchy.
    /// </summary>
    public class EvneVexTreeView : ListBox
	{
		/// <summary>
		/// Assigning this hands the collection to RootNode.ItemsSource. The root is visible and
		/// expanded from construction, so its children become the top-level rows, inserted from row
		/// 0.
		/// </summary>
		public static readonly DependencyProperty RootItemsSourceProperty =
			DependencyProperty.Register(nameof(RootItemsSource), typeof(IEnumerable), typeof(EvneVexTreeView),
										new FrameworkPropertyMetadata(OnRootItemsSourceChanged));

		/// <summary>
		/// This is the property path read from each data item the first time a node's IsExpandable
		/// is queried outside filter mode. The binding is made once per node, so changing the path
		/// afterwards only affects nodes that have not been queried yet.
		/// </summary>
		public static readonly DependencyProperty IsExpandablePathProperty =
			DependencyProperty.Register(nameof(IsExpandablePath), typeof(string), typeof(EvneVexTreeView));

		/// <summary>
		/// This path is bound two-way to TreeNode.IsExpanded when GetOrCreateTreeNode creates a
		/// node, so expansion state lives on the data item and survives collapse or removal of the
		/// node's rows.
		/// </summary>
		public static readonly DependencyProperty IsExpandedPathProperty =
			DependencyProperty.Register(nameof(IsExpandedPath), typeof(string), typeof(EvneVexTreeView));

		/// <summary>
		/// This path is bound one-way to TreeNode.SortComparer. In this code that comparer only
		/// becomes the CustomSort of the placeholder child collections that are created for filter
		/// matches.
		/// </summary>
		public static readonly DependencyProperty SortComparerPathProperty =
			DependencyProperty.Register(nameof(SortComparerPath), typeof(string), typeof(EvneVexTreeView));

		/// <summary>
		/// This is the path on each data item to its child collection. It is bound to
		/// TreeNode.ItemsSource when a node's children are first realized. The constructor defaults
		/// it to "ChildrenAutoLoad".
		/// </summary>
		public static readonly DependencyProperty ItemsPathProperty =
			DependencyProperty.Register(nameof(ItemsPath), typeof(string), typeof(EvneVexTreeView));

		/// <summary>
		/// The default is true. When it is false, every top-level node counts as a permanently
		/// expanded root: IsExpandable reports true for it, and CoerceIsExpanded turns a collapse
		/// request into true for as long as the node is expandable.
		/// </summary>
		public static readonly DependencyProperty ShowRootExpanderProperty =
			DependencyProperty.Register(nameof(ShowRootExpander), typeof(bool), typeof(EvneVexTreeView),
										new FrameworkPropertyMetadata(true));

		public static readonly DependencyProperty ShowWatermarkProperty =
			DependencyProperty.Register(nameof(ShowWatermark), typeof(bool), typeof(EvneVexTreeView));

		public static readonly DependencyProperty WatermarkTextProperty =
			DependencyProperty.Register(nameof(WatermarkText), typeof(string), typeof(EvneVexTreeView));

		/// <summary>
		/// When true, a node that becomes explicitly included expands all of its ancestors, and a
		/// node entering filter mode expands itself. When false, EndFiltering instead restores the
		/// expansion the node had before the filter was removed.
		/// </summary>
		public static readonly DependencyProperty AutoExpandFilteredItemsProperty =
			DependencyProperty.Register(nameof(AutoExpandFilteredItems), typeof(bool), typeof(EvneVexTreeView));

		/// <summary>
		/// The change handler casts both the old and the new value to IReadOnlyObservableSet and
		/// subscribes to its collection changes. A value must therefore implement that interface as
		/// well as IFilteredItemsSource.
		/// </summary>
		public static readonly DependencyProperty FilteredItemsSourceProperty =
			DependencyProperty.Register(nameof(FilteredItemsSource), typeof(IFilteredItemsSource), typeof(EvneVexTreeView),
										new FrameworkPropertyMetadata(OnFilteredItemsSourceChanged));

		/// <summary>
		/// This callback is used when a filtered item has no TreeNode yet. It maps the item to its
		/// parent items, and GetNodesForFilter then creates placeholder nodes beneath those
		/// parents.
		/// </summary>
		public static readonly DependencyProperty FilterParentEvaluatorProperty =
			DependencyProperty.Register(nameof(FilterParentEvaluator), typeof(Func<object, IEnumerable<object>>), typeof(EvneVexTreeView));

		/// <summary>
		/// Replacing the list selects its items through SelectItems. Afterwards every selection
		/// change rewrites the list's contents from SelectedItems. Changing the contents alone does
		/// not raise the property change, so that does not reselect anything.
		/// </summary>
		public static readonly DependencyProperty BindableSelectedItemsProperty =
			DependencyProperty.Register(nameof(BindableSelectedItems), typeof(IList), typeof(EvneVexTreeView),
										new FrameworkPropertyMetadata(OnBindableSelectedItemsChanged));

		/// <summary>
		/// Assigning a connector registers a handler on it that selects the requested items. The
		/// previous connector's handler is cleared, so only the connector currently assigned drives
		/// this view.
		/// </summary>
		public static readonly DependencyProperty ChangeSelectionConnectorProperty =
			DependencyProperty.Register(nameof(ChangeSelectionConnector), typeof(ChangeSelectionActionConnector), typeof(EvneVexTreeView),
										new FrameworkPropertyMetadata(OnChangeSelectionConnectorChanged));

		/// <summary>
		/// The connector's handler resolves an item path through the view model and scrolls the
		/// item it finds into view, even while the control is not loaded.
		/// </summary>
		public static readonly DependencyProperty BringIntoViewConnectorProperty =
			DependencyProperty.Register(nameof(BringIntoViewConnector), typeof(BringIntoViewActionConnector), typeof(EvneVexTreeView),
										new FrameworkPropertyMetadata(OnBringIntoViewConnectorChanged));

		/// <summary>
		/// The connector's handler either focuses the item found at a path or, when the path is
		/// null or empty, focuses the tree view itself.
		/// </summary>
		public static readonly DependencyProperty FocusConnectorProperty =
			DependencyProperty.Register(nameof(FocusConnector), typeof(FocusActionConnector), typeof(EvneVexTreeView),
										new FrameworkPropertyMetadata(OnFocusConnectorChanged));

	    static EvneVexTreeView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EvneVexTreeView),
					new FrameworkPropertyMetadata(typeof(EvneVexTreeView)));
		}

	    /// <summary>
	    /// Raised after a non-root node collapses. The item is cast to ITreeNodeViewModel, so items
	    /// must implement that interface whenever handlers are attached.
	    /// </summary>
	    public event EventHandler<TreeNodeEventArgs> NodeCollapsed;
		public event EventHandler<TreeNodeEventArgs> NodeExpanded;
		/// <summary>
		/// Raised once a node's children are available. This happens right after expansion when
		/// ItemsSource is not ISupportInitializeNotification or is already initialized; otherwise
		/// it waits for the source's Initialized event.
		/// </summary>
		public event EventHandler<TreeNodeEventArgs> NodeExpandedItemsLoaded;

		/// <summary>
		/// Maps data items to TreeNodes.
		/// </summary>
		private Dictionary<object, TreeNode> LogicalTree { get; } = new Dictionary<object, TreeNode>();

		/// <summary>
		/// The paths must be set before any node exists, because GetOrCreateTreeNode and
		/// IsExpandable read them when binding. The root node sets IsVisible and IsExpanded between
		/// BeginInit and EndInit, so OnIsExpandedChanged skips its expansion logic. The root has no
		/// Item and never gets a row.
		/// </summary>
		public EvneVexTreeView()
		{
			ItemsPath = "ChildrenAutoLoad";
			IsExpandablePath = "IsExpandable";
			IsExpandedPath = "IsExpanded";
			SortComparerPath = "SortComparer";

			RootNode = new TreeNode(this);
			RootNode.BeginInit();
			RootNode.IsVisible = true;
			RootNode.IsExpanded = true;
			RootNode.EndInit();

			DataContextChanged += OnDataContextChanged;
		}

	    protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is EvneVexTreeViewItem;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new EvneVexTreeViewItem();
		}

	    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// When the DataContext changes it is checked against ITreeViewViewModel<> immediately.
			this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(ITreeViewViewModel<>));
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// At initialization the same check is deferred rather than run immediately.
			this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(ITreeViewViewModel<>));
		}

		/// <summary>
		/// TreeNode edits the rows through this, inserting, removing and clearing item entries
		/// directly instead of going through an ItemsSource.
		/// </summary>
		internal IList InternalItems
		{
			get { return Items; }
		}

		private TreeNode RootNode { get; }

		/// <summary>
		/// This records the anchor that was replaced while the tree had no keyboard focus. A
		/// SetAnchorItem request for that same item is then consumed once instead of moving the
		/// anchor back to it.
		/// </summary>
		private object PreviousAnchorItem { get; set; }

		/// <summary>
		/// This is the row that keyboard moves are counted from and the fixed end of an
		/// ExtendSelection range. UpdateAnchorItemCore changes it and also moves the
		/// IsTentativelySelected flag between containers.
		/// </summary>
		private object AnchorItemPrivate { get; set; }

		/// <summary>
		/// Held weakly so that a removed row is not kept alive. FocusDefaultItem only uses the
		/// target when it is an IInputElement that is still connected to a presentation source;
		/// otherwise it falls back to the selection.
		/// </summary>
		private WeakReference LastFocusedItem { get; set; }

		/// <summary>
		/// This counts the live KeyboardFocusChangeSuspender instances. Nested suspenders stack,
		/// and UpdateAnchorItemCore moves focus again only after all of them are disposed.
		/// </summary>
		private int KeyboardFocusChangeSuspendLock { get; set; }

		private bool IsKeyboardFocusChangeSuspended
		{
			get { return KeyboardFocusChangeSuspendLock > 0; }
		}

        /// <summary>
        /// If true, when we get focus, focus the anchor item rather than the TreeView.
        /// </summary>
        private bool DelayFocusAnchorItem { get; set; }

	    /// <summary>
	    /// This is true only while OnGotKeyboardFocus handles focus landing on the tree view
	    /// itself. FocusItem then skips its own ScrollIntoView.
	    /// </summary>
	    internal bool IsDirectlyGainingKeyboardFocus { get; private set; }

		/// <summary>
		/// This is the item FocusItem could not focus because it had no container yet.
		/// PrepareContainerForItemOverride focuses it once its container is generated.
		/// </summary>
		private object PendingFocusItem { get; set; }

		/// <summary>
		/// This is the Loaded-priority operation that rechecks IsLoaded after an immediate scroll.
		/// Each new scroll request aborts it first.
		/// </summary>
		private DispatcherOperation PendingScrollRequestCheck { get; set; }

		/// <summary>
		/// The item to scroll into view once the TreeView has been loaded.
		/// </summary>
		private object PendingLoadScrollItem { get; set; }

	    /// <summary>
	    /// This handler is attached to Loaded at most once. It scrolls to whatever
	    /// PendingLoadScrollItem holds when the control loads.
	    /// </summary>
	    private RoutedEventHandler PendingLoadScrollHandler { get; set; }

		/// <summary>
		/// This is the template's PART_ScrollViewer. It is null if the template has no such part,
		/// and ScrollExpansionIntoView then does nothing.
		/// </summary>
		private ScrollViewer ScrollViewer { get; set; }

		/// <summary>
		/// This is the nesting depth of SelectionPreservationScope. Only the outermost scope saves
		/// and restores the selection.
		/// </summary>
		private int SelectionPreservationScopeCount { get; set; }

		/// <summary>
		/// This is the selection snapshot taken by the outermost preservation scope. It is cleared
		/// when that scope restores the selection.
		/// </summary>
		private ISet<object> LastSelectedItems { get; set; }

		public override void OnApplyTemplate()
		{
			// The part is looked up before the base call.
			ScrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
			base.OnApplyTemplate();
		}

        /// <summary>
        /// Each generated container receives its node and one-way bindings to the node's plain CLR
        /// properties. Those bindings refresh through TreeNode.PropertyChanged, which
        /// RaisePropertyChanged fires. GetTreeNode throws if a row's item has no node.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			var treeViewItem = element as EvneVexTreeViewItem;
			if (treeViewItem != null)
			{
				TreeNode node = GetTreeNode(item);
				treeViewItem.TreeNode = node;
				treeViewItem.SetBinding(EvneVexTreeViewItem.IsExpandableProperty, new Binding { Source = node, Path = new PropertyPath(nameof(TreeNode.IsExpandable)) });
				treeViewItem.SetBinding(EvneVexTreeViewItem.IsIncludedInFilterProperty, new Binding { Source = node, Path = new PropertyPath(nameof(TreeNode.IsIncludedInFilter)) });
				treeViewItem.SetBinding(EvneVexTreeViewItem.IsExplicitlyIncludedInFilterProperty, new Binding { Source = node, Path = new PropertyPath(nameof(TreeNode.IsExplicitlyIncludedInFilter)) });
			}

			// This completes a FocusItem call that ran before the item's container existed.
			if (item == PendingFocusItem)
			{
                PendingFocusItem = null;

			    if (element is IInputElement inputElement)
			    {
				    // Focus the container on the next dispatcher cycle, unless keyboard focus
				    // has moved in the meantime.
				    IInputElement previousFocus = Keyboard.FocusedElement;
				    Dispatcher.BeginInvoke((Action) (() =>
				    {
					    if (Keyboard.FocusedElement == previousFocus)
						    inputElement.Focus();
				    }));
			    }
			}
		}

	    /// <summary>
	    /// There are three cases. When focus lands on the tree view itself, it is forwarded to the
	    /// pending anchor or to a default item, and the try/finally clears
	    /// IsDirectlyGainingKeyboardFocus even if focusing throws. When focus lands elsewhere
	    /// inside the tree while an anchor focus is pending, it is redirected to the anchor.
	    /// Otherwise the newly focused element is recorded.
	    /// </summary>
	    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			if (e.NewFocus == this)
			{
				IsDirectlyGainingKeyboardFocus = true;
				try
				{
					if (DelayFocusAnchorItem)
					{
						DelayFocusAnchorItem = false;
						FocusItem(AnchorItemPrivate);
					}
					else
					{
						FocusDefaultItem();
					}
				}
				finally
				{
					IsDirectlyGainingKeyboardFocus = false;
				}
			}
			else if (DelayFocusAnchorItem)
			{
                DelayFocusAnchorItem = false;
                FocusItem(AnchorItemPrivate);
            }
			else
			{
				// Keep track of the last focused item, to return focus to it if the TreeView
				// loses and then regains focus.
				LastFocusedItem = new WeakReference(ItemContainerGenerator.ItemFromContainer((DependencyObject) e.NewFocus));
			}
			base.OnGotKeyboardFocus(e);
		}

		/// <summary>
		/// After the base updates SelectedItems, the bindable list is cleared and refilled in
		/// selection order. Using a null disposable is allowed in C#, so lists without
		/// ISuspendableChangeNotification are simply updated without suspending their
		/// notifications.
		/// </summary>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			IList bindableSelectedItems = BindableSelectedItems;
			if (bindableSelectedItems != null)
			{
				using (((bindableSelectedItems as ISuspendableChangeNotification)?.SuspendChangeNotification()))
				{
					bindableSelectedItems.Clear();
					foreach (object item in SelectedItems)
					{
						bindableSelectedItems.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// ScrollIntoView runs first to bring the item's row into view. If no container exists yet,
		/// the item is recorded as pending and the method returns false;
		/// PrepareContainerForItemOverride finishes the focus later. It returns true when the
		/// container took focus now.
		/// </summary>
		protected bool FocusItem(object item)
		{
			if (!IsDirectlyGainingKeyboardFocus)
			{
				// We don't need to call this if we're still in the process of gaining keyboard focus on the
				// TreeView, because the TreeView will call ScrollIntoView on the new focus item when it bubbles
				// the KeyboardFocusedChangedEvent.
				ScrollIntoView(item);
			}

			var focusElement = ItemContainerGenerator.ContainerFromItem(item) as IInputElement;
            if (focusElement == null)
            {
                PendingFocusItem = item;
                return false;
            }

            AnchorItem = item;
			focusElement.Focus();
            PendingFocusItem = null;
		    return true;
		}

		/// <summary>
		/// Focus the last focused item, or the selected item, or the first available item.
		/// </summary>
		private void FocusDefaultItem()
		{
			// The target is only used when it is an IInputElement; any other target, or a
			// collected one, leads to the selection fallback.
			var focusElement = LastFocusedItem?.Target as IInputElement;
			if (focusElement is DependencyObject dependencyObject && !dependencyObject.IsConnectedToPresentationSource())
			{
				// LastFocusedItem is disconnected from the visual tree.
				focusElement = null;
			}

			if (focusElement != null)
			{
				focusElement.Focus();
			}
			else
			{
				FocusSelectedItem();
			}
		}

		/// <summary>
		/// When nothing is selected the first row is selected first. With no rows at all, nothing
		/// is selected or focused.
		/// </summary>
		public void FocusSelectedItem()
		{
			if (SelectedItem == null)
			{
				SelectFirstItem();
			}

			if (SelectedItem != null)
			{
				FocusItem(SelectedItem);
			}
        }

		public void SelectFirstItem()
		{
			// Items[0] is always the first top-level item, because the root's children are
			// inserted from row 0.
			if (Items.Count > 0)
			{
					SelectedItem = Items[0];
			}
        }

	    /// <summary>
	    /// OnIsExpandedChanged calls this before ExpandInternal. While the item's BeforeExpand
	    /// runs, ProcessingBeforeExpand makes IsExpansionVisible false, so changes the callback
	    /// makes to the child collection update nodes without inserting rows. ExpandInternal then
	    /// inserts the rows in one pass.
	    /// </summary>
	    protected virtual void NotifyNodeBeforeExpand(object node)
		{
			(node as TreeNode)?.NotifyBeforeExpand();
		}

		/// <summary>
		/// The target row is the anchor's row moved by count, clamped to the list. For example,
		/// with 10 rows, anchor at row 8, forward and count 5 gives 13, clamped to 9; backward from
		/// row 2 with count 5 gives -3, clamped to 0. Nothing happens when there is no anchor.
		/// </summary>
		public void ChangeSelection(TreeSelectionAction action, bool forward, int count)
		{
			if (AnchorItemPrivate != null)
			{
				int index = InternalItems.IndexOf(AnchorItemPrivate) + count * (forward ? 1 : -1);
				if (index < 0)
				{
					index = 0;
				}
				if (index > InternalItems.Count - 1)
				{
					index = InternalItems.Count - 1;
				}

				object item = InternalItems[index];
				var node = GetTreeNode(item);
				ChangeSelection(node, action, true);
			}
		}

		/// <summary>
		/// EnsureExpanded runs first so that the target has a row before it is scrolled to or
		/// selected. The anchor is updated by SingleSelection, ToggleSelection and AddToSelection,
		/// and conditionally by SetAnchorItem.
		/// </summary>
		public void ChangeSelection(TreeNode targetNode, TreeSelectionAction action, bool scrollIntoView = true)
		{
			// Ensure the node is visible
			EnsureExpanded(targetNode);
			if (scrollIntoView)
			{
				ScrollIntoViewWhenPossiblyUnloaded(targetNode.Item);
			}

			switch (action)
			{
				case TreeSelectionAction.SingleSelection:
					SelectedItem = targetNode.Item;
					UpdateAnchorItemCore(targetNode.Item);
					break;

				case TreeSelectionAction.ExtendSelection:

					int anchorIndex = InternalItems.IndexOf(AnchorItemPrivate);
					// The range runs from the anchor's row to the target's row inclusive, in
					// either direction, and the anchor itself stays put. For example, anchor at
					// row 5 and target at row 2 gives delta -1 and selects rows 5, 4, 3 and 2.
					// When both are the same row, a single row is selected.
					int selectedIndex = targetNode.TreeIndex;

					bool forward = anchorIndex < selectedIndex;
					int delta = forward ? 1 : -1;

					SelectedItems.Clear();
					for(int i = anchorIndex; forward ? i <= selectedIndex : i >= selectedIndex; i += delta)
					{
						SelectedItems.Add(InternalItems[i]);
					}

					break;

				case TreeSelectionAction.ToggleSelection:

					// Toggling never removes the last selected item, so this action cannot leave
					// the selection empty.
					if (!SelectedItems.Contains(targetNode.Item))
					{
						SelectedItems.Add(targetNode.Item);
					}
					else if (SelectedItems.Count > 1)
					{
						SelectedItems.Remove(targetNode.Item);
					}

					UpdateAnchorItemCore(targetNode.Item);
					break;

				case TreeSelectionAction.AddToSelection:
					if(!SelectedItems.Contains(targetNode.Item))
					{
						SelectedItems.Add(targetNode.Item);
					}

					UpdateAnchorItemCore(targetNode.Item);
					break;

				case TreeSelectionAction.RemoveFromSelection:
					// As with toggling, the last selected item is kept. The anchor is not moved.
					if(SelectedItems.Count > 1)
					{
						SelectedItems.Remove(targetNode.Item);
					}
					break;

				case TreeSelectionAction.SetAnchorItem:
					// PreviousAnchorItem is only set when the anchor changed while the tree lacked
					// focus. A request for that replaced item clears the record instead of
					// reinstating the old anchor.
					if (targetNode.Item == PreviousAnchorItem)
					{
						PreviousAnchorItem = null;
					}
					else
					{
						UpdateAnchorItemCore(targetNode.Item);
					}
					break;
			}
		}

		/// <summary>
		/// Scroll the item into view, even if the TreeView hasn't been loaded yet.
		/// </summary>
		/// <param name="selectionTarget">The item to scroll.</param>
		/// <remarks>
		/// If the TreeView is not loaded, the scroll is deferred until it is. Otherwise the item is
		/// scrolled into view immediately, and the request is checked again at Loaded priority in
		/// case the TreeView has been unloaded in the meantime.
		/// </remarks>
		public void ScrollIntoViewWhenPossiblyUnloaded(object selectionTarget)
		{
			// Aborting the earlier Loaded-priority check means only the latest request is
			// rechecked.
			CancelPendingScrollRequestCheck();
			if (!IsLoaded)
			{
				ScrollIntoViewWhenUnloaded(selectionTarget);
			}
			else
			{
				base.ScrollIntoView(selectionTarget);
				PendingScrollRequestCheck = Dispatcher.BeginInvoke(new Action(() =>
				{
					if (PendingScrollRequestCheck != null)
					{
						// The control was unloaded between the scroll and this check, so the
						// scroll is repeated on the next Loaded event.
						if (!IsLoaded)
						{
							ScrollIntoViewWhenUnloaded(selectionTarget);
						}
						PendingScrollRequestCheck = null;
					}
				}), DispatcherPriority.Loaded);
			}
		}

		/// <summary>
		/// Wait until the control is loaded, and then scroll the item into view.
		/// </summary>
		/// <param name="selectionTarget"></param>
		/// <remarks>
		/// Only the most recently requested item is scrolled into view when the TreeView loads.
		/// </remarks>
		private void ScrollIntoViewWhenUnloaded(object selectionTarget)
		{
			PendingLoadScrollItem = selectionTarget;
			// Later calls before loading only overwrite the item, so a single handler serves every
			// request.
			if (PendingLoadScrollHandler == null)
			{
				PendingLoadScrollHandler = (sender, e) =>
				{
					object item = PendingLoadScrollItem;
					if (item != null)
					{
						base.ScrollIntoView(item);
					}
					// The handler detaches itself, so it runs for exactly one Loaded event.
					Loaded -= PendingLoadScrollHandler;
					PendingLoadScrollHandler = null;
					PendingLoadScrollItem = null;
				};
				Loaded += PendingLoadScrollHandler;
			}
		}

		private void CancelPendingScrollRequestCheck()
		{
			// Abort on an operation that has already completed just returns false, so calling this
			// when nothing is pending has no effect.
			PendingScrollRequestCheck?.Abort();
			PendingScrollRequestCheck = null;
		}

		internal void SetAnchorItem(object item)
		{
			AnchorItem = item;
		}

		/// <summary>
		/// Updates the anchor item, which will update the
		/// TreeViewItem flags and perform necessary focus changes.
		/// </summary>
		/// <param name="anchorItem"></param>
		private void UpdateAnchorItemCore(object anchorItem)
		{
			// Clearing this first means PreviousAnchorItem only survives the call when the
			// unfocused branch below sets it again.
			PreviousAnchorItem = null;

			object oldAnchor = AnchorItemPrivate;
			// The old anchor's container loses its tentative mark. If that container has not been
			// generated, there is nothing to clear.
			if (oldAnchor != null && oldAnchor != anchorItem)
			{
				var anchorTreeViewItem = ItemContainerGenerator.ContainerFromItem(oldAnchor) as EvneVexTreeViewItem;
				if (anchorTreeViewItem != null)
				{
					anchorTreeViewItem.IsTentativelySelected = false;
				}
			}

			AnchorItemPrivate = anchorItem;

			// Without a generated container the anchor still changes, but no container is marked
			// and focus is neither moved nor deferred.
			if (ItemContainerGenerator.ContainerFromItem(anchorItem) is IInputElement anchorContainer)
			{
	            if (anchorContainer is EvneVexTreeViewItem anchorTreeViewItem)
	            {
		            anchorTreeViewItem.IsTentativelySelected = true;
	            }
				// Focus follows the anchor only when it is already inside the tree and no
				// KeyboardFocusChangeSuspender is alive.
				if (IsKeyboardFocusWithin && !IsKeyboardFocusChangeSuspended)
				{
					if (!anchorContainer.IsKeyboardFocusWithin)
					{
						// Only move focus if the anchor container doesn't already have it.
						FocusItem(anchorItem);
					}
				}
				else
				{
					// Handle the case where the TreeView doesn't have focus.
					DelayFocusAnchorItem = true;
					// The replaced anchor is kept so that a following SetAnchorItem request for it
					// is absorbed rather than moving the anchor back.
					PreviousAnchorItem = oldAnchor;
				}
			}
		}

		/// <summary>
		/// The walk covers every ancestor up to the root. Inner ancestors are set first while outer
		/// ones may still be collapsed; their expansion is not visible yet, so their rows appear
		/// later when InsertItems expands their now-visible ancestors. Coercion can still refuse to
		/// expand an ancestor that is not expandable.
		/// </summary>
		private static void EnsureExpanded(TreeNode selectionTarget)
		{
			var node = selectionTarget.Parent;
			while (node != null)
			{
				node.IsExpanded = true;
				node = node.Parent;
			}
		}

		/// <summary>
		/// Setting IsExpanded realizes the node's children synchronously when its ItemsSource is
		/// ready, so the loop sees the new ChildNodes. Children that arrive later, for example
		/// through an asynchronously initialized source, are not expanded by this call.
		/// </summary>
		public void ExpandNodeRecursively(TreeNode node)
		{
			node.IsExpanded = true;
			foreach (var childNode in node.ChildNodes)
			{
				ExpandNodeRecursively(childNode);
			}
		}

        /// <summary>
        /// A null item throws. An item that already has a node gets that node back unchanged,
        /// Parent included, and items that are equal as dictionary keys share one node. New nodes
        /// are set up between BeginInit and EndInit, so the initial IsExpanded value from the data
        /// binding does not trigger expansion; InsertItems expands such nodes once they get a row.
        /// </summary>
        private TreeNode GetOrCreateTreeNode(object item, TreeNode parentNode)
		{
			if (item == null)
			{
				throw new InvalidOperationException("Item in the EvneVexTreeView cannot be null");
			}

			TreeNode node = GetTreeNode(item, throwIfNotFound: false);
			if (node == null)
			{
				node = new TreeNode(this);
				node.BeginInit();
				node.Item = item;
				node.Parent = parentNode;
				BindingOperations.SetBinding(node, TreeNode.IsExpandedProperty, new Binding { Source = item, Path = new PropertyPath(IsExpandedPath), Mode = BindingMode.TwoWay });
                BindingOperations.SetBinding(node, TreeNode.SortComparerProperty, new Binding { Source = item, Path = new PropertyPath(SortComparerPath), Mode = BindingMode.OneWay });
				node.EndInit();

				LogicalTree[item] = node;
			}

			return node;
		}

		/// <summary>
		/// Returns the TreeNode corresponding to the specified data item, or throws an
		/// InvalidOperationException if the item is not associated with a TreeNode
		/// in case throwIfNotFound is true.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="throwIfNotFound"></param>
		/// <returns></returns>
		private TreeNode GetTreeNode(object item, bool throwIfNotFound = true)
		{
			// Dictionary.TryGetValue throws ArgumentNullException for a null key, so this lookup
			// cannot be used with a null item.
			this.LogicalTree.TryGetValue(item, out var result);
			if (result == null && throwIfNotFound)
			{
				throw new InvalidOperationException(String.Format("Failed to find {0} for data item {1}.", nameof(TreeNode), item));
			}

			return result;
		}

        /// <summary>
        /// DescendantNodes is computed from ChildNodes, which Disconnect leaves intact, so the
        /// descendants can still be enumerated after the node itself is removed.
        /// </summary>
        private void RemoveTreeNode(TreeNode node)
		{
			// remove node and all its descendants from this.LogicalTree
			RemoveNodeCore(node);

			foreach (var descendant in node.DescendantNodes)
			{
				RemoveNodeCore(descendant);
			}
		}

		/// <summary>
		/// An item that has no node is ignored, which makes removing a node twice harmless. An item
		/// that maps to a different node throws. Disconnect runs first, so the parent's filter
		/// count is adjusted before the record is dropped.
		/// </summary>
		private void RemoveNodeCore(TreeNode node)
		{
			if (this.LogicalTree.TryGetValue(node.Item, out var tnResult))
			{
                if (tnResult != node)
                {
                    throw new InvalidOperationException(String.Format("Internal error: Incorrect {0} associated with item {1}.", nameof(TreeNode), node.Item));
                }
				node.Disconnect();
				this.LogicalTree.Remove(node.Item);
			}
		}

		protected virtual void OnCollapsed(TreeNode node)
		{
			// The cast means a non-root node's item must implement ITreeNodeViewModel.
			NodeCollapsed?.Invoke(this, new TreeNodeEventArgs((ITreeNodeViewModel) node.Item));
		}

		protected virtual void OnExpanded(TreeNode node)
		{
			NodeExpanded?.Invoke(this, new TreeNodeEventArgs((ITreeNodeViewModel) node.Item));
		}

		protected virtual void OnExpandedItemsLoaded(TreeNode node)
		{
			NodeExpandedItemsLoaded?.Invoke(this, new TreeNodeEventArgs((ITreeNodeViewModel) node.Item));
		}

		private void SaveCurrentSelection()
		{
			// A set is stored, so duplicate selections collapse and lookups in
			// RestorePreviousSelection are cheap.
			LastSelectedItems = GetDistinctSelection<object>();
		}

		/// <summary>
		/// When any previously selected item is still selected, nothing changes. Otherwise the node
		/// of the first item in the saved set is looked up, and if that node still exists, its
		/// nearest visible node is selected. An empty saved set leaves the selection alone.
		/// </summary>
		private void RestorePreviousSelection()
		{
			// If none of the previously selected items are still selected, select the nearest visible node
			if (!GetDistinctSelection<object>().Intersect(LastSelectedItems).Any())
			{
				TreeNode previousNode = LastSelectedItems.Select(i => GetTreeNode(i, throwIfNotFound: false)).FirstOrDefault();
				if (previousNode != null)
				{
					TreeNode visibleNode = previousNode.FindNearestVisibleNode();
					if (visibleNode != null)
					{
						ChangeSelection(visibleNode, TreeSelectionAction.SingleSelection);
					}
				}
			}

			LastSelectedItems = null;
		}

		/// <summary>
		/// Items that are not TItem are skipped, and duplicates collapse into one entry.
		/// </summary>
		private ISet<TItem> GetDistinctSelection<TItem>() where TItem : class
		{
			var result = new HashSet<TItem>();
			foreach (object selectedItem in SelectedItems)
			{
				if (selectedItem is TItem item)
				{
					result.Add(item);
				}
			}
			return result;
		}

	    /// <summary>
	    /// Used in a using block to keep UpdateAnchorItemCore from moving keyboard focus while the
	    /// anchor changes. Dispose decrements the count unconditionally, so each instance must be
	    /// disposed exactly once.
	    /// </summary>
	    public class KeyboardFocusChangeSuspender : IDisposable
	    {
		    public KeyboardFocusChangeSuspender(EvneVexTreeView treeView)
		    {
			    this.TreeView = treeView;
			    this.TreeView.KeyboardFocusChangeSuspendLock++;
		    }

		    public EvneVexTreeView TreeView { get; }

		    public void Dispose()
		    {
			    this.TreeView.KeyboardFocusChangeSuspendLock--;
		    }
	    }

		/// <summary>
		/// This wraps operations that rebuild rows, such as filter changes and collection resets.
		/// For example, a reset inside a filter change raises the count from 1 to 2, and only the
		/// filter change's scope saves and later restores the selection.
		/// </summary>
		private class SelectionPreservationScope : IDisposable
		{
			public SelectionPreservationScope(EvneVexTreeView treeView)
			{
				this.TreeView = treeView;
				if (this.TreeView.SelectionPreservationScopeCount == 0)
				{
					this.TreeView.SaveCurrentSelection();
				}
				this.TreeView.SelectionPreservationScopeCount++;
			}

			private EvneVexTreeView TreeView { get; }

			public void Dispose()
			{
				this.TreeView.SelectionPreservationScopeCount--;
				if (this.TreeView.SelectionPreservationScopeCount == 0)
				{
					this.TreeView.RestorePreviousSelection();
				}
			}
		}

        /// <summary>
        /// This class represents an item in the TreeView.
        /// </summary>
        [DebuggerDisplay("Item = {Item}, Depth = {Depth}")]
		public class TreeNode : DependencyObject, IWeakEventListener, ISupportInitialize, INotifyPropertyChanged
		{
			/// <summary>
			/// The root node keeps this depth; the Parent setter gives each child its parent's
			/// depth plus one, so top-level items get depth 0 and their children depth 1.
			/// </summary>
			private const int RootNodeParentDepth = -1;

			/// <summary>
			/// This counts the direct children whose IsIncludedInFilter is true. The Parent setter
			/// and OnFilteredChildAdded/Removed keep it current.
			/// </summary>
			private int _filterChildCount;

			public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// This mirrors the order of the child collection and includes children that are
            /// excluded by the filter or have no row. Only nodes with IsVisible set have a row.
            /// </summary>
            public List<TreeNode> ChildNodes { get; } = new List<TreeNode>();

			internal TreeNode(EvneVexTreeView parentTreeView)
			{
				ParentTreeView = parentTreeView;
				Depth = RootNodeParentDepth;
			}

			/// <summary>
			/// Disconnect sets this to null, and IsConnected tests it. Many TreeNode methods do
			/// nothing while it is null.
			/// </summary>
			public EvneVexTreeView ParentTreeView { get; set; }

		    public int Depth { get; private set; }

		    /// <summary>
		    /// This is the default view of ItemsSource. GetDefaultView returns a shared view per
		    /// collection, so it is the same view used by any other control bound to that
		    /// collection.
		    /// </summary>
		    private ICollectionView ItemsSourceView { get; set; }

			private TreeNode _parent;
            /// <summary>
            /// An included node moves one unit of FilterChildCount from its old parent to its new
            /// one; for example, moving from A to B runs A.FilterChildCount-- and
            /// B.FilterChildCount++. Setting null, as Disconnect does, only decrements the old
            /// parent, and Depth is recomputed only when the new parent is not null.
            /// </summary>
            public TreeNode Parent
            {
                get { return _parent; }
                set
                {
					// Update parent/filterChildCount and related properties
					if (_parent != null && IsIncludedInFilter)
					{
						_parent.FilterChildCount--;
					}
                    _parent = value;
                    if (_parent != null)
					{
						Depth = _parent.Depth + 1;
                        UpdateIsFilterActive();

						if (IsIncludedInFilter)
						{
							_parent.FilterChildCount++;
						}
                    }
                }
            }

            public bool IsConnected { get { return ParentTreeView != null; } }

            /// <summary>
            /// Lists all children first and then each child's descendants, so the order is not row
            /// order. The sequence is rebuilt lazily on every enumeration.
            /// </summary>
            public IEnumerable<TreeNode> DescendantNodes
            {
                get
                {
                    return ChildNodes.Concat(ChildNodes.SelectMany(n => n.DescendantNodes));
                }
            }

			/// <summary>
			/// A negative value throws. Only a change between zero and non-zero matters: for
			/// example, 0 to 1 can make this node included, which passes up to its parent and
			/// re-evaluates filter mode; 2 to 3 changes nothing else.
			/// </summary>
			public int FilterChildCount
			{
				get { return _filterChildCount; }
				private set
				{
					if (value < 0)
					{
						throw new ArgumentOutOfRangeException(nameof(value));
					}

					bool oldIsFilterNoThroughPath = (_filterChildCount == 0);

					_filterChildCount = value;
					bool newIsFilterNoThroughPath = (_filterChildCount == 0);

                    // When the count changes between zero and non-zero, update the filter flags
                    // and the bindable properties of this node.
                    if (oldIsFilterNoThroughPath != newIsFilterNoThroughPath)
					{
						UpdateIsIncludedInFilter();
						UpdateIsFilterActive();
						if (IsFilterActive)
						{
							UpdateIsExpandable();
						}
					}
				}
			}

			/// <summary>
			/// The checks run in order. A permanently expanded root always reports true. A node in
			/// filter mode reports whether any of its children is included. Otherwise the value
			/// comes from the item's IsExpandablePath, bound here on first read; binding can fire
			/// OnIsExpandablePrivateChanged synchronously, which is why CoerceIsExpanded guards its
			/// own call.
			/// </summary>
			public bool IsExpandable
			{
				get
				{
					if (IsPermanentlyExpandedRoot)
					{
						return true;
					}

					if (IsFilterActive)
					{
						return FilterChildCount > 0;
					}

					if (!BindingOperations.IsDataBound(this, IsExpandablePrivateProperty))
					{
						var binding = new Binding
						{
							Source = Item,
							Path = new PropertyPath(ParentTreeView.IsExpandablePath)
						};
						BindingOperations.SetBinding(this, IsExpandablePrivateProperty, binding);
					}

					return IsExpandablePrivate;
				}
			}

            public static readonly DependencyProperty ItemsSourceProperty =
				DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(TreeNode),
											new FrameworkPropertyMetadata(OnItemsSourceChanged));

			public IEnumerable ItemsSource
			{
				get { return (IEnumerable)GetValue(ItemsSourceProperty); }
				set { SetValue(ItemsSourceProperty, value); }
			}

			/// <summary>
			/// A null collection only clears the children. Any other collection goes through
			/// SetItemsSource, which also clears the previous one first.
			/// </summary>
			private static void OnItemsSourceChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
			{
				var node = (TreeNode) target;
				var newValue = (IEnumerable) e.NewValue;
				if (newValue == null)
				{
					node.ClearItemsSource();
					return;
				}
				node.SetItemsSource(newValue);
			}

			private bool IsInitialized
			{
				get { return StateHasFlag(TreeNodeState.IsInitialized); }
				set { SetFlag(TreeNodeState.IsInitialized, value); }
			}

			private bool IsInitializing
			{
				get { return StateHasFlag(TreeNodeState.IsInitializing); }
				set { SetFlag(TreeNodeState.IsInitializing, value); }
			}

			/// <summary>
			/// BeginFiltering and EndFiltering set the flag themselves, at a point that suits their
			/// row updates. IsExpandable is then raised because its rule differs in filter mode.
			/// </summary>
			public bool IsFilterActive
			{
				get { return StateHasFlag(TreeNodeState.IsFilterActive); }
				set
				{
					if (IsFilterActive != value)
					{
						if (value)
						{
							BeginFiltering();
						}
						else
						{
							EndFiltering();
						}
						UpdateIsExpandable();
					}
				}
			}

			/// <summary>
			/// This is true while the node's item has a row; InsertNode sets it, and RemoveNodeAt
			/// and ClearNodes clear it. The root is set visible in the constructor although it
			/// never has a row.
			/// </summary>
			public bool IsVisible
			{
				get { return StateHasFlag(TreeNodeState.IsVisible); }
				set { SetFlag(TreeNodeState.IsVisible, value); }
			}

			private TreeNodeState State { get; set; }

            // Can't just get the value from the parent collection as it's not clear which collection
            // to ask (ambiguity due to filtered root items, etc.)
            public object Item { get; internal set; }

			/// <summary>
			/// Gets the index of this node in the TreeView's items collection.
			/// </summary>
			public int TreeIndex
			{
				// IndexOf scans the rows linearly. The result is -1 when the node is disconnected
				// or has no row, as for the root, whose Item is null.
				get { return IsConnected ? ParentTreeView.InternalItems.IndexOf(Item) : -1; }
			}

			private bool IsPermanentlyExpandedRoot
			{
				// The root is checked first, so Parent is not read for it. Because Disconnect
				// clears Parent, a disconnected node also counts as a virtual root here.
				get { return IsVirtualRoot || (Parent.IsVirtualRoot && ParentTreeView != null && !ParentTreeView.ShowRootExpander); }
			}

			public bool IsVirtualRoot
			{
				get { return Parent == null; }
			}

			private bool IsExpansionVisible
			{
				// Child rows exist or may be inserted only while this is true. A collapsed
				// ancestor makes IsVisible false, and a running BeforeExpand makes this false
				// temporarily.
				get { return IsVisible && IsExpanded && IsInitialized && !ProcessingBeforeExpand; }
			}

			internal bool ProcessingBeforeExpand
			{
				get { return StateHasFlag(TreeNodeState.ProcessingBeforeExpand); }
				set { SetFlag(TreeNodeState.ProcessingBeforeExpand, value); }
			}

			public bool AreChildNodesRealized
			{
				get { return StateHasFlag(TreeNodeState.AreChildNodesRealized); }
				private set { SetFlag(TreeNodeState.AreChildNodesRealized, value); }
			}

			/// <summary>
			/// When set, the children are a local collection holding only the items the filter
			/// added, rather than the item's real children from ItemsPath.
			/// </summary>
			public bool AreItemsPlaceholders
			{
				get { return StateHasFlag(TreeNodeState.AreItemsPlaceholders); }
				set
				{
					if (AreItemsPlaceholders != value)
					{
						SetFlag(TreeNodeState.AreItemsPlaceholders, value);
					}
				}
			}

			public IList<object> PlaceholderChildItems
			{
				// The placeholder source is an ObservableCollection<object>, which implements
				// IList<object>. The value is null whenever the node is not in placeholder mode.
				get { return AreItemsPlaceholders ? ItemsSource as IList<object> : null; }
			}

			public bool IsIncludedInFilter
			{
				get { return StateHasFlag(TreeNodeState.IsIncludedInFilter); }
				set
				{
					// The parent is notified so that it adjusts its count and inserts or removes
					// this node's row. Because the parent's count can change its own inclusion, a
					// leaf becoming included can mark every ancestor included, one level at a
					// time.
					if (IsIncludedInFilter != value)
					{
						SetFlag(TreeNodeState.IsIncludedInFilter, value);

						// Update parent/filterChildCount and related properties
						if (Parent != null)
						{
							if (value)
							{
								Parent.OnFilteredChildAdded(this);
							}
							else
							{
								Parent.OnFilteredChildRemoved(this);
							}
						}

						RaisePropertyChanged(nameof(IsIncludedInFilter));  // update bindings (mainly expanders)
					}
				}
			}

			public bool IsExplicitlyIncludedInFilter
			{
				get { return StateHasFlag(TreeNodeState.IsExplicitlyIncludedInFilter); }
				set
				{
					// Inclusion is recomputed from the explicit flag and the child count. With
					// auto-expansion on, the ancestors are expanded so that a newly matched node
					// gets a row.
					if (IsExplicitlyIncludedInFilter != value)
					{
						SetFlag(TreeNodeState.IsExplicitlyIncludedInFilter, value);
						UpdateIsIncludedInFilter();

                        // Ensure node is visible
                        if (IsFilterActive && IsConnected && ParentTreeView.AutoExpandFilteredItems)
                        {
                            EnsureExpanded(this);
                        }

						RaisePropertyChanged(nameof(IsExplicitlyIncludedInFilter));  // update bindings (mainly expanders)
					}
				}
			}

			/// <summary>
			/// The default is false. CoerceIsExpanded can override requested values, and the value
			/// is bound two-way to the item through IsExpandedPath.
			/// </summary>
			public static readonly DependencyProperty IsExpandedProperty =
				DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(TreeNode),
											new FrameworkPropertyMetadata(false, OnIsExpandedChanged, CoerceIsExpanded));

			public bool IsExpanded
			{
				get { return (bool) GetValue(IsExpandedProperty); }
				set { SetValue(IsExpandedProperty, value); }
			}

			/// <summary>
			/// Nothing happens before EndInit. Rows change only for a visible node. For a connected
			/// node, NotifyAfterExpand also realizes the children, so expanding a node under a
			/// collapsed ancestor loads its ChildNodes without inserting rows. The first expansion
			/// of a visible node realizes the children inside ExpandInternal, and the
			/// SetItemsSource that follows inserts their rows.
			/// </summary>
			private static void OnIsExpandedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
			{
				var node = (TreeNode) target;
				var isExpanded = (bool) e.NewValue;
				if (node.IsInitialized)
				{
					if (node.IsVisible)
					{
						if (isExpanded)
						{
							node.ParentTreeView.NotifyNodeBeforeExpand(node);
							node.ExpandInternal();
						}
						else
						{
							node.CollapseInternal();
						}
					}

					if (node.IsConnected)
					{
						if (isExpanded)
						{
							node.NotifyAfterExpand();
						}
						else
						{
							node.NotifyAfterCollapse();
						}
					}
				}
			}

			public static readonly DependencyProperty SortComparerProperty =
				DependencyProperty.Register(nameof(SortComparer), typeof(IComparer), typeof(TreeNode));

			public IComparer SortComparer
			{
				get { return (IComparer) GetValue(SortComparerProperty); }
				set { SetValue(SortComparerProperty, value); }
			}

			/// <summary>
			/// This is the target of the lazy binding to the item's IsExpandablePath, created in
			/// the IsExpandable getter.
			/// </summary>
			private static readonly DependencyProperty IsExpandablePrivateProperty =
				DependencyProperty.Register(nameof(IsExpandablePrivateProperty), typeof(bool), typeof(TreeNode),
											new FrameworkPropertyMetadata(OnIsExpandablePrivateChanged));

			public bool IsExpandablePrivate
			{
				get { return (bool) GetValue(IsExpandablePrivateProperty); }
				set { SetValue(IsExpandablePrivateProperty, value); }
			}

			/// <summary>
			/// IsExpandable is announced to container bindings. Outside coercion, a node that
			/// becomes expandable takes IsDefaultExpanded, and one that stops being expandable
			/// collapses. The guard avoids setting IsExpanded while its own coercion is running.
			/// </summary>
			private static void OnIsExpandablePrivateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
			{
				var node = (TreeNode)target;
				node.RaisePropertyChanged(nameof(IsExpandable));

				if (node.IsInCoerceIsExpandedCount == 0)
				{
					// Automatically update IsExpanded when IsExpandable changes.
					if (node.IsExpandablePrivate)
					{
						node.IsExpanded = node.IsDefaultExpanded;
					}
					else
					{
						node.IsExpanded = false;
					}
				}
			}

			/// <summary>
			/// This is the expansion a node takes when its item becomes expandable.
			/// ShouldLoadExpanded also reports it.
			/// </summary>
			public static readonly DependencyProperty IsDefaultExpandedProperty =
				DependencyProperty.Register(nameof(IsDefaultExpanded), typeof(bool), typeof(TreeNode));

			public bool IsDefaultExpanded
			{
				get { return (bool) GetValue(IsDefaultExpandedProperty); }
				set { SetValue(IsDefaultExpandedProperty, value); }
			}

			/// <summary>
			/// Delays before the spinner animation starts while expanding or refreshing.
			/// </summary>
			private static readonly TimeSpan ExpansionSpinStartDelay = TimeSpan.FromMilliseconds(100);
			/// <summary>
			/// Refreshes wait five times longer than expansions before the spinner starts.
			/// </summary>
			private static readonly TimeSpan RefreshSpinStartDelay = TimeSpan.FromMilliseconds(500);

			/// <summary>
			/// This is set while the expanded child items are being loaded asynchronously.
			/// 
			/// PropertyMetadata is provided to start an animation when the property changes.
			/// </summary>
			private static readonly DependencyPropertyKey IsExpandingAsynchronouslyPropertyKey =
				DependencyProperty.RegisterReadOnly(nameof(IsExpandingAsynchronously), typeof(bool), typeof(TreeNode),
													new PropertyMetadata(Boxes.BooleanFalse, OnAsynchronousTriggerPropertyChanged));

			public static readonly DependencyProperty IsExpandingAsynchronouslyProperty =
				IsExpandingAsynchronouslyPropertyKey.DependencyProperty;

			/// <summary>
			/// This is true between an expansion whose ItemsSource reports
			/// ISupportInitializeNotification.IsInitialized as false and that source's Initialized
			/// event.
			/// </summary>
			public bool IsExpandingAsynchronously
			{
				get { return (bool) GetValue(IsExpandingAsynchronouslyProperty); }
				private set { SetValue(IsExpandingAsynchronouslyPropertyKey, Boxes.Box(value)); }
			}

			private static readonly DependencyPropertyKey IsInSpinAnimationPropertyKey =
				DependencyProperty.RegisterReadOnly(nameof(IsInSpinAnimation), typeof(bool), typeof(TreeNode),
													new PropertyMetadata(Boxes.BooleanFalse));

			public static readonly DependencyProperty IsInSpinAnimationProperty =
				IsInSpinAnimationPropertyKey.DependencyProperty;

			/// <summary>
			/// This only becomes true once the start delay has elapsed. For example, a load that
			/// finishes 50 ms into the 100 ms expansion delay never shows the spinner.
			/// </summary>
			public bool IsInSpinAnimation
			{
				get { return (bool) GetValue(IsInSpinAnimationProperty); }
				private set { SetValue(IsInSpinAnimationPropertyKey, Boxes.Box(value)); }
			}

			/// <summary>
			/// Similar to IsExpandingAsynchronously, but used while refreshing.
			/// </summary>
			private static readonly DependencyPropertyKey IsRefreshingAsynchronouslyPropertyKey =
				DependencyProperty.RegisterReadOnly(nameof(IsRefreshingAsynchronously), typeof(bool), typeof(TreeNode),
													new PropertyMetadata(Boxes.BooleanFalse, OnAsynchronousTriggerPropertyChanged));

			public static readonly DependencyProperty IsRefreshingAsynchronouslyProperty =
				IsRefreshingAsynchronouslyPropertyKey.DependencyProperty;

			/// <summary>
			/// While this is true, SpinStartDelay uses the refresh delay instead of the expansion
			/// delay.
			/// </summary>
			public bool IsRefreshingAsynchronously
			{
				get { return (bool) GetValue(IsRefreshingAsynchronouslyProperty); }
				private set { SetValue(IsRefreshingAsynchronouslyPropertyKey, Boxes.Box(value)); }
			}

			/// <summary>
			/// While either flag is set, the delay timer is started. When both are clear, the
			/// animation and any pending timer are stopped.
			/// </summary>
			private static void OnAsynchronousTriggerPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
			{
				var node = (TreeNode) target;
				if (node.IsExpandingAsynchronously || node.IsRefreshingAsynchronously)
				{
					node.StartSpinWaitTimer();
				}
				else
				{
					node.StopSpinAnimation();
				}
			}

			/// <summary>
			/// All of a node's boolean state is packed into the single State field, one bit per
			/// member.
			/// </summary>
			[Flags]
			private enum TreeNodeState
			{
				AreChildNodesRealized = 1 << 0,
				IsInitialized = 1 << 1,
				IsInitializing = 1 << 2,
				ProcessingBeforeExpand = 1 << 3,
				IsExplicitlyIncludedInFilter = 1 << 4,
				IsIncludedInFilter = 1 << 5,
				AreItemsPlaceholders = 1 << 6,
				IsFilterActive = 1 << 7,
				IsVisible = 1 << 8,
			}

			/// <summary>
			/// IsInCoerceIsExpandedCount is raised because reading IsExpandable may create a
			/// binding whose callback would otherwise set IsExpanded again. For example, true on a
			/// node that is not expandable becomes false, and false on an expandable permanent root
			/// becomes true.
			/// </summary>
			private static object CoerceIsExpanded(DependencyObject target, object value)
			{
				var node = (TreeNode)target;
				 node.IsInCoerceIsExpandedCount++;
				try
				{
					var newValue = (bool) value;

					// Don't allow expansion if the node doesn't have children (can happen due to
					// filtering).
					if (newValue && !node.IsExpandable)
						return Boxes.BooleanFalse;

					// Ensure root nodes are always expanded if they have children
					if (!newValue && node.IsPermanentlyExpandedRoot && node.IsExpandable)
						return Boxes.BooleanTrue;

					return value;
				}
				finally
				{
					node.IsInCoerceIsExpandedCount--;
				}
			}

			/// <summary>
			/// Timer that delays the start of the spinner animation.
			/// </summary>
			private DispatcherTimer WaitToStartSpin { get; set; }

			/// <summary>
			/// A refresh takes precedence when both flags are set.
			/// </summary>
			private TimeSpan SpinStartDelay
			{
				get
				{
					return IsRefreshingAsynchronously
						? RefreshSpinStartDelay
						: ExpansionSpinStartDelay;
				}
			}

			// Removes the nodes excluded by the filter and enters filtered mode.
			private void BeginFiltering()
			{
				// Excluded rows are removed while the flag is still clear, and the flag is set
				// afterwards.
				RemoveFilteredNodes();
				SetFlag(TreeNodeState.IsFilterActive, true);

                // Ensure filters don't cause items to become hidden
                if (IsConnected && ParentTreeView.AutoExpandFilteredItems)
                {
                    // Expanding here means the included children stay reachable rather than hidden
                    // under a collapsed node.
                    IsExpanded = true;
                }

				// Each child then decides whether it also filters its own children, based on its
				// count or the source's FilterDescendantBehavior.
				foreach (TreeNode childNode in ChildNodes)
				{
					childNode.UpdateIsFilterActive();
				}
			}

			/// <summary>
			/// This only acts when child rows exist. The rows of excluded children and of their
			/// descendants are removed, but the nodes remain in ChildNodes and LogicalTree so they
			/// can be reinserted later.
			/// </summary>
			private void RemoveFilteredNodes()
			{
				if (IsExpansionVisible)
				{
					foreach (TreeNode childNode in ChildNodes)
					{
						if (!childNode.IsIncludedInFilter)
						{
							RemoveNodeAndDescendants(childNode);
						}
					}
				}
			}

			// Leaves filtered mode, either by discarding placeholder items or by re-inserting
			// the nodes that were hidden by the filter.
			private void EndFiltering()
			{
				// Placeholder children are not the item's real children, so the source is dropped
				// and the node is collapsed. If it was expanded and auto-expansion is off,
				// RestorePreviousExpansion expands it again, which realizes the real children
				// through ItemsPath, and reapplies the earlier expansion state.
				if(AreItemsPlaceholders)
				{
					IList<TreeNode> previousChildNodes = null;
					if (IsExpanded && IsConnected && !ParentTreeView.AutoExpandFilteredItems)
					{
						previousChildNodes = new List<TreeNode>(ChildNodes);
					}

					// Discard the placeholder items.
					SetFlag(TreeNodeState.IsFilterActive, false);
					// Setting null runs ClearItemsSource, which removes the placeholder rows and
					// their node records.
					ItemsSource = null;
					AreChildNodesRealized = false;
					AreItemsPlaceholders = false;

					// Collapse and re-expand to restore the node
					IsExpanded = false;
					if (previousChildNodes != null)
					{
						RestorePreviousExpansion(previousChildNodes);
					}
				}
				else
				{
					// Hidden rows are reinserted before the flag is cleared, and the children then
					// leave filter mode as well.
					InsertFilteredNodes();
					SetFlag(TreeNodeState.IsFilterActive, false);
					foreach (TreeNode childNode in ChildNodes)
					{
						childNode.UpdateIsFilterActive();
					}
				} 
			}

			/// <summary>
			/// Old and new children are matched by item, and only previously expanded ones are
			/// kept. For example, with old A expanded and B collapsed and new A, B and C, A is
			/// restored recursively from its old children while B and C are collapsed.
			/// </summary>
			private void RestorePreviousExpansion(IEnumerable<TreeNode> previousChildNodes)
			{
				IsExpanded = true;

				var previousChildNodesByItem = new Dictionary<object, TreeNode>();
				foreach (TreeNode node in previousChildNodes.Where(n => n.IsExpanded))
				{
					previousChildNodesByItem[node.Item] = node;
				}

				foreach (TreeNode childNode in ChildNodes)
				{
					TreeNode previousNode;
					if (previousChildNodesByItem.TryGetValue(childNode.Item, out previousNode))
					{
						childNode.RestorePreviousExpansion(previousNode.ChildNodes);
					}
					else
					{
						childNode.IsExpanded = false;
					}
				}
			}

			private void InsertFilteredNodes()
			{
				// Don't expand items in the visual tree if the expansion isn't already visible
				if (IsExpansionVisible)
				{
					// Walking backwards means each hidden child finds its already reinserted
					// following sibling, so it lands directly in front of it.
					for (int i = ChildNodes.Count - 1; i >= 0; i--)
					{
						if (!ChildNodes[i].IsVisible)
						{
							int treeInsertIndex = ConvertCollectionIndexToTreeIndex(i);
							InsertNodeAndDescendants(treeInsertIndex, ChildNodes[i]);
						}
					}
				}
			}

			/// <summary>
			/// The count is raised first; in filter mode a child that was hidden then gets its row
			/// at its collection position.
			/// </summary>
			private void OnFilteredChildAdded(TreeNode childNode)
			{
				FilterChildCount++;

				// Don't update the visual tree if the expansion isn't already visible
				if (IsFilterActive && IsExpansionVisible && !childNode.IsVisible)
				{
					int index = ConvertCollectionIndexToTreeIndex(ChildNodes.IndexOf(childNode));
					InsertNodeAndDescendants(index, childNode);
				}
			}

			/// <summary>
			/// The child's row is removed in filter mode. A placeholder child exists only for the
			/// filter, so it is also taken out of the placeholder list and LogicalTree;
			/// RemoveNodeCore ignores it if its record is already gone.
			/// </summary>
			private void OnFilteredChildRemoved(TreeNode childNode)
			{
				FilterChildCount--;
				if (IsConnected)
				{
					if (IsFilterActive && IsExpansionVisible && childNode.IsVisible)
					{
						RemoveNodeAndDescendants(childNode);
					}

					if (AreItemsPlaceholders)
					{
						PlaceholderChildItems.Remove(childNode.Item);

						// Manually delete child from placeholder list
						ParentTreeView.RemoveNodeCore(childNode);
					}
				}
			}

			/// <summary>
			/// The root is always included. Any other node is included when it matches explicitly
			/// or has at least one included child.
			/// </summary>
			private void UpdateIsIncludedInFilter()
			{
				IsIncludedInFilter = IsVirtualRoot || IsExplicitlyIncludedInFilter || FilterChildCount > 0;
			}

			/// <summary>
			/// The root is skipped here because the tree view sets its flag directly. A child
			/// filters only while its parent filters and a source is set, and then only if it has
			/// included children or the source excludes its descendants by default; otherwise all
			/// of its children are shown.
			/// </summary>
			private void UpdateIsFilterActive()
			{
				if (Parent != null)
				{
					if (!Parent.IsFilterActive || ParentTreeView.FilteredItemsSource == null)
					{
						IsFilterActive = false;
					}
					else
					{
						IsFilterActive = FilterChildCount > 0 ||
											ParentTreeView.FilteredItemsSource.GetFilterDescendantsBehavior(Item) == FilterDescendantBehavior.ExcludeDescendantsByDefault;
					}
				}
			}

			private void CollapseInternal()
			{
				// Selection may move to this node when collapsing deselects everything beneath it.
				RemoveChildItems(allowSelectionChange: true);
				(Item as ISupportExpansionEvents)?.AfterCollapse();
			}

			/// <summary>
			/// Removes all items that are a descendant of this TreeNode from the TreeView.InternalItems and preserves the TreeNode
			/// records.
			/// </summary>
			private void RemoveChildItems(bool allowSelectionChange = true)
			{
				if(ParentTreeView != null)
				{
					// For the root, every row is one of its descendants, so all rows go.
					if (IsVirtualRoot)
					{
                        ClearNodes();
                    }
					else
					{
						// The rows to remove are those from just after this node's row to the row
						// of its last visible descendant. For example, a node at row 4 whose last
						// visible descendant is at row 9 loses rows 9 down to 5; removing them
						// back to front keeps the lower indices valid.
						int index = ParentTreeView.InternalItems.IndexOf(Item);
						int descendantIndex = GetLastVisibleDescendantOrSelf().TreeIndex;

						// Deselect the descendants that are about to be removed.
						for (int i = descendantIndex; i > index && ParentTreeView.SelectedItems.Count > 0; i--)
						{
							if (allowSelectionChange)
							{
								if (ParentTreeView.SelectionMode == SelectionMode.Single)
								{
									if (ParentTreeView.SelectedItem == ParentTreeView.InternalItems[i])
									{
										ParentTreeView.SelectedItem = null;
									}
								}
								else
								{
									ParentTreeView.SelectedItems.Remove(ParentTreeView.InternalItems[i]);
								}
							}
						}

						// If collapsing took away every selected row, the collapsing node itself
						// becomes the selection.
						if (allowSelectionChange && ParentTreeView.SelectedItems.Count == 0)
						{
							ParentTreeView.ChangeSelection(this, TreeSelectionAction.SingleSelection);
						}

						// Rows are only removed for a node that has a row itself.
						if (IsVisible)
						{
							for (int toRemove = descendantIndex; toRemove > index; toRemove--)
							{
								RemoveNodeAt(toRemove);
							}
						}
					}
				}
			}

			private void RemoveNodeAt(int index)
			{
				// The node is marked invisible before its row goes, and its record stays in
				// LogicalTree.
				object item = ParentTreeView.InternalItems[index];
				var node = ParentTreeView.GetTreeNode(item);
				node.IsVisible = false;
				ParentTreeView.InternalItems.RemoveAt(index);
			}

			private void ClearNodes()
			{
				// Every row's node is marked invisible, and then all rows are cleared at once.
				foreach (object item in ParentTreeView.InternalItems)
				{
					var node = ParentTreeView.GetTreeNode(item);
					node.IsVisible = false;
				}
				ParentTreeView.InternalItems.Clear();
			}

			/// <summary>
			/// The method descends into the last visible child for as long as that child is
			/// expanded. For example, if the last visible child B is expanded with visible children
			/// C and D, the result is D; with no visible child the result is the node itself.
			/// </summary>
			private TreeNode GetLastVisibleDescendantOrSelf()
			{
				TreeNode result = ChildNodes.FindLast(n => n.IsVisible);
				if (result == null)
				{
					return this;
				}

				if (!result.IsExpanded)
				{
					return result;
				}

				return result.GetLastVisibleDescendantOrSelf();
			}

			private void UpdateIsExpandable()
			{
				RaisePropertyChanged(nameof(IsExpandable));
			}

			private void RaisePropertyChanged(string propertyName)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}

			/// <summary>
			/// Return IsPermanentlyExpandedRoot or IsDefaultExpanded for the relevant node item.
			/// </summary>
			public bool ShouldLoadExpanded()
			{
				return IsPermanentlyExpandedRoot || IsDefaultExpanded;
			}

			public void Disconnect()
			{
                // The one-shot Initialized handler from NotifyAfterExpand is detached so that the
                // source does not call back into a removed node.
                var supportsInitializeNotification = ItemsSource as ISupportInitializeNotification;
                if(supportsInitializeNotification != null)
				{
                    supportsInitializeNotification.Initialized -= OnExpandedItemsInitialized;
                }

				// Clearing the ItemsSource binding while ParentTreeView is still set lets
				// ClearItemsSource remove child rows and child records first. Clearing Parent
				// afterwards gives back the parent's filter count.
				BindingOperations.ClearBinding(this, ItemsSourceProperty);
				BindingOperations.ClearBinding(this, IsExpandedProperty);

				ParentTreeView = null;
				Parent = null;
			}

			private void OnExpandedItemsInitialized(object sender, EventArgs eventArgs)
			{
                ((ISupportInitializeNotification) sender).Initialized -= OnExpandedItemsInitialized;

				IsExpandingAsynchronously = false;
				OnExpandedItemsLoaded();
			}

			private bool StateHasFlag(TreeNodeState flag)
			{
				// Each flag is a single bit, so any overlap means the flag is set.
				return (State & flag) > 0;
			}

			private void SetFlag(TreeNodeState flag, bool set)
			{
				if (set)
				{
					State |= flag;
				}
				else
				{
					State &= ~flag;
				}
			}

			/// <summary>
			/// Rows are removed while they are still visible, then all child node records, and only
			/// then is the view unhooked. A node without a view has nothing to clear.
			/// </summary>
			private void ClearItemsSource()
			{
				if (ItemsSourceView != null)
				{
					if (IsExpansionVisible)
					{
						RemoveChildItems(allowSelectionChange: true);
					}
					if (IsConnected)
					{
						SyncChildNodes(null);
					}

					UnhookCollectionView(ItemsSourceView);
					ItemsSourceView = null;
					ChildNodes.Clear();
				}
			}

			private void HookCollectionView(ICollectionView view)
			{
				// This is a weak listener, so the collection does not keep the node alive. Events
				// arrive through ReceiveWeakEvent.
				CollectionChangedEventManager.AddListener(view, this);
			}

			private void UnhookCollectionView(ICollectionView view)
			{
				CollectionChangedEventManager.RemoveListener(view, this);
			}

			/// <summary>
			/// The order is: drop the old source, build ChildNodes, subscribe to changes, then
			/// insert rows if the expansion is visible.
			/// </summary>
			private void SetItemsSource(IEnumerable newValue)
			{
				ClearItemsSource();

				ItemsSourceView = CollectionViewSource.GetDefaultView(newValue);
				// Prepare ChildNodes for insert. This won't create the visual children in the TreeView --
				// we need a separate facility for that.
				if (IsConnected)
				{
					SyncChildNodes(ItemsSourceView);
				}

				HookCollectionView(ItemsSourceView);

				if (IsExpansionVisible)
				{
					// Show children in TreeView
					InsertChildItems(ItemsSourceView);
				}
			}

			private void SyncChildNodes(IEnumerable newSource)
			{
				// Starting from the old children, the set later receives every node created, so
				// nodes made during an abandoned pass are also removed if the final pass does not
				// use them. For example, old children A and B with a new source of B and C delete
				// A, reuse B and create C.
				var nodesToDelete = new HashSet<TreeNode>(ChildNodes);

				// Repopulate ChildNodes from the new source.
				ChildNodes.Clear();
				if (newSource != null)
				{
					while (true)
					{
						// We need a snapshot: we want the length of view and the members of view to be synchronized.
						using (var snapshot = new EnumerableSnapshot(newSource))
						{
							foreach (object item in snapshot)
							{
								TreeNode childNode = ParentTreeView.GetOrCreateTreeNode(item, this);
								ChildNodes.Add(childNode);
								nodesToDelete.Add(childNode);

								// Restart the snapshot creation if the source changed.
								if (snapshot.DetectedChange)
								{
									break;
								}
							}

							// After a change mid-enumeration, the partly filled list is dropped
							// and a fresh snapshot is taken.
							if (snapshot.DetectedChange)
							{
								ChildNodes.Clear();
								continue;
							}
						}
						break;
					}

					// Don't delete nodes that are still current (have an item that is in the new cache)
					foreach (TreeNode node in ChildNodes)
					{
						nodesToDelete.Remove(node);
					}
				}

				// Remove the obsolete nodes from the underlying TreeView
				foreach (TreeNode node in nodesToDelete)
				{
					ParentTreeView.RemoveTreeNode(node);
				}
			}

            /// <summary>
            /// On the first expansion, realizing the children inserts their rows through
            /// SetItemsSource. Later expansions insert rows from the view that already exists.
            /// </summary>
            private void ExpandInternal()
			{
				if (IsExpansionVisible)
				{
					if(!AreChildNodesRealized)
					{
						RealizeChildNodesCore();
					}
					else if (ItemsSourceView != null)
					{
						InsertChildItems(ItemsSourceView);
					}
				}
			}

			/// <summary>
			/// Inserts the child items into the TreeView.InternalItems
			/// </summary>
			private void InsertChildItems(IEnumerable childItems)
			{
				// The root's children start at row 0, and any other node's children start directly
				// below its row.
				int index = 0;
				if (!IsVirtualRoot)
				{
					index = ParentTreeView.InternalItems.IndexOf(Item) + 1;
				}

				InsertItems(index, childItems);
			}

			/// <summary>
			/// Insert TreeNodes into the underlying TreeView.
			/// Delayed expansion is used because descendants of an inserted node can't appear until the inserted
			/// node is added to the TreeView.InternalItems (even if the inserted node is seen as being expanded).
			/// </summary>
			private void InsertItems(int index, IEnumerable items)
			{
				var toExpand = new List<TreeNode>();
				foreach (object item in items)
				{
					var node = ParentTreeView.GetOrCreateTreeNode(item, this);
					// In filter mode excluded items get no row, and the index only advances for
					// inserted rows. For example, with items A, B and C at index 5 where B is
					// excluded, A goes to row 5 and C to row 6.
					if (!IsFilterActive || node.IsIncludedInFilter)
					{
						InsertNode(index, node);
						if (node.IsExpanded)
						{
							toExpand.Add(node);
                        }

                        index++;
					}
				}

				foreach (var node in toExpand)
				{
					node.ExpandInternal();
				}
			}

			/// <summary>
			/// Just sets node.IsVisible = true and inserts the item into TreeView.InternalItems.
			/// </summary>
			private void InsertNode(int index, TreeNode node)
			{
				node.IsVisible = true;
				ParentTreeView.InternalItems.Insert(index, node.Item);
			}

			/// <summary>
			/// When the node is expanded, its children's rows follow directly after it.
			/// </summary>
			private void InsertNodeAndDescendants(int index, TreeNode node)
			{
				InsertNode(index, node);
				if (node.IsExpanded)
				{
					node.ExpandInternal();
				}
			}

			public void RealizeChildNodes()
			{
				if (!AreChildNodesRealized)
				{
					RealizeChildNodesCore();
				}
			}

			private void RealizeChildNodesCore()
			{
                // The placeholder collection starts empty and is sorted by SortComparer through
                // its default ListCollectionView. SetItemsSource takes that same default view for
                // the collection, so the custom sort applies to the placeholder children.
                if (AreItemsPlaceholders)
                {
                    // Fill with placeholder child items
                    var placeholderItemsSource = new ObservableCollection<object>();

                    ((CollectionViewSource.GetDefaultView(placeholderItemsSource)) as ListCollectionView).CustomSort = SortComparer;
                    ItemsSource = placeholderItemsSource;
                }
                else
                {
					// Real children come from the item's ItemsPath property; the binding fills
					// ItemsSource, and the change callback runs SetItemsSource.
					BindingOperations.SetBinding(this, ItemsSourceProperty, new Binding() { Source = Item, Path = new PropertyPath(ParentTreeView.ItemsPath) });
				}
				AreChildNodesRealized = true;
			}

			/// <summary>
			/// The flag is reset in a finally block, so an exception from BeforeExpand cannot leave
			/// IsExpansionVisible false.
			/// </summary>
			internal void NotifyBeforeExpand()
			{
				var se = Item as ISupportExpansionEvents;
				if (se != null)
				{
					try
					{
						ProcessingBeforeExpand = true;
						se.BeforeExpand();
					}
					finally
					{
						ProcessingBeforeExpand = false;
					}
				}
			}

			/// <summary>
			/// Children are realized even when the node has no row. The expanded event comes first,
			/// and the loaded event follows either now or when the source finishes initializing.
			/// </summary>
			private void NotifyAfterExpand()
			{
				RealizeChildNodes();

				OnExpanded();
				var initNotification = ItemsSource as ISupportInitializeNotification;
				if(initNotification == null || initNotification.IsInitialized)
				{
					OnExpandedItemsLoaded();
				}
				else
				{
					IsExpandingAsynchronously = true;

                    initNotification.Initialized += OnExpandedItemsInitialized;
				}
			}

			private void NotifyAfterCollapse()
			{
				OnCollapsed();
			}

			private void OnCollapsed()
			{
				// The root is never reported in NodeCollapsed, NodeExpanded or
				// NodeExpandedItemsLoaded.
				if (!IsVirtualRoot)
				{
					ParentTreeView.OnCollapsed(this);
				}
			}

			private void OnExpanded()
			{
				if (!IsVirtualRoot)
				{
					ParentTreeView.OnExpanded(this);
				}
			}

			private void OnExpandedItemsLoaded()
			{
				if (!IsVirtualRoot)
				{
					ParentTreeView.OnExpandedItemsLoaded(this);
				}
			}

			private void StartSpinWaitTimer()
			{
				// The timer runs once: its tick starts the animation and then stops and drops the
				// timer.
				WaitToStartSpin = new DispatcherTimer(SpinStartDelay, DispatcherPriority.Normal,
														(sender, e) =>
														{
															IsInSpinAnimation = true;

															// The wait has expired; stop the timer.
															StopSpinWaitTimer();
														}, Dispatcher);
				WaitToStartSpin.Start();
			}

			private void StopSpinWaitTimer()
			{
				if (WaitToStartSpin != null)
				{
					WaitToStartSpin.Stop();
					WaitToStartSpin = null;
				}
			}

			private void StopSpinAnimation()
			{
				IsInSpinAnimation = false;

				// Cancel any pending wait as well.
				StopSpinWaitTimer();
			}

			/// <summary>
			/// Returns the receiver if it is visible, otherwise the nearest visible sibling or ancestor.
			/// Returns null if no such node is visible.
			/// </summary>
			public TreeNode FindNearestVisibleNode()
			{
				if (IsVisible)
				{
					return this;
				}

				if (Parent == null)
				{
					return null;
				}

				// Siblings are preferred over ancestors. The next visible sibling is tried first,
				// then the last visible row beneath the nearest visible earlier sibling, and only
				// then the parent's nearest visible node. For example, if A, B and C are siblings
				// and B disappears, C is chosen; if C is hidden too, A's last visible descendant
				// is chosen.
				if (Parent.ChildNodes != null)
				{
					int index = Parent.ChildNodes.IndexOf(this);
					if (index >= 0)
					{
						// Find next visible item
						for (int i = index + 1; i < Parent.ChildNodes.Count; i++)
						{
							if (Parent.ChildNodes[i].IsVisible)
							{
								return Parent.ChildNodes[i];
							}
						}

						// Find last visible item below
						for (int i = index - 1; i >= 0; i--)
						{
							if (Parent.ChildNodes[i].IsVisible)
							{
								return Parent.ChildNodes[i].GetLastVisibleDescendantOrSelf();
							}
						}
					}
				}

				return Parent.FindNearestVisibleNode();
			}

			private void HandleCollectionChanged(NotifyCollectionChangedEventArgs args)
			{
				// Only handle event if the node is connected to a TreeView
				if (IsConnected)
				{
					// Changes to a disconnected node's collection are ignored; anything else is
					// mapped onto ChildNodes and the rows.
					switch (args.Action)
					{
						case NotifyCollectionChangedAction.Add:
							InsertChangedItems(args.NewStartingIndex, args.NewItems);
							break;

						case NotifyCollectionChangedAction.Remove:
							RemoveChangedItems(args.OldStartingIndex, args.OldItems, true);
							break;

						case NotifyCollectionChangedAction.Replace:
							ReplaceChangedItems(args.OldStartingIndex, args.OldItems, args.NewItems);
							break;

						case NotifyCollectionChangedAction.Move:
							MoveChangedItems(args.OldStartingIndex, args.NewStartingIndex, args.NewItems);
							break;

						case NotifyCollectionChangedAction.Reset:
							ResetChangedItems();
							break;
					}
				}
			}

			private void InsertChangedItems(int childIndex, IList items)
			{
				// Rows are inserted before ChildNodes changes, so the converted index still finds
				// the first visible sibling at or after the insert position and places the new
				// rows just before it.
				if (IsExpansionVisible)
				{
					int convertedIndex = ConvertCollectionIndexToTreeIndex(childIndex);
					InsertItems(convertedIndex, items);
				}

				foreach (object item in items)
				{
					var node = ParentTreeView.GetOrCreateTreeNode(item, this);
					ChildNodes.Insert(childIndex, node);
					childIndex++;
				}
			}

			/// <summary>
			/// The method uses the row of the first visible child at or after the position, or else
			/// the row after the node's last visible descendant. For example, with children A at
			/// row 3, B hidden and C at row 7, position 1 gives row 7. For the root with no visible
			/// children this gives -1 + 1 = 0.
			/// </summary>
			private int ConvertCollectionIndexToTreeIndex(int collectionIndex)
			{
				for (int i = collectionIndex; i < ChildNodes.Count; i++)
				{
					if (ChildNodes[i].IsVisible)
					{
						return ChildNodes[i].TreeIndex;
					}
				}
				return GetLastVisibleDescendantOrSelf().TreeIndex + 1;
			}

			internal int GetCollectionIndex()
			{
				return Parent.ChildNodes.IndexOf(this);
			}

			/// <summary>
			/// For a Move, removeNodeRecord is false, so the nodes and their expansion state
			/// survive until InsertChangedItems picks them up again. When the removal leaves
			/// nothing selected, the sibling now at the same index is selected, clamped to the last
			/// child; for example, removing the last of five children selects the new last child at
			/// index 3.
			/// </summary>
			private void RemoveChangedItems(int childIndex, IList items, bool removeNodeRecord)
			{
				// Remove the visible nodes of the removed range from the TreeView.
				if (IsExpansionVisible)
				{
					int endIndex = childIndex + items.Count;
					for (int i = childIndex; i < endIndex; i++)
					{
						TreeNode childNode = ChildNodes[i];
						if (childNode.IsVisible)
						{
							RemoveNodeAndDescendants(childNode);
						}
					}
				}

				var oldNodes = ChildNodes.GetRange(childIndex, items.Count);
				ChildNodes.RemoveRange(childIndex, items.Count);

				if (removeNodeRecord)
				{
					foreach (TreeNode node in oldNodes)
					{
						ParentTreeView.RemoveTreeNode(node);
					}
				}

				// Handle selection changes
				if (ParentTreeView.SelectedItems.Count == 0)
				{
					if (childIndex >= ChildNodes.Count)
					{
						childIndex = ChildNodes.Count - 1;
					}

					// If there are more child nodes, select the nearest one
					if (ChildNodes.Count > 0)
					{
						ParentTreeView.ChangeSelection(ChildNodes[childIndex], TreeSelectionAction.SingleSelection, false);
					}
					// Otherwise, select yourself if possible
					else if(!IsVirtualRoot)
					{
						ParentTreeView.ChangeSelection(this, TreeSelectionAction.SingleSelection, false);
					}
				}
			}

			/// <summary>
			/// The child's descendants are removed first, while its own row still marks where they
			/// start, and then the child's row.
			/// </summary>
			private void RemoveNodeAndDescendants(TreeNode childNode)
			{
				childNode.RemoveChildItems();
				if (childNode.IsVisible)
				{
					RemoveNodeAt(childNode.TreeIndex);
				}
			}

			private void ReplaceChangedItems(int index, IList oldItems, IList newItems)
			{
				// Replaced items lose their node records before the new items are inserted.
				RemoveChangedItems(index, oldItems, true);
				InsertChangedItems(index, newItems);
			}

			private void MoveChangedItems(int oldIndex, int newIndex, IList newItems)
			{
				RemoveChangedItems(oldIndex, newItems, false);
				InsertChangedItems(newIndex, newItems);
			}

			/// <summary>
			/// The scope saves the selection before any row disappears.
			/// </summary>
			private void ResetChangedItems()
			{
				using (new EvneVexTreeView.SelectionPreservationScope(ParentTreeView))
				{
                    // Remove intrinsic child items, unless we preserved the selection
				    if (IsExpansionVisible)
                    {
	                    // When some selection was saved, collapsing does not reselect this node,
	                    // leaving RestorePreviousSelection to choose. With nothing saved, the
	                    // usual collapse selection applies.
	                    RemoveChildItems(allowSelectionChange: !ParentTreeView.LastSelectedItems.Any());
	                }

					SyncChildNodes(ItemsSourceView);
					if (IsExpansionVisible)
					{
						InsertChildItems(ItemsSourceView);
					}
				}
			}

			internal void ScrollExpansionIntoView()
			{
				// Don't scroll unless the expansion is visible
				if (IsExpansionVisible)
				{
					var scrollViewer = ParentTreeView.ScrollViewer;
					// With item-based scrolling, offsets and viewport height are counted in rows,
					// so row indexes can be compared with them directly.
					if (scrollViewer?.CanContentScroll == true)
					{
						// Try to scroll up only as much as necessary to make the entire expansion
						// visible and in view.
						int firstVisibleIndex = TreeIndex;
						int lastVisibleIndex = GetLastVisibleDescendantOrSelf().TreeIndex + 1;  // add one to avoid an off-by-one error
						// For example, a node at row 10 whose last descendant is at row 24 spans
						// 25 - 10 = 15 rows; with a viewport of 10 rows that cannot fit, so the
						// view scrolls to row 10. With the last descendant at row 16 instead (span
						// 7), at offset 5 the end at 17 is past 15, so the view scrolls to 7.
						if (lastVisibleIndex - firstVisibleIndex > scrollViewer.ViewportHeight)
						{
							// Cannot fit the entire expansion into view. Scroll to the first visible item.
							scrollViewer.ScrollToVerticalOffset(firstVisibleIndex);
						}
                        else if (lastVisibleIndex > scrollViewer.VerticalOffset + scrollViewer.ViewportHeight)
                        {
							// Cannot see entire expansion. Scroll the last item into view.
							scrollViewer.ScrollToVerticalOffset(lastVisibleIndex - scrollViewer.ViewportHeight);
						}
                    }
                }
			}

			// IWeakEventListener interface method
			public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
			{
				// Cast is safe because the WeakEventManager specifies the arg type.
				if (managerType == typeof(CollectionChangedEventManager))
				{
					// Returning true tells the weak event manager that the event was handled.
					HandleCollectionChanged((NotifyCollectionChangedEventArgs) e);
					return true;
				}

				// PropertyChanged events are accepted but ignored.
				return managerType == typeof(PropertyChangedEventManager);
			}

	        // ISupportInitialize interface methods
			public void BeginInit()
			{
				// Together with EndInit, this lets a node be initialized exactly once. Any
				// repeated or out-of-order call throws.
				if (IsInitializing || IsInitialized)
				{
					throw new InvalidOperationException("Can't call BeginInit multiple times");
				}

				IsInitializing = true;
			}

            // ISupportInitialize interface methods
            public void EndInit()
            {
                if (!IsInitializing)
                {
                    throw new InvalidOperationException("Can't call EndInit without BeginInit");
                }

                if (IsInitialized)
                {
                    throw new InvalidOperationException("Can't call EndInit multiple times");
                }

                IsInitializing = false;
                IsInitialized = true;
            }

			/// <summary>
			/// Nonzero while CoerceIsExpanded runs. OnIsExpandablePrivateChanged then leaves
			/// IsExpanded alone.
			/// </summary>
			private int IsInCoerceIsExpandedCount { get; set; }
		}

		#region RootItemsSource

		public IEnumerable RootItemsSource
		{
			get { return (IEnumerable) GetValue(RootItemsSourceProperty); }
			set { SetValue(RootItemsSourceProperty, value); }
		}

		private static void OnRootItemsSourceChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			EvneVexTreeView self = (EvneVexTreeView) target;
			// The root is visible and expanded, so SetItemsSource inserts the new top-level rows
			// from row 0, and null clears every row.
			self.RootNode.ItemsSource = (IEnumerable) e.NewValue;
		}

        #endregion

		#region IsExpandablePath

		public string IsExpandablePath
		{
			get { return (string) GetValue(IsExpandablePathProperty); }
			set { SetValue(IsExpandablePathProperty, value); }
		}

		#endregion

		#region IsExpandedPath

		public string IsExpandedPath
		{
			get { return (string) GetValue(IsExpandedPathProperty); }
			set { SetValue(IsExpandedPathProperty, value); }
		}

		#endregion

		#region SortComparerPath

		public string SortComparerPath
		{
			get { return (string)GetValue(SortComparerPathProperty); }
			set { SetValue(SortComparerPathProperty, value); }
		}

		#endregion

		#region ItemsPath

		public string ItemsPath
		{
			get { return (string) GetValue(ItemsPathProperty); }
			set { SetValue(ItemsPathProperty, value); }
		}

        #endregion

        #region ShowRootExpander

        public bool ShowRootExpander
		{
			get { return (bool)GetValue(ShowRootExpanderProperty); }
			set { SetValue(ShowRootExpanderProperty, value); }
		}

		#endregion

		#region ShowWatermark

		public bool ShowWatermark
		{
			get { return (bool)GetValue(ShowWatermarkProperty); }
			set { SetValue(ShowWatermarkProperty, value); }
		}

		#endregion

		#region WatermarkText

		public string WatermarkText
		{
			get { return (string)GetValue(WatermarkTextProperty); }
			set { SetValue(WatermarkTextProperty, value); }
		}

        #endregion

        #region AutoExpandFilteredItems

        // If true, nodes included by the filter are automatically expanded into view
        public bool AutoExpandFilteredItems
		{
			get { return (bool)GetValue(AutoExpandFilteredItemsProperty); }
			set { SetValue(AutoExpandFilteredItemsProperty, value); }
		}

        #endregion

        #region FilteredItemsSource

		public IFilteredItemsSource FilteredItemsSource
		{
			get { return (IFilteredItemsSource) GetValue(FilteredItemsSourceProperty); }
			set { SetValue(FilteredItemsSourceProperty, value); }
		}

		private static void OnFilteredItemsSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var treeView = (EvneVexTreeView) obj;
			treeView.OnFilteredItemsSourceChanged(args);
		}

		protected virtual void OnFilteredItemsSourceChanged(DependencyPropertyChangedEventArgs args)
		{
			// Both casts throw InvalidCastException for a source that does not implement
			// IReadOnlyObservableSet.
			var oldSource = (IReadOnlyObservableSet) args.OldValue;
			var newSource = (IReadOnlyObservableSet) args.NewValue;

			using (new EvneVexTreeView.SelectionPreservationScope(this))  // restore selection after change
			{
				// Stop observing old source
				if (oldSource != null)
				{
					CollectionChangedEventManager.RemoveHandler(oldSource, OnFilteredItemsChanged);
				}

				// Update filter state of items
				if (oldSource != null && newSource != null)
				{
					ChangeFilteredItems(oldSource, newSource, newSource.Contains);
				}
				else if (oldSource != null)
				{
					// With only an old source, filter mode ends before the flags are cleared, so
					// the hidden rows are reinserted while the nodes are still marked.
					RootNode.IsFilterActive = false;
					RemoveFilteredItems(oldSource);
				}
				else if (newSource != null)
				{
					// With only a new source, items are marked before filter mode begins, so
					// BeginFiltering removes only the rows that are not included.
					AddFilteredItems(newSource);
					RootNode.IsFilterActive = true;
				}

				// Observe the new source
				if (newSource != null)
				{
					CollectionChangedEventManager.AddHandler(newSource, OnFilteredItemsChanged);
				}
			}
		}

		private void OnFilteredItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The scope restores a nearby selection if the filtered rows take away every selected
			// item.
			using (new EvneVexTreeView.SelectionPreservationScope(this))
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						AddFilteredItems(e.NewItems);
						break;

					case NotifyCollectionChangedAction.Remove:
						RemoveFilteredItems(e.OldItems);
						break;

					case NotifyCollectionChangedAction.Replace:
						var newItems = new HashSet<object>(e.NewItems.Cast<object>());
						ChangeFilteredItems(e.OldItems, newItems, newItems.Contains);
						break;

					case NotifyCollectionChangedAction.Reset:
						// On a reset, each node's explicit flag is recomputed from source
						// membership. Source items without a node go through AddFilteredItems so
						// that they get placeholders. The nodes are copied to a list because
						// changing flags can add or remove LogicalTree entries during the loop.
						var remainingItems = new HashSet<object>(FilteredItemsSource.Cast<object>());
						foreach (TreeNode node in LogicalTree.Values.ToList())
						{
							node.IsExplicitlyIncludedInFilter = FilteredItemsSource.Contains(node.Item);
							remainingItems.Remove(node.Item);
						}
						AddFilteredItems(remainingItems);
						break;
				}
			}
		}

		/// <summary>
		/// New items are marked before old ones are cleared, and old items that are still in the
		/// new set are skipped.
		/// </summary>
		private void ChangeFilteredItems(IEnumerable oldItems, IEnumerable newItems, Predicate<object> isNewItemPredicate)
		{
			AddFilteredItems(newItems);
			RemoveFilteredItems(oldItems.Cast<object>().Where(i => !isNewItemPredicate(i)));
		}

		private void AddFilteredItems(IEnumerable newItems)
		{
			foreach (object item in newItems)
			{
				foreach (TreeNode node in GetNodesForFilter(item))
				{
					node.IsExplicitlyIncludedInFilter = true;
				}
			}
		}

		/// <summary>
		/// The method recurses up through the parent items. For example, for item C with parent B
		/// whose parent A has an unrealized node, B becomes a placeholder under A and C a
		/// placeholder under B. It returns an empty list when no evaluator is set or no parent
		/// resolves to a node.
		/// </summary>
		private IEnumerable<TreeNode> GetNodesForFilter(object item)
		{
			TreeNode node = GetTreeNode(item, throwIfNotFound: false);
			if (node != null)
			{
				return new[] { node };
			}

			// Create placeholder nodes beneath the nodes of the item's filter parents
			var result = new List<TreeNode>();
			foreach (TreeNode parentNode in GetContainersFromItem(item).SelectMany(parentItem => GetNodesForFilter(parentItem)))
			{
				node = AssociatePlaceholderNode(item, parentNode);
				if (node != null)
				{
					result.Add(node);
				}
			}
			return result;
		}

		/// <summary>
		/// No placeholder is made when the parent already shows its real children. Otherwise the
		/// item is appended to the placeholder collection; the hooked view reports that addition
		/// and a child node is created for it, which GetOrCreateTreeNode returns.
		/// </summary>
		private TreeNode AssociatePlaceholderNode(object item, TreeNode parent)
		{
			if (parent.AreChildNodesRealized && !parent.AreItemsPlaceholders)
			{
				return null;
			}

			parent.AreItemsPlaceholders = true;
			parent.RealizeChildNodes();
			parent.PlaceholderChildItems.Add(item);
			return GetOrCreateTreeNode(item, parent);
		}

		private IEnumerable<object> GetContainersFromItem(object item)
		{
			// A missing evaluator or a null result both mean the item has no parents.
			return FilterParentEvaluator?.Invoke(item) ?? Enumerable.Empty<object>();
		}

		private void RemoveFilteredItems(IEnumerable oldItems)
		{
			// Items that have no node are skipped.
			foreach (object item in oldItems)
			{
				TreeNode node = GetTreeNode(item, throwIfNotFound: false);
				if (node != null)
				{
					node.IsExplicitlyIncludedInFilter = false;
				}
			}
		}

        #endregion

        #region FilterParentEvaluator

        /// <summary>
        /// Returns the parent items of an item in the FilteredItemsSource that has no TreeNode yet,
        /// so that placeholder nodes can be created beneath the parents' nodes.
        /// </summary>
        public Func<object, IEnumerable<object>> FilterParentEvaluator
		{
			get { return (Func<object, IEnumerable<object>>) GetValue(FilterParentEvaluatorProperty); }
			set { SetValue(FilterParentEvaluatorProperty, value); }
		}

		#endregion

		#region BindableSelectedItems

		public IList BindableSelectedItems
		{
			get { return (IList) GetValue(BindableSelectedItemsProperty); }
			set { SetValue(BindableSelectedItemsProperty, value); }
		}

		/// <summary>
		/// This runs only when the property gets a different list, not when the list's contents
		/// change.
		/// </summary>
		private static void OnBindableSelectedItemsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			EvneVexTreeView treeView = (EvneVexTreeView)target;
			SelectItems(treeView, treeView.BindableSelectedItems);
		}

        #endregion

        #region ChangeSelectionConnector

		public ChangeSelectionActionConnector ChangeSelectionConnector
		{
			get { return (ChangeSelectionActionConnector)GetValue(ChangeSelectionConnectorProperty); }
			set { SetValue(ChangeSelectionConnectorProperty, value); }
		}

		private static void OnChangeSelectionConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			EvneVexTreeView treeView = (EvneVexTreeView)target;

			// Clearing the old connector's handler stops it from still selecting in this view.
			if (e.OldValue is ChangeSelectionActionConnector oldConnector)
			{
				oldConnector.SetExecuteHandler(null);
			}

			if (e.NewValue is ChangeSelectionActionConnector connector)
			{
				connector.SetExecuteHandler((args) =>
				{
					SelectItems(treeView, args.Items);
				});
			}
		}

		private static void SelectItems(EvneVexTreeView treeView, IList items)
		{
			// In single selection mode, only a one-item list selects anything. Each item must
			// implement ITreeNodeViewModel, and every ancestor must already have a node, or
			// GetTreeNode throws.
			if (items != null)
			{
				if (treeView.SelectionMode == SelectionMode.Single)
				{
					if (items.Count == 1)
					{
						// Need to explicitly expand each item in the path in case they don't have a data binding.
						void ExpandParentNode(object item)
						{
							var parentViewModel = ((ITreeNodeViewModel)item).Parent;
							if (parentViewModel != null)
							{
								ExpandParentNode(parentViewModel);
								var parentNode = treeView.GetTreeNode(parentViewModel);
								parentNode.IsExpanded = true;
							}
						}

						ExpandParentNode(items[0]);

						var node = treeView.GetTreeNode(items[0]);
						treeView.ChangeSelection(node, TreeSelectionAction.SingleSelection);
					}
				}
				else
				{
					// The requested items are copied first because clearing SelectedItems runs
					// OnSelectionChanged, which clears BindableSelectedItems, and that may be the
					// very list passed in.
					var requestedItems = items.Cast<object>().ToList();
					treeView.SelectedItems.Clear();
					foreach (object item in requestedItems)
					{
                        // Need to explicitly expand each item in the path in case they don't have a data binding.
                        void ExpandParentNode(object item1)
                        {
                            var parentViewModel = ((ITreeNodeViewModel)item1).Parent;
                            if (parentViewModel != null)
                            {
                                ExpandParentNode(parentViewModel);
                                var parentNode = treeView.GetTreeNode(parentViewModel);
                                parentNode.IsExpanded = true;
                            }
                        }

                        ExpandParentNode(item);

                        var node = treeView.GetTreeNode(item);
						// Each addition moves the anchor, so the last requested item ends up as
						// the anchor.
						treeView.ChangeSelection(node, TreeSelectionAction.AddToSelection);
					}
				}
			}
		}

        #endregion

        #region BringIntoViewConnector

		public BringIntoViewActionConnector BringIntoViewConnector
		{
			get { return (BringIntoViewActionConnector)GetValue(BringIntoViewConnectorProperty); }
			set { SetValue(BringIntoViewConnectorProperty, value); }
		}

		private static void OnBringIntoViewConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			// The old connector stops scrolling this view once it is replaced.
			if (e.OldValue is BringIntoViewActionConnector oldConnector)
			{
				oldConnector.SetExecuteHandler(null);
			}

			if (e.NewValue is BringIntoViewActionConnector connector)
			{
				var treeView = (EvneVexTreeView) target;

				connector.SetExecuteHandler((args) =>
				{
					ScrollIntoView(treeView, args.ItemPath);
				});
			}
		}

		private static ITreeNodeViewModel ScrollIntoView(EvneVexTreeView treeView, string itemsPath)
		{
			// The DataContext must implement ITreeViewViewModel. The path is resolved through its
			// FindNode with true as the second argument, and a null result leads to no scroll. The
			// found object is returned to the caller.
			var rootNode = treeView.GetDataContextOfInterfaceType<ITreeViewViewModel>();
			var node = rootNode.FindNode(itemsPath, true);
			if (node != null)
			{
				treeView.ScrollIntoViewWhenPossiblyUnloaded(node);
			}

			return node;
		}
		#endregion

		#region FocusConnector

		public FocusActionConnector FocusConnector
		{
			get { return (FocusActionConnector)GetValue(FocusConnectorProperty); }
			set { SetValue(FocusConnectorProperty, value); }
		}

		private static void OnFocusConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			// Clearing the old connector's handler stops it from still focusing in this view.
			if (e.OldValue is FocusActionConnector oldConnector)
			{
				oldConnector.SetExecuteHandler(null);
			}

			EvneVexTreeView treeView = (EvneVexTreeView)target;

			if (e.NewValue is FocusActionConnector connector)
			{
				connector.SetExecuteHandler((args) =>
				{
					if (!String.IsNullOrEmpty(args.ItemPath))
					{
						var node = ScrollIntoView(treeView, args.ItemPath);
						if (node != null)
						{
							// FocusItem may leave the focus pending until the item's container is
							// generated.
							treeView.FocusItem(node);
						}
					}
					else
					{
						// Focusing the tree view itself runs OnGotKeyboardFocus, which passes
						// focus on to the anchor or a default item.
						treeView.Focus();
					}
				});
			}
		}

		#endregion
    }
}
