/*
 * Extends the generic property list editor for view element definitions. Deleting a property also
 * drops its default value entry. Editing a property opens the view element property editor in the
 * dialog region, with the definition and the property already set. Navigating from a property
 * whose type is a view element opens that element's definition. The change monitor also watches
 * the default value collection.
 */
using MiriRa.TypeDefinition;
  using System;
using System.Linq;
using Renravel.UI.Common.UserControls;
using MiriRa.View;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
using System.Windows;
using MiriRa.Entity;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.Infrastructure;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementPropertyListEditorViewModel : PropertyListEditorViewModel<IViewElementDefinition>, IViewElementPropertyListEditorViewModel
    {
        public ViewElementPropertyListEditorViewModel(IPropertyListEditorView view)
            : base(view)
        {
        }


        /// <summary>
        /// Without this step, PropertyDefaultValues would keep an entry for a property that no
        /// longer exists.
        /// </summary>
        protected override void OnDeleteProperty(EntityDefinitionProperty deletedProperty)
        {
            if (ModelDefinition.PropertyDefaultValues.Any(defaultValue => defaultValue.Property.Equals(deletedProperty)))
            {
                ModelDefinition.PropertyDefaultValues.RemoveValue(deletedProperty);
            }
        }

        protected override void EditProperty(EntityDefinitionProperty editedProperty)
        {
            using (WaitCursor.StartWait())
            {
                // The wait cursor lasts until NavigateTo returns, and the initializer sets
                // ModelDefinition before Property.
                NavigationService.Current.NavigateTo<IViewElementPropertyEditorViewModel>(RegionNames.DialogRegion, viewModel =>
                {
                    viewModel.ModelDefinition = ModelDefinition;
                    viewModel.Property = editedProperty;
                });
            }
        }
        protected override void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem)
        {
            IViewElementDefinition viewElementDefinition = null;
            // Anything other than a simple property whose inner type is a view element leaves
            // viewElementDefinition null, so nothing happens.
            var property = entityDataItem as SimpleEntityDefinitionProperty;
            if (property != null && property.DataType.InnerTypeDefinition.IsViewElement())
            {
                viewElementDefinition = ViewElementDefinitionService.Current.FindById(property.DataType.InnerTypeDefinition.Id);
            }
            // A lookup by id that finds no definition also ends without navigating.
            if (viewElementDefinition != null)
            {
                ModelNavigationService.Current.Navigate(viewElementDefinition, OperatingContext);
            }
        }

        protected override void ConfigureChangeMonitor()
        {
            base.ConfigureChangeMonitor();
            // Adding or removing a default value then counts as a change to the definition.
            ChangeMonitor.MonitorCollection(ModelDefinition.PropertyDefaultValues);
        }
    }
}
