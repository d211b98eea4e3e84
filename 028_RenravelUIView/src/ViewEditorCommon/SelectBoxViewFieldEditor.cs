/*
 * Builds a drop-down editor whose choices are the display field's options. It wraps the drop-down
 * in an adapter that can offer a "(none)" entry. It binds the selected value to the view model's
 * data for that field under the Text key. The adapter is what gets added to the container and
 * returned.
 */
using Renravel.Common.Attribute;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class SelectBoxViewFieldEditor : ViewFieldEditorBase
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container, ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            var editor = new RenravelComboBox()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                DisplayMemberPath = "DisplayName",
                SortItems = false,
                SelectedValuePath = "Value",
                ItemsSource = viewElementDisplayField.ViewElementDisplayFieldOptions.OrderBy(option => option.DisplayName),
            };

            // The adapter gets its own list, ordered with numbers compared by value. The "(none)"
            // entry carries a null value and is shown only when the field has no default values.
            var nullItemAdapter = new NullItemSelectorAdapter()
            {
                ShowNullItem = !viewElementDisplayField.DefaultValues.Any(),
                ItemsSource = viewElementDisplayField.ViewElementDisplayFieldOptions.OrderBy(option => SortByIntegerPadded(option.DisplayName)),
                NullItem = new ViewElementDisplayFieldOption("(none)", null),
                Selector = editor
            };

            // The indexer path looks up this field's entry by FieldName and then its Text entry,
            // e.g. "...[Size][Text]" for a field named Size.
            BindingOperations.SetBinding(editor, RenravelComboBox.SelectedValueProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath($"{DisplayFieldDataPropertyName}[{viewElementDisplayField.FieldName}][Text]")
            });

            // The adapter, not the combo box, is placed in the layout and handed back to the
            // caller.
            container.Children.Add(nullItemAdapter);
            return nullItemAdapter;
        }

        /// <summary>
        /// Left-pads every run of digits to 10 characters with zeros, so text order follows numeric
        /// order. For example, "Item 2" becomes "Item 0000000002" and sorts before "Item
        /// 0000000010". Runs longer than 10 digits stay unchanged.
        /// </summary>
        private static string SortByIntegerPadded(string o)
            => Regex.Replace(o, @"[0-9]+", match => match.Value.PadLeft(10, '0'));
    }
}
