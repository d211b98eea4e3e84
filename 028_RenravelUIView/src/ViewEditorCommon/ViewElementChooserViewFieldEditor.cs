/*
 * Builds a combo box for choosing a named field value provider of the view definition, optionally
 * limited to one view element type. The type name comes from the field's "ViewElementType" editor
 * parameter. The combo sits inside a NullItemSelectorAdapter that supplies a none entry. The
 * combo's selected Name is bound to the field's SelectedElementName entry on the view model.
 */
using System;
using Renravel.Common.Attribute;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>声明 <see cref="ViewElementChooserViewFieldEditor" /> 视图编辑字段编辑器类。</summary>
    [UsedImplicitly]
    public class ViewElementChooserViewFieldEditor : ViewFieldEditorBase
    {
        /// <summary>创建编辑器。</summary>
        /// <param name="viewModel">传入的将要显示视图元素的视图模型。</param>
        /// <param name="container">传入的编辑器容器。</param>
        /// <param name="viewElementDisplayField">传入的编辑字段。</param>
        /// <returns>返回基础可视化界面对象。</returns>
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container, ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            // Stays null when the parameter is missing or blank, or when no definition has that
            // name, leaving the list unfiltered.
            IViewElementDefinition viewElementDefinition = null;

            if (viewElementDisplayField.ViewElementDisplayFieldEditorParameters.IsNotEmpty())
            {
                // Only the first parameter with this key is used.
                var parameter = viewElementDisplayField.ViewElementDisplayFieldEditorParameters.FirstOrDefault(item => item.Key == "ViewElementType");
                if (parameter != null && parameter.Value.IsNotEmpty())
                {
                    viewElementDefinition = ViewElementDefinitionService.Current.FindByName(parameter.Value);
                }
            }

            // Unnamed providers are dropped, since Name serves as display text, sort key and
            // selected value.
            var elements = viewModel.ViewDefinition.RetrieveFieldValueProviders(true).Where(element => element.Name.IsNotEmpty());
            if (viewElementDefinition != null && elements.IsNotEmpty())
            {
                elements = elements.Where(element => element.ViewElement.IsA(viewElementDefinition));
            }

            RenravelComboBox renravelComboBox = new RenravelComboBox()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                DisplayMemberPath = "Name",
                SortMember = "Name",
                SelectedValuePath = "Name",
            };

            NullItemSelectorAdapter adapter = new NullItemSelectorAdapter()
            {
                ItemsSource = elements,
                NullItemObject = "Name:(none)",
                Selector = renravelComboBox,
            };

            // For FieldName "Target" the path ends in "[Target][SelectedElementName]", so the
            // chosen provider's Name is stored under that field's data entry.
            BindingOperations.SetBinding(renravelComboBox, Selector.SelectedValueProperty, new Binding()
            {
                Source = viewModel,
                Path = new PropertyPath($"{DisplayFieldDataPropertyName}[{viewElementDisplayField.FieldName}][SelectedElementName]"),
            });

            // The adapter, not the bare combo, is added to the container and returned, because the
            // combo is shown through it.
            container.Children.Add(adapter);
            return adapter;
        }
    }
}
