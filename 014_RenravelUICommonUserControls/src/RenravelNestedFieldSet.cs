/*
 * Builds a tree of nested form fields on TreeView, with two switches that act on the controls
 * already inside it. IsReadOnly locks or unlocks the fields, and IsAllExpanded opens or closes
 * every branch. Both act only from their change callbacks, walking the controls found at that
 * moment. Keyboard overrides make numpad minus type a hyphen instead of reaching the tree, and
 * skip TreeView's own key handling for Shift+Tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Renravel.Common.Utility;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelNestedFieldSet : TreeView
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(
                "IsReadOnly",
                typeof(Boolean),
                typeof(RenravelNestedFieldSet),
                new PropertyMetadata(false, IsReadOnlyPropertyChangedCallback));

        public static readonly DependencyProperty IsAllExpandedProperty =
            DependencyProperty.Register(
                "IsAllExpanded",
                typeof(Boolean),
                typeof(RenravelNestedFieldSet),
                new PropertyMetadata(false, IsAllExpandedPropertyChangedCallback));

        static RenravelNestedFieldSet()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenravelNestedFieldSet), new FrameworkPropertyMetadata(typeof(RenravelNestedFieldSet)));
        }

        public Boolean IsReadOnly
        {
            get { return Convert.ToBoolean(GetValue(IsReadOnlyProperty)); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public Boolean IsAllExpanded
        {
            get { return Convert.ToBoolean(GetValue(IsAllExpandedProperty)); }
            set { SetValue(IsAllExpandedProperty, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs eventArgs)
        {
            base.OnPreviewKeyDown(eventArgs);

            // Numpad minus is one of the keys TreeViewItem treats as collapse. Here it is marked
            // handled in every case, and for an editable text box the hyphen is inserted by hand.
            // Example: Text "12345" with SelectionStart 1 and SelectionLength 2 gives "1" + "-" +
            // "45" = "1-45". The caret is then placed at 2, because assigning Text resets the
            // selection.
            if (eventArgs.Key == Key.Subtract)
            {
                if (eventArgs.OriginalSource is TextBox textBox && !textBox.IsReadOnly)
                {
                    var firstPart = textBox.SelectionStart;
                    var lastPart = firstPart + textBox.SelectionLength;

                    var firstHalf = textBox.Text.Substring(0, firstPart);
                    var secondHalf = textBox.Text.Substring(lastPart, textBox.Text.Length - lastPart);

                    textBox.Text = firstHalf + "-" + secondHalf;
                    textBox.SelectionStart = firstPart + 1;
                }

                eventArgs.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs eventArgs)
        {
            // Shift+Tab returns before base.OnKeyDown, so TreeView never processes it. Every other
            // key, plain Tab included, still reaches the base.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) &&
                eventArgs.Key == Key.Tab)
            {
                return;
            }

            base.OnKeyDown(eventArgs);
        }

        /// <summary>
        /// Only containers for this tree's own items are created here, which is why each one is
        /// flagged as top-level.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RenravelNestedFieldSetItem { IsTopLevel = true };
        }

        private static void IsReadOnlyPropertyChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs eventArgs)
        {
            var renravelNestedFieldSet = (RenravelNestedFieldSet)o;
            var children = renravelNestedFieldSet.FindChildrenOfType<Control>();
            var isReadOnly = Convert.ToBoolean(eventArgs.NewValue);

            foreach (var child in children)
            {
                // TreeViewItems are skipped so the rows themselves stay usable. Other controls get
                // IsReadOnly when ReflectionUtil.TrySetProperty succeeds, and otherwise IsEnabled
                // is set to the opposite value. Controls created after the change are not updated.
                if (child is TreeViewItem)
                {
                    continue;
                }

                if (ReflectionUtil.TrySetProperty(child, "IsReadOnly", isReadOnly) == false)
                {
                    child.IsEnabled = !isReadOnly;
                }
            }
        }

        private static void IsAllExpandedPropertyChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs eventArgs)
        {
            var renravelNestedFieldSet = (RenravelNestedFieldSet)o;
            var children = renravelNestedFieldSet.FindChildrenOfType<Control>();
            var isAllExpanded = Convert.ToBoolean(eventArgs.NewValue);

            foreach (var child in children)
            {
                // Only items whose HasItems is true are expanded or collapsed; leaves are left as
                // they are.
                if (child is TreeViewItem treeViewItem &&
                    Convert.ToBoolean(treeViewItem.GetValue(HasItemsProperty)))
                {
                    treeViewItem.SetValue(TreeViewItem.IsExpandedProperty, isAllExpanded);
                }
            }
        }
    }
}
