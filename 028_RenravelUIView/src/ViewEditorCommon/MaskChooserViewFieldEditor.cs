/*
 * Supplies the properties-panel editor for a mask display field. It creates a mask chooser control
 * and binds its Mask two-way to this field's "Text" entry in the view model's display field data.
 * It then adds the control to the container and returns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.UI.Common.UserControls;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class MaskChooserViewFieldEditor : ViewFieldEditorBase
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
            ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext)
        {
            var view = new RenravelViewMaskChooser();
            
            // The PropertyChanged trigger pushes each edit to the view model immediately.
            BindingOperations.SetBinding(view, RenravelViewMaskChooser.MaskProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath($"{DisplayFieldDataPropertyName}[{viewElementDisplayField.FieldName}][Text]"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            container.Children.Add(view);

            return view;
        }
    }
}
