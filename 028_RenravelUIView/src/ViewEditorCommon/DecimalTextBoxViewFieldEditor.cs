/*
 * Creates a filtered text box for decimal values and binds its text to the field's view-model
 * value through the base class helper. It then adds the box to the container and returns it.
 */
using System.Windows;
using System.Windows.Controls;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class DecimalTextBoxViewFieldEditor : TextBoxViewFieldEditor
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
                                         ViewElementDisplayField              viewElementDisplayField,
                                         IOperatingContext                    operatingContext)
        {
            // The pattern accepts "12.5", "12.", ".5", "-.5" and also "-" or an empty text,
            // because every part of the second alternative may be empty. It rejects "1.2.3" and
            // "1e5".
            var textBox = new RenravelAdjustableFilterTextBox{
                FilterRegex = @"^-?(\.[0-9]+|[0-9]*\.{0,1}[0-9]*)$",
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            BindEditorTextPropertyToViewModel(textBox, viewModel, viewElementDisplayField);

            container.Children.Add(textBox);

            return textBox;
        }
    }
}
