/*
 * Creates a filtered text box for whole numbers and binds its text to the field's view-model value
 * through the base class helper. It then adds the box to the container and returns it.
 */
using System.Windows;
using System.Windows.Controls;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class IntegerTextBoxViewFieldEditor : TextBoxViewFieldEditor
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
                                         ViewElementDisplayField              viewElementDisplayField,
                                         IOperatingContext                    operatingContext)
        {
            // The pattern accepts "42" and "-42". It rejects "", "-", "4.2" and "+4" because at
            // least one digit is required and only a leading minus is allowed.
            var textBox = new RenravelAdjustableFilterTextBox{
                FilterRegex = @"^-?[0-9]+$",
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
  
            BindEditorTextPropertyToViewModel(textBox, viewModel, viewElementDisplayField);
            
            container.Children.Add(textBox);

            return textBox;
        }
    }
}
