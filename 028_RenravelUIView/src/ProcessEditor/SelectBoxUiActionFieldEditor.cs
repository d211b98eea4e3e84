/*
 * Builds a drop-down for a parameter with a fixed option list. A combo box shows the options
 * sorted by display name, an adapter wraps it to add an empty choice, and the selected option's
 * Value is written to the Text member of the parameter entry. The adapter, not the combo box, is
 * placed in the container and returned.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using Renravel.Common.Attribute;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    using Renravel.UI.Common.UserControls;

    // Use the UsedImplicitlyAttribute to mark the view model behavior class as "used". This suppresses the corresponding code inspection warning.
    [UsedImplicitly]
    public class SelectBoxUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(
            IUiActionNodeEditorViewModel viewModel,
            Panel container,
            ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField,
            IOperatingContext operatingContext)
        {
            // SortItems is off so the combo box keeps the OrderBy order: options Zoom and Align
            // are listed as Align, then Zoom. DisplayMemberPath shows each option's DisplayName,
            // and SelectedValuePath stores its Value.
            var comboBox = new RenravelComboBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                DisplayMemberPath = "DisplayName",
                SortItems = false,
                SelectedValuePath = "Value",
                ItemsSource = uiActionDisplayField.Options.OrderBy(option => option.DisplayName)
            };

            // Adaptor provides a null item in the list of values to be able to deselect and use default value
            var adaptor = new NullItemSelectorAdapter
            {
                ItemsSource = uiActionDisplayField.Options.OrderBy(option => option.DisplayName),
                NullItem = new ViewElementDisplayFieldOption("(none)", null),
                Selector = comboBox
            };

            // Binding SelectedValue to Text stores the chosen option's Value there. The adapter's
            // empty item carries a null value, so selecting it passes null. No mode is set, so the
            // direction follows SelectedValueProperty's default.
            BindingOperations.SetBinding(comboBox, Selector.SelectedValueProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(
                    $"{this.DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].{nameof(MiriRa.Process.UiActionNodeStaticUiParameterFieldNameExpression.Text)}")
            });

            // Callers get the adapter as the created element, so anything they do with the
            // returned element applies to the wrapper and not to the combo box inside it.
            container.Children.Add(adaptor);

            return adaptor;
        }
    }
}
