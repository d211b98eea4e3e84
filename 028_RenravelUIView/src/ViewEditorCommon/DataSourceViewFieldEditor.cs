/*
 * Builds the data-source picker for one display field. It offers every entity and
 * enumeration-entity type definition found for the operating context, plus five built-in value
 * types, sorted by display name. It binds the chosen type, display member and value member to
 * three entries under the field's slot in the view model's display-field data. The finished
 * chooser is added to the container and also returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewEditorCommon
{
    [UsedImplicitly]
    public class DataSourceViewFieldEditor : ViewFieldEditorBase
    {
        public override UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
                                         ViewElementDisplayField              viewElementDisplayField,
                                         IOperatingContext                    operatingContext)
        {
            // Only definitions whose Classification has the Entity or the EnumerationEntity flag
            // are kept. ToList gives a mutable list so the built-in types can be appended below.
            List<ITypeDefinition> typeDefinitions = TypeDefinitionService.Current.FindTypeDefinitions(
                                                                                                      typeDefinition =>
                                                                                                          typeDefinition
                                                                                                              .Classification
                                                                                                              .HasAnyFlag(
                                                                                                              TypeDefinitionClassification
                                                                                                                  .Entity,
                                                                                                              TypeDefinitionClassification
                                                                                                                  .EnumerationEntity),
                                                                                                      operatingContext
                                                                                                      ).ToList();

            // These five built-in types are added whatever the lookup returned, so the chooser
            // still has choices when no entities are found.
            typeDefinitions.Add(new TextTypeDefinition());
            typeDefinitions.Add(new SecuredTextTypeDefinition());
            typeDefinitions.Add(new IntegerTypeDefinition());
            typeDefinitions.Add(new DateTypeDefinition());
            typeDefinitions.Add(new CurrencyTypeDefinition());

            // OrderBy runs lazily, so the sort happens when the chooser enumerates
            // TypeDefinitions; the list is not changed after this point, so the order is stable.
            var dataSourceChooser = new RenravelViewDataSourceChooser {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                TypeDefinitions     = typeDefinitions.OrderBy(typeDefinition => typeDefinition.DisplayName)
            };

            // For a field named "Source", the path is the value of DisplayFieldDataPropertyName
            // followed by "[Source][EntityId]". That is two indexer steps into the view model's
            // per-field data.
            BindingOperations.SetBinding(dataSourceChooser,
                                         RenravelViewDataSourceChooser.SelectedTypeDefinitionProperty,
                                         new Binding {
                                                         Source = viewModel,
                                                         Path = new PropertyPath(string.Format("{0}[{1}][{2}]",
                                                                                 DisplayFieldDataPropertyName,
                                                                                 viewElementDisplayField.FieldName,
                                                                                 "EntityId"))
                                                     });
            // The path has the same shape as above, ending in "[DisplayPropertyId]", so the
            // display member is stored next to the entity id of the same field.
            BindingOperations.SetBinding(dataSourceChooser,
                                         RenravelViewDataSourceChooser.SelectedDisplayMemberProperty,
                                         new Binding {
                                                         Source = viewModel,
                                                         Path = new PropertyPath(string.Format("{0}[{1}][{2}]",
                                                                                 DisplayFieldDataPropertyName,
                                                                                 viewElementDisplayField.FieldName,
                                                                                 "DisplayPropertyId"))
                                                     });
            // The path ends in "[ValuePropertyId]" and completes the three keys that make up a
            // field's data source.
            BindingOperations.SetBinding(dataSourceChooser,
                                         RenravelViewDataSourceChooser.SelectedValueMemberProperty,
                                         new Binding {
                                                         Source = viewModel,
                                                         Path = new PropertyPath(string.Format("{0}[{1}][{2}]",
                                                                                 DisplayFieldDataPropertyName,
                                                                                 viewElementDisplayField.FieldName,
                                                                                 "ValuePropertyId"))
                                                     });
            // The control is added to the container before it is returned, so the caller need not
            // add it again.
            container.Children.Add(dataSourceChooser);

            return dataSourceChooser;
        }
    }
}
