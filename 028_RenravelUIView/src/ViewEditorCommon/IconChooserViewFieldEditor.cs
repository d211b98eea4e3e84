/*
 * Creates an icon chooser for one display field and connects it to two entries of that field in
 * the view model's display-field data. The icon id maps to the "Text" entry and the icon name maps
 * to the "IconName" entry. The chooser is then added to the panel and returned to the caller.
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
    public class IconChooserViewFieldEditor : ViewFieldEditorBase
    {
        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
                                         ViewElementDisplayField viewElementDisplayField,
                                         IOperatingContext operatingContext)
        {
            // Both bindings below share the same source and field-name index and differ only in
            // the final key and the chooser property they target.
            var editor = new RenravelViewIconChooser { HorizontalAlignment = HorizontalAlignment.Stretch };

            // Bind the data
            BindingOperations.SetBinding(editor, RenravelViewIconChooser.SelectedIconIdProperty,
                new Binding
                {
                    Source = viewModel,
                    Path =
                        new PropertyPath(string.Format(@"{0}[{1}][{2}]", DisplayFieldDataPropertyName,
                            viewElementDisplayField.FieldName, "Text")),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });
            // Two-way with a PropertyChanged trigger, so choosing an icon writes both the id and
            // the name into the view model at once, without waiting for focus to leave.
            BindingOperations.SetBinding(editor, RenravelViewIconChooser.SelectedIconNameProperty,
                new Binding
                {
                    Source = viewModel,
                    Path =
                        new PropertyPath(string.Format(@"{0}[{1}][{2}]", DisplayFieldDataPropertyName,
                            viewElementDisplayField.FieldName, "IconName")),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });

            // Add the editor to the container
            container.Children.Add(editor);

            return editor;
        }
    }
}
