/*
 * Creates a stretched text box for a display field and binds its text to the view model's data for
 * that field under the Text key. It then adds the text box to the container and returns it.
 */
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class TextBoxViewFieldEditor : ViewFieldEditorBase
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container, ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            var editor = new RenravelTextBox()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            // The binding is attached before the text box joins the container.
            BindEditorTextPropertyToViewModel(editor, viewModel, viewElementDisplayField);
            container.Children.Add(editor);
            return editor;
        }

        /// <summary>
        /// Protected so derived editors can reuse the same binding: the view model is the source
        /// and the path ends in [FieldName][Text].
        /// </summary>
        protected void BindEditorTextPropertyToViewModel(RenravelTextBox editor, IViewElementPropertiesEditorViewModel viewModel, ViewElementDisplayField viewElementDisplayField)
        {
            // The target is the Text property declared by AutoCompleteBox, not a property declared
            // on RenravelTextBox.
            BindingOperations.SetBinding(editor, AutoCompleteBox.TextProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath($"{DisplayFieldDataPropertyName}[{viewElementDisplayField.FieldName}][Text]")
            });
        }
    }
}
