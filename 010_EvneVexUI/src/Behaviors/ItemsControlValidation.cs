/*
 * Attaches two view-model connectors to an ItemsControl, both acting on the binding of its
 * ItemsSource. Executing the clear-error connector removes validation errors from that binding,
 * and executing the validate connector refreshes the binding's target from its source. Each change
 * callback detaches the old connector by setting its handler to null before giving the new one a
 * handler that captures the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    /// <summary>
    /// This class is responsible for forcing validation on an ItemsControl binding
    /// from view models.
    /// </summary>
    public static class ItemsControlValidation
    {
        public static readonly DependencyProperty ClearErrorConnectorProperty =
            DependencyProperty.RegisterAttached(
                "ClearErrorConnector",
                typeof(ViewActionConnector),
                typeof(ItemsControlValidation),
                new FrameworkPropertyMetadata(OnClearErrorConnectorChanged));

        public static ViewActionConnector GetClearErrorConnector(ItemsControl itemsControl)
        {
            return (ViewActionConnector)itemsControl.GetValue(ClearErrorConnectorProperty);
        }

        public static void SetClearErrorConnector(ItemsControl itemsControl, ViewActionConnector value)
        {
            itemsControl.SetValue(ClearErrorConnectorProperty, value);
        }

        public static void OnClearErrorConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws for a target that is not an ItemsControl, so the property can only
            // be attached to ItemsControls.
            var element = (ItemsControl)target;

            if (e.OldValue is ViewActionConnector oldValidateConnector)
            {
                oldValidateConnector.SetExecuteHandler(null);
            }
            if (e.NewValue is ViewActionConnector newValidateConnector)
            {
                newValidateConnector.SetExecuteHandler(() =>
                {
                    // Returns null when ItemsSource is not bound, in which case there is nothing
                    // to clear.
                    var itemBindingExpression = element?.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                    if (itemBindingExpression != null)
                    {
                        // ClearInvalid removes the validation errors recorded on this binding
                        // expression, so any error display tied to it goes away.
                        Validation.ClearInvalid(itemBindingExpression);
                    }
                });
            }
        }

        public static readonly DependencyProperty ValidateConnectorProperty =
            DependencyProperty.RegisterAttached(
                "ValidateConnector",
                typeof(ViewActionConnector),
                typeof(ItemsControlValidation),
                new FrameworkPropertyMetadata(OnValidateConnectorChanged));

        public static ViewActionConnector GetValidateConnector(ItemsControl itemsControl)
        {
            return (ViewActionConnector)itemsControl.GetValue(ValidateConnectorProperty);
        }

        public static void SetValidateConnector(ItemsControl itemsControl, ViewActionConnector value)
        {
            itemsControl.SetValue(ValidateConnectorProperty, value);
        }

        public static void OnValidateConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var element = (ItemsControl)target;

            // Uses the same detach-then-attach order as the clear-error connector.
            if (e.OldValue is ViewActionConnector oldValidateConnector)
            {
                oldValidateConnector.SetExecuteHandler(null);
            }
            if (e.NewValue is ViewActionConnector newValidateConnector)
            {
                newValidateConnector.SetExecuteHandler(() =>
                {
                    var itemBindingExpression = element?.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                    // UpdateTarget re-reads the bound source value into ItemsSource, running the
                    // binding's transfer from the view model again; nothing happens when
                    // ItemsSource is unbound.
                    itemBindingExpression?.UpdateTarget();
                });
            }
        }
    }
}
