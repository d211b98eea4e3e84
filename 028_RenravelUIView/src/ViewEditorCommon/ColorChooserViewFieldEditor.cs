/*
 * Builds a color chooser for one display field and binds its selected color to an indexed entry in
 * the view model's display-field data. The chooser is then added to the supplied panel. The same
 * element is returned so the caller can keep a reference to it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class ColorChooserViewFieldEditor : ViewFieldEditorBase
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
                                         ViewElementDisplayField viewElementDisplayField,
                                         IOperatingContext operatingContext)
        {
            // The binding path indexes the display-field data twice, first by field name and then
            // by the "Text" key. For a field named "Background" it reads that field's "Text"
            // entry. No Mode is set, so the binding takes the dependency property's default mode.
            var editor = new RenravelViewColorChooser {HorizontalAlignment = HorizontalAlignment.Stretch};

            // Bind the data
            BindingOperations.SetBinding(editor, RenravelViewColorChooser.SelectedColorProperty,
                new Binding
                {
                    Source = viewModel,
                    Path =
                        new PropertyPath(string.Format(@"{0}[{1}][{2}]", DisplayFieldDataPropertyName,
                            viewElementDisplayField.FieldName, "Text"))
                });

            // Add the editor to the container
            container.Children.Add(editor);

            return editor;
        }
    }
}
