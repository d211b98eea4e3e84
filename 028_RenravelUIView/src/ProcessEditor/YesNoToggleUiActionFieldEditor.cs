/*
 * Supplies a Yes/No toggle button as the editor for one static UI parameter. The toggle's checked
 * state is bound to that parameter's value expression text on the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Common.Attribute;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Converters;
using MiriRa.BoundedContext;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ProcessEditor
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [UsedImplicitly]
    public class YesNoToggleUiActionFieldEditor : UiActionFieldEditorBase
    {
        public override UIElement Create(IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext)
        {
            RenravelToggleButton toggle = new RenravelToggleButton
            {
                Style = (Style)Application.Current.FindResource("ViewEditorYesNoToggleButton"),
            };

            // The path indexes the view model's display field data by the field Name, so a field
            // named "Enabled" binds to that entry's ValueExpressionText. IsChecked binds two-way
            // by default, and the converter is built with the texts "Yes" and "No".
            BindingOperations.SetBinding(toggle, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding
            {
                Source = viewModel,
                Path = new PropertyPath($"{DisplayFieldDataPropertyName}[{uiActionDisplayField.Name}].ValueExpressionText"),
                Converter = new TextToBooleanConverter("Yes", "No"),
            });

            // The toggle is added after the label, so in the caller's DockPanel it is the last
            // child and fills the remaining width.
            container.Children.Add(toggle);

            return toggle;
        }
    }
}
