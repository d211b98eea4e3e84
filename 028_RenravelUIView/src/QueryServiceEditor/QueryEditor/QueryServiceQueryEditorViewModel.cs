/*
 * Edits the query text of a query-service definition and rebuilds its managed properties from the
 * column names the query yields. A command is enabled only while the query is non-empty. When
 * properties already exist, running it first asks the user for confirmation. The rebuild keeps
 * existing definitions whose names still appear and adds new names with an invalid type. It then
 * tells the source editor's change monitor that a change occurred.
 */
namespace Renravel.UI.View.QueryServiceEditor.QueryEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Common.Extension;
    using Infrastructure.Composition;
    using Infrastructure.Navigation;
    using Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.QueryService;
    using MiriRa.TypeDefinition;
    using Prism.Commands;

    using Renravel.UI.Common.UserControls;
    /// <summary>The view model interacting with the <see cref="IQueryServiceQueryEditorView" />.</summary>
    public class QueryServiceQueryEditorViewModel : ModelEditorComponentViewModel<IQueryServiceDefinition>, IQueryServiceQueryEditorViewModel
    {
        private DelegateCommand _updateQueryPropertiesCommand;

        /// <summary>Gets or sets the update query properties command.</summary>
        /// <value>The command to update query properties.</value>
        public DelegateCommand UpdateQueryPropertiesCommand
        {
            get { return _updateQueryPropertiesCommand; }
            // Change notifications are raised only when a different command instance is assigned.
            set
            {
                if (Equals(_updateQueryPropertiesCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(UpdateQueryPropertiesCommand));
                _updateQueryPropertiesCommand = value;
                OnPropertyChanged(nameof(UpdateQueryPropertiesCommand));
            }
        }

        public string Query
        {
            get { return ModelDefinition.Query; }
            // The setter relies on ConfigureCommands having already created
            // UpdateQueryPropertiesCommand.
            set
            {
                OnPropertyChanging(nameof(Query));
                // Ordinal comparison means a change of letter case alone counts as a new query.
                if (string.Equals(Query, value, global::System.StringComparison.Ordinal))
                {
                    return;
                }

                ModelDefinition.Query = value;
                // The command's can-execute state depends on whether Query is empty, so it is
                // re-evaluated on every real change.
                UpdateQueryPropertiesCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(Query));
            }
        }

        /// <summary>Initializes a new instance of the <see cref="QueryServiceQueryEditorViewModel" /> class.</summary>
        /// <param name="view">The view.</param>
        public QueryServiceQueryEditorViewModel(IQueryServiceQueryEditorView view)
            : base(view)
        {
        }

        /// <summary>The view model will configure all commands it supports.</summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Example: a Query of "" leaves the command disabled, while any non-empty text enables
            // it.
            UpdateQueryPropertiesCommand = new DelegateCommand(UpdateQueryProperties, () => Query.IsNotEmpty());
        }

        /// <summary>Synchronizes the view model with the associated model.</summary>
        protected override void SynchronizeData()
        {
            // IsInitializing brackets the registration of Query with ChangeMonitor.
            IsInitializing = true;

            ChangeMonitor.MonitorProperties(this,
                model => model.Query);

            IsInitializing = false;
        }

        private void DoUpdateQueryProperties()
        {
            // The service derives result column names from the query text. If no names come back,
            // the user is informed and the definition is left untouched.
            var properties = QueryServiceDefinitionService.Current.DetermineQueryResultPropertyNames(Query).AsNullSafe().ToList();
            if (properties.IsNullOrEmpty())
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Information, "The properties cannot be updated.", "Unable to determine resulting properties from the query. Update the query and try again.");
                return;
            }

            // Example: the names Id, Name, Id make Id a duplicate, so the update stops before any
            // property is changed.
            var duplicates = properties.DuplicatesBy(propertyName => propertyName);
            if (duplicates.IsNotEmpty())
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Information, "The properties cannot be updated.", "Duplicate properties found in the query. Update the query and try again.");
                return;
            }


            UpdatePropertyDefinition(properties);

            // The source editor is told a change occurred because the properties were altered
            // directly on the model, not through a monitored property.
            SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();

            ConfirmationDialogService.Current.Show(ConfirmationType.Information, "Review properties.", "Properties have been updated. Review and update the types.");
        }

        /// <summary>
        /// Existing properties are indexed by name before the managed ones are removed, so matching
        /// names get their old definition back. Example: existing Id (integer) and Name (text) with
        /// the query names Id and Total give Id re-added as an integer and Total added with an
        /// InvalidTypeDefinition.
        /// </summary>
        private void UpdatePropertyDefinition(List<string> properties)
        {
            var existingProperties = ModelDefinition.Properties.ToDictionary(property => property.Name);
            ModelDefinition.Properties.RemoveManagedProperties();
            foreach (var propertyName in properties)
            {
                if (existingProperties.TryGetValue(propertyName, out var property))
                {
                    ModelDefinition.Properties.AddManagedProperty(property);
                }
                else
                {
                    ModelDefinition.Properties.AddSimpleProperty(propertyName, new InvalidTypeDefinition(), true);
                }
            }
        }

        private void UpdateQueryProperties()
        {
            // Confirmation is requested only when properties already exist. With none, the update
            // runs immediately.
            if (ModelDefinition.Properties.Any())
            {
                var confirmationMessages = new List<string>
                {
                    "Updating the properties will replace all existing properties."
                };

                ConfirmationDialogService.Current.Show(ConfirmationType.YesNo, "Are you sure you want to replace the existing properties?", confirmationMessages, ConfirmReplaceDataPropertiesCallback, false);
                return;
            }

            DoUpdateQueryProperties();
        }

        private void ConfirmReplaceDataPropertiesCallback(ConfirmationResult confirmationResult)
        {
            // Any result other than Confirm leaves the properties unchanged. On Confirm, the
            // update is handed to Dispatcher.ExecAction rather than run inline within the
            // callback.
            if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                Dispatcher.ExecAction(DoUpdateQueryProperties);
            }
        }
    }
}
