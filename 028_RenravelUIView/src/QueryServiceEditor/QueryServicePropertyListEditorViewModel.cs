using System;
using System.Collections.ObjectModel;

using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using MiriRa.QueryService;
using Renravel.UI.View.EntityEditor;
using Renravel.UI.View.QueryServiceEditor.PropertyEditor;

namespace Renravel.UI.View.QueryServiceEditor
{
    /// <summary>
    /// A view model for editing a Query Service properties list.
    /// </summary>
    /// <seealso cref="IQueryServicePropertyListEditorViewModel" />
    public class QueryServicePropertyListEditorViewModel : PropertyListEditorViewModel<IQueryServiceDefinition>, IQueryServicePropertyListEditorViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServicePropertyListEditorViewModel" /> class.
        /// </summary>
        /// <param name="view">The view.</param>
        public QueryServicePropertyListEditorViewModel(IPropertyListEditorView view) 
            : base(view)
        {
        }

        /// <summary>
        /// Performs the execute for the editor property command.
        /// </summary>
        /// <param name="editedProperty">The edited property.</param>
        protected override void EditProperty(EntityDefinitionProperty editedProperty)
        {
            // Editing opens the property editor in the dialog region; the model definition and
            // property are set in the callback before that view is shown.
            using (WaitCursor.StartWait())
            {
                NavigationService.Current.NavigateTo<IQueryServicePropertyEditorViewModel>(RegionNames.DialogRegion, (viewModel) => 
                {
                    viewModel.ModelDefinition = this.ModelDefinition;
                    viewModel.Property        = editedProperty;
                });
            }
        }

        /// <summary>
        /// Executes the navigate to model command.
        /// </summary>
        /// <param name="entityDataItem">The entity data item.</param>
        protected override void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem)
        {
            // Do nothing
        }

        #region Synchronization

        /// <summary>
        /// Synchronizes the data.
        /// </summary>
        protected override void SynchronizeData()
        {
            // IsInitializing is on while the list is rebuilt, so the change monitor does not treat
            // the reload as user edits.
            this.IsInitializing = true;

            this.ConfigureChangeMonitor();

            // An existing collection is cleared and reused so views bound to it keep the same
            // instance.
            if (this.Properties != null)
            {
                this.Properties.Clear();
            }
            else
            { 
                this.Properties = new System.Collections.ObjectModel.ObservableCollection<IEntityDataItem>();
            }

            // Only simple properties from the model definition are listed here.
            this.Properties.AddRange(this.ModelDefinition.Properties.SimpleProperties);

            // Changed is raised explicitly because adding to an existing collection does not
            // replace the property.
            this.OnPropertyChanged(nameof(this.Properties));

            this.IsInitializing = false;
        }

        #endregion

    }
}
