/*
 * Builds the editor for a view field that picks a type definition. Create gets the allowed
 * classifications from the field's AvailableTypes parameter through GetTypeClassifications, then
 * loads matching type definitions for the operating context, sorted by display name. It shows them
 * in a combo box wrapped by a NullItemSelectorAdapter, which is also given a separate null item
 * object. The combo box selection is bound to the TypeId entry of this field's data in the view
 * model. The wrapper, not the combo box, is added to the container and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Renravel.Common.Attribute;
using Renravel.Infrastructure.UserInterface;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.BoundedContext;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class TypeChooserViewFieldEditor : ViewFieldEditorBase
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel,
                                         Panel container,
                                         ViewElementDisplayField viewElementDisplayField,
                                         IOperatingContext operatingContext)
        {
            var typeClassifications = GetTypeClassifications(viewElementDisplayField);
            // ToList runs the lookup once, and OrderBy is lazy, so the sort runs over that
            // snapshot whenever the combo box enumerates it.
            var typeDefinitions = TypeDefinitionService.Current.FindTypeDefinitions(typeDefinition => typeDefinition.Classification.HasAnyFlag(typeClassifications), operatingContext).ToList().OrderBy(typeDefinition => typeDefinition.DisplayName);
            var comboBox = new RenravelComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, DisplayMemberPath = "DisplayName" };
            var nullWrapper = new NullItemSelectorAdapter { ItemsSource = typeDefinitions, NullItemObject = "DisplayName:(none)", Selector = comboBox };

            // This is an indexer path: for a field named Target it resolves the
            // DisplayFieldDataPropertyName property, then the Target entry, then its TypeId entry.
            var binding = new Binding { Source = viewModel, Path = new PropertyPath($"{DisplayFieldDataPropertyName}[{viewElementDisplayField.FieldName}][TypeId]") };
            BindingOperations.SetBinding(comboBox, Selector.SelectedItemProperty,  binding);

            container.Children.Add(nullWrapper);
            return nullWrapper;
        }

        private static Enum[] GetTypeClassifications(ViewElementDisplayField viewElementDisplayField)
        {
            var result = new List<Enum>();
            if (viewElementDisplayField.ViewElementDisplayFieldEditorParameters.IsNotEmpty())
            {
                var availableTypesParameter = viewElementDisplayField.ViewElementDisplayFieldEditorParameters.FirstOrDefault(parameter => parameter.Key == "AvailableTypes");
                if (availableTypesParameter != null && availableTypesParameter.Value.IsNotEmpty())
                {
                    var typeNames = availableTypesParameter.Value.SplitString(',');
                    if (typeNames.IsNotEmpty())
                    {
                        foreach (var typeName in typeNames)
                        {
                            // Names that fail to parse are skipped without error, so "Entity,Foo"
                            // yields only Entity.
                            if (Enum.TryParse(typeName, out TypeDefinitionClassification typeDefinitionClassification))
                            {
                                result.Add(typeDefinitionClassification);
                            }
                        }
                    }
                }
            }
            // A missing parameter, an empty one or one where no name parses falls back to Entity
            // and List.
            if (result.IsNullOrEmpty())
            {
                result.Add(TypeDefinitionClassification.Entity);
                result.Add(TypeDefinitionClassification.List);
            }
            return result.ToArray();
        }
    }
}
