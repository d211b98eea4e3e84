/*
 * Creates a horizontally stretched alphanumeric text box for one display field, binds its text to
 * the view model through the inherited text-box binding helper, adds it to the container panel and
 * returns it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class AlphaNumericTextBoxViewFieldEditor : TextBoxViewFieldEditor
    {
        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
            ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            var editor = new RenravelAlphaNumericTextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            // The helper comes from the text-box base editor, so this editor differs from it only
            // in the control type it creates.
            BindEditorTextPropertyToViewModel(editor, viewModel, viewElementDisplayField);

            container.Children.Add(editor);

            return editor;
        }
    }
}
