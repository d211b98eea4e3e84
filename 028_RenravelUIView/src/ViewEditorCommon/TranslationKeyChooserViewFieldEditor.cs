/*
 * Creates a text box for choosing a translation key. It fills an observable collection with keys
 * gathered for the view model's library definition and gives that collection to the box as its
 * items. It binds the box's text two-way to the field's "TranslationKey" entry in the view-model
 * data.
 */
using System.Collections.ObjectModel;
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
    public class TranslationKeyChooserViewFieldEditor : ViewFieldEditorBase
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
                                         ViewElementDisplayField              viewElementDisplayField,
                                         IOperatingContext                    operatingContext)
        {
            // The collection is observable, so the box sees keys that are added to it after it is
            // shown.
            var translationKeys = new ObservableCollection<string>();

            // The application dispatcher is passed along with the collection that the service
            // fills.
            TranslationKeyAggregatorService.Current.CollectAggregateTranslationKeys(translationKeys,
                                                                                    viewModel.LibraryDefinition,
                                                                                    Application.Current.Dispatcher, operatingContext);

            var textBox = new RenravelAdjustableFilterTextBox{
                HorizontalAlignment = HorizontalAlignment.Stretch,
                FilterRegex = "^[A-Za-z]+[A-Za-z0-9]*$"
            };
            textBox.ItemsSource = translationKeys;
            
            BindingOperations.SetBinding(textBox, AutoCompleteBox.TextProperty, new Binding{
                Source = viewModel,
                Path = new PropertyPath(string.Format("{0}[{1}][{2}]", DisplayFieldDataPropertyName, viewElementDisplayField.FieldName,
                                        "TranslationKey")),
                Mode           = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });
            container.Children.Add(textBox);

            return textBox;
        }
    }
}
