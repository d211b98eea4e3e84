/*
 * Lists the properties of a data transfer definition. Editing a property opens the data transfer
 * property editor in the modal window region and hands it this list's model definition and the
 * chosen property. Navigating from a property follows its data type to that type's model
 * definition.
 */
using Renravel.Common;
using MiriRa.Entity;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
using MiriRa.DataTransfer;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa;
using MiriRa.TypeDefinition;
using Renravel.Infrastructure.UserInterface;

namespace Renravel.UI.View.DataTransferEditor
{
   /// <summary>Describes a view model for an <see cref="IDataTransferPropertyListEditorView" />.</summary>
   public class DataTransferPropertyListEditorViewModel : PropertyListEditorViewModel<IDataTransferDefinition>, IDataTransferPropertyListEditorViewModel
   {
      /// <summary>Initializes a new instance of the <see cref="DataTransferPropertyListEditorViewModel" /> class.</summary>
      /// <param name="view">The <see cref="IPropertyListEditorView" /> this view model is bound to.</param>
      public DataTransferPropertyListEditorViewModel(IPropertyListEditorView view)
         : base(view)
      {
      }

      /// <summary>Edits a data transfer property.</summary>
      /// <param name="editedProperty">The <see cref="EntityDefinitionProperty" /> to edit.</param>
      protected override void EditProperty(EntityDefinitionProperty editedProperty)
      {
         // The wait cursor stays active while the modal view is resolved, and disposing it at the
         // end of the block restores the cursor even if navigation throws.
         using (WaitCursor.StartWait())
         {
            NavigationService.Current.NavigateTo<IDataTransferPropertyEditorViewModel>(RegionNames.ViewBoundModalWindow,
                                                                                       viewModel =>
                                                                                       {
                                                                                          // The callback sets both values on the view model
                                                                                          // that navigation resolves, so the editor works on
                                                                                          // the same definition this list shows.
                                                                                          viewModel.ModelDefinition =
                                                                                             ModelDefinition;
                                                                                          viewModel.Property =
                                                                                             editedProperty;
                                                                                       });
         }
      }

      /// <summary>
      /// Only a data transfer property whose data type exists and leads to a model definition
      /// starts navigation; any other item is ignored without feedback.
      /// </summary>
      protected override void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem)
      {
         if (entityDataItem is DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty)
         {
            if (dataTransferEntityDefinitionProperty.DataType != null)
            {
               var modelDefinition = dataTransferEntityDefinitionProperty.DataType.InnerTypeDefinition.ModelDefinition;
               if (modelDefinition != null)
               {
                  // The target opens in this editor's operating context.
                  ModelNavigationService.Current.Navigate(modelDefinition, OperatingContext);
               }
            }
         }
      }
   }
}
