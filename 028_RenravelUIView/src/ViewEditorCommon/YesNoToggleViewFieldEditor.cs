/*
 * Creates a toggle button styled from the application resource ViewEditorYesNoToggleButton and
 * binds its checked state to the field's Text entry in the display field value collection. It then
 * adds the button to the container and returns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Renravel.Infrastructure.Converters;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using Renravel.Common.Attribute;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// This class configures the editing of yes/no radio button display fields, used in the Renravel designer.
    /// </summary>
    [UsedImplicitly]
    public class YesNoToggleViewFieldEditor : ViewFieldEditorBase
    {        
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
            ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            // FindResource throws if no resource with this key is found.
            var toggleButton = new RenravelToggleButton
            {
                Style = (Style)Application.Current.FindResource("ViewEditorYesNoToggleButton")
            };
            // The converter is given Yes and No as the two text values, mapping the stored Text to
            // and from the checked state.
            BindingOperations.SetBinding(toggleButton, ToggleButton.IsCheckedProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath(string.Format("{0}[{1}][{2}]", DisplayFieldDataPropertyName,
                    viewElementDisplayField.FieldName, "Text")),
                Converter = new TextToBooleanConverter("Yes", "No")
            });
            container.Children.Add(toggleButton);
            return toggleButton;
        }
    }
}
