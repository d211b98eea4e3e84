/*
 * A popup list of check-box items whose header summarises which items are checked. For each item
 * it keeps a hidden ItemTracker whose DataContext is the item, bound through IsCheckedBinding and
 * DisplayMemberPath. When either bound value changes, the tracker raises an event and
 * DefaultHeaderText is recomputed. OnItemsChanged adds and drops trackers. IsCheckedBinding is
 * applied both to the trackers and to realized item containers, so the check box and the summary
 * read the same item property.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EvneVex.UI.Controls
{
	[TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
	[StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(DropDownCheckBoxListItem))]
	public class DropDownCheckBoxList : HeaderedPopupItemsControl
	{
		/// <summary>
		/// Never placed in the visual tree; it exists only so WPF bindings can watch an item's
		/// checked state and label and report changes to the owning list.
		/// </summary>
		private class ItemTracker : FrameworkElement
		{
			public bool IsCheckedTarget {
				get => (bool)GetValue(IsCheckedTargetProperty);
				set => SetValue(IsCheckedTargetProperty, value);
			}

			public string LabelTarget {
				get => (string)GetValue(LabelTargetProperty);
				set => SetValue(LabelTargetProperty, value);
			}

			public event EventHandler<EventArgs> ItemPropertyAffectingSummaryChanged;

			public static readonly DependencyProperty IsCheckedTargetProperty = DependencyProperty.Register(nameof(IsCheckedTarget), typeof(bool), typeof(ItemTracker), new PropertyMetadata(false, OnIsCheckedOrLabelChanged));

			public static readonly DependencyProperty LabelTargetProperty = DependencyProperty.Register(nameof(LabelTarget), typeof(string), typeof(ItemTracker), new PropertyMetadata(null, OnIsCheckedOrLabelChanged));

			/// <summary>
			/// Both properties share this callback, so a change to either one raises a single
			/// summary event.
			/// </summary>
			private static void OnIsCheckedOrLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				ItemTracker tracker = (ItemTracker)d;
				tracker.ItemPropertyAffectingSummaryChanged?.Invoke(tracker, EventArgs.Empty);
			}
		}

		static DropDownCheckBoxList()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownCheckBoxList), new FrameworkPropertyMetadata(typeof(DropDownCheckBoxList)));
		}

		public static readonly DependencyPropertyKey DefaultHeaderTextPropertyKey = DependencyProperty.RegisterReadOnly(nameof(DefaultHeaderText), typeof(string), typeof(DropDownCheckBoxList), new PropertyMetadata());

		public static readonly DependencyProperty DefaultHeaderTextProperty = DefaultHeaderTextPropertyKey.DependencyProperty;

		public string DefaultHeaderText => (string)GetValue(DefaultHeaderTextProperty);

		/// <summary>
		/// Keyed by the item itself, so equal items share one tracker. The dictionary holds the
		/// trackers strongly, which keeps their bindings alive.
		/// </summary>
		private Dictionary<object, ItemTracker> ItemsWithPropertyChangeHandlersAttached { get; } = new Dictionary<object, ItemTracker>();

		private Binding LabelBinding { get; set; }

		private BindingBase _isCheckedBinding;

		public BindingBase IsCheckedBinding {
			get => _isCheckedBinding;
			set
			{
				// The reference check skips rebinding when the same binding object is assigned
				// again.
				if (!ReferenceEquals(_isCheckedBinding, value))
				{
					_isCheckedBinding = value;

					foreach (var tracker in ItemsWithPropertyChangeHandlersAttached.Values)
					{
						ApplyIsCheckedBindingToTracker(tracker);
					}

					// Only realized containers are found here, because ContainerFromItem returns
					// null for the rest. Those get the binding in PrepareContainerForItemOverride
					// when they are generated.
					foreach (var item in ItemContainerGenerator.Items)
					{
						if (ItemContainerGenerator.ContainerFromItem(item) is DropDownCheckBoxListItem container)
						{
							ApplyIsCheckedBindingToContainer(container);
						}
					}
				}
			}
		}

		protected override DependencyObject GetContainerForItemOverride() => new DropDownCheckBoxListItem();

		protected override bool IsItemItsOwnContainerOverride(object item) => item is DropDownCheckBoxListItem;

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			if (element is DropDownCheckBoxListItem container && IsCheckedBinding != null)
			{
				ApplyIsCheckedBindingToContainer(container);
			}
		}

		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);

			// Rebuilt from the full Items list on every change, whatever the action, so resets and
			// moves are handled the same way as adds and removes.
			var currentItems = new HashSet<object>();

			//Create item trackers for new items
			foreach (var item in Items)
			{
				currentItems.Add(item);
				if (!ItemsWithPropertyChangeHandlersAttached.ContainsKey(item))
				{
					var tracker = new ItemTracker {
						DataContext = item
					};
					if (IsCheckedBinding != null)
					{
						ApplyIsCheckedBindingToTracker(tracker);
					}
					ApplyLabelBinding(tracker);
					// Weak subscription: the tracker's event keeps only a weak reference to this
					// list.
					WeakEventManager<ItemTracker, EventArgs>.AddHandler(tracker, nameof(ItemTracker.ItemPropertyAffectingSummaryChanged), OnItemPropertyAffectingSummaryChanged);
					ItemsWithPropertyChangeHandlersAttached.Add(item, tracker);
				}
			}

			//Detach and remove trackers for old items
			foreach (var kvp in ItemsWithPropertyChangeHandlersAttached.Where(kv => !currentItems.Contains(kv.Key)).ToList())
			{
				// The ToList snapshot above lets entries be removed from the dictionary during
				// this loop.
				var item = kvp.Key;
				WeakEventManager<ItemTracker, EventArgs>.RemoveHandler(kvp.Value, nameof(ItemTracker.ItemPropertyAffectingSummaryChanged), OnItemPropertyAffectingSummaryChanged);
				ItemsWithPropertyChangeHandlersAttached.Remove(item);
			}

			//Recalculate summary
			UpdateDefaultHeaderText();
		}

		protected override void OnDisplayMemberPathChanged(string oldDisplayMemberPath, string newDisplayMemberPath)
		{
			// Clearing the cached binding makes ApplyLabelBinding build a new one from the new
			// path, and every tracker then shares that single Binding instance.
			LabelBinding = null;

			foreach (var tracker in ItemsWithPropertyChangeHandlersAttached.Values)
			{
				ApplyLabelBinding(tracker);
			}
		}

		private BindingExpressionBase ApplyIsCheckedBindingToTracker(ItemTracker tracker) => System.Windows.Data.BindingOperations.SetBinding(tracker, ItemTracker.IsCheckedTargetProperty, IsCheckedBinding);

		private void ApplyIsCheckedBindingToContainer(DropDownCheckBoxListItem container) => container.SetBinding(DropDownCheckBoxListItem.IsCheckedProperty, IsCheckedBinding);

		private void ApplyLabelBinding(ItemTracker tracker)
		{
			if (LabelBinding == null)
			{
				LabelBinding = new Binding(DisplayMemberPath);
			}

			System.Windows.Data.BindingOperations.SetBinding(tracker, ItemTracker.LabelTargetProperty, LabelBinding);
		}

		private void OnItemPropertyAffectingSummaryChanged(object sender, EventArgs e) => UpdateDefaultHeaderText();

		private void UpdateDefaultHeaderText()
		{
			List<ItemTracker> checkedItemTrackers = null;

			foreach (var tracker in ItemsWithPropertyChangeHandlersAttached.Values)
			{
				if (tracker.IsCheckedTarget)
				{
					if (checkedItemTrackers == null)
					{
						checkedItemTrackers = new List<ItemTracker>();
					}
					checkedItemTrackers.Add(tracker);
				}
			}

			string headerText;
			// Example: for items A, B and C with A and C checked, this gives "A, C"; all three
			// checked gives "All"; none checked, or an empty list, gives "None".
			if (checkedItemTrackers == null)
			{
				headerText = "None";
			}
			else if (checkedItemTrackers.Count == Items.Count)
			{
				headerText = "All";
			}
			else
			{
				headerText = string.Join(", ", checkedItemTrackers.Select(tracker => tracker.LabelTarget));
			}

			// Set through the property key because the property is read-only to outside callers.
			SetValue(DefaultHeaderTextPropertyKey, headerText);
		}
	}
}
