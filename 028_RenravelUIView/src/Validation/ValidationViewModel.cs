/*
 * Backs the warnings list of a project. It runs validation on the current project, marks results
 * the user had ignored, and builds severity filter options with counts. It exposes the results
 * left after the severity filter and the ignored-warnings toggle. Results flow from
 * ValidationResults to FilteredValidationResults, which the severity filter produces when
 * SeverityFilterOption changes, and then to VisibleValidationResults, which drops ignored results
 * unless they are shown. Ignored warnings persist between loads as GetMd5Hash values in user
 * settings, so any change to that hash drops them. The edit command opens the editor that fits the
 * selected result, and the refresh command reruns the whole load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Validation;
using Renravel.UI.View.DeploymentEnvironments;
using Renravel.UI.View.Home;
using Renravel.UI.View.ProcessEditor;
using Prism.Commands;

namespace Renravel.UI.View.Validation
{
    public class ValidationViewModel : ViewModelBase, IValidationViewModel
    {
        /// <summary>
        /// User settings hold two things: the hidden/shown choice for ignored warnings and the list
        /// of ignored warning identifiers.
        /// </summary>
        private readonly ISettings _settings;
        private SeverityFilterOption _severityFilterOption;
        private bool _showIgnoredWarnings;
        private ObservableCollection<SeverityFilterOption> _severityFilterOptions;
        private DelegateCommand _editCommand;
        private DelegateCommand _refreshCommand;
        private DelegateCommand<ValidationResult> _ignoreCheckedCommand;
        private string _headerTitle;
        private IEnumerable<ValidationResult> _validationResults;
        private IEnumerable<ValidationResult> _filteredValidationResults;
        private ValidationResult _selectedValidationResult;
        private int _ignoredWarningsCount;
        private IEnumerable<ValidationResult> _visibleValidationResults;
        private int _warningsCount;
        private string _messageColumnHeader;

        public override string Title => "Warnings";
        /// <summary>
        /// Setting a different option rebuilds the filtered and visible results; setting the same
        /// option does nothing.
        /// </summary>
        public SeverityFilterOption SeverityFilterOption
        {
            get => _severityFilterOption;
            set
            {
                if (Equals(_severityFilterOption, value))
                {
                    return;
                }

                OnPropertyChanging();
                _severityFilterOption = value;
                OnPropertyChanged();
                UpdateFilteredResults();
            }
        }
        public ObservableCollection<SeverityFilterOption> SeverityFilterOptions
        {
            get => _severityFilterOptions;
            private set
            {
                OnPropertyChanging();

                if (Equals(SeverityFilterOptions, value))
                {
                    return;
                }

                _severityFilterOptions = value;
                OnPropertyChanged();
            }
        }
        public bool IsImplementationProject => ProjectDefinition.ProjectType == ProjectType.Implementation;
        /// <summary>
        /// Read from the static current project on every access, so it always reflects whichever
        /// project is current at that moment.
        /// </summary>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;
        public DelegateCommand EditCommand
        {
            get => _editCommand;
            set
            {
                if (Equals(_editCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _editCommand = value;
                OnPropertyChanged();
            }
        }
        public DelegateCommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                _refreshCommand = value;
                OnPropertyChanged();
            }
        }
        public DelegateCommand<ValidationResult> IgnoreCheckedCommand
        {
            get => _ignoreCheckedCommand;
            set
            {
                OnPropertyChanging();

                if (Equals(IgnoreCheckedCommand, value))
                {
                    return;
                }

                _ignoreCheckedCommand = value;
                OnPropertyChanged();
            }
        }
        public string HeaderTitle
        {
            get => _headerTitle;
            set
            {
                if (string.Equals(_headerTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging();
                _headerTitle = value;
                OnPropertyChanged();
            }
        }
        public IEnumerable<ValidationResult> ValidationResults
        {
            get => _validationResults;
            set
            {
                OnPropertyChanging();

                if (Equals(ValidationResults, value))
                {
                    return;
                }

                _validationResults = value;
                OnPropertyChanged();
            }
        }
        public IEnumerable<ValidationResult> FilteredValidationResults
        {
            get => _filteredValidationResults;
            set
            {
                OnPropertyChanging();

                if (Equals(FilteredValidationResults, value))
                {
                    return;
                }

                _filteredValidationResults = value;
                OnPropertyChanged();
            }
        }
        public ValidationResult SelectedValidationResult
        {
            get => _selectedValidationResult;
            set
            {
                if (Equals(_selectedValidationResult, value))
                {
                    return;
                }

                OnPropertyChanging();
                _selectedValidationResult = value;
                OnPropertyChanged();
            }
        }
        public int IgnoredWarningsCount
        {
            get => _ignoredWarningsCount;
            set
            {
                if (_ignoredWarningsCount == value)
                {
                    return;
                }

                OnPropertyChanging();
                _ignoredWarningsCount = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A real change is written back to settings as the inverse ("hidden"), and the visible
        /// list is then recomputed; setting the same value skips both.
        /// </summary>
        public bool ShowIgnoredWarnings
        {
            get => _showIgnoredWarnings;
            set
            {
                if (_showIgnoredWarnings == value)
                {
                    return;
                }

                OnPropertyChanging();
                _showIgnoredWarnings = value;
                OnPropertyChanged();

                using (WaitCursor.StartWait())
                {
                    _settings.UserSettings.SetIgnoredWarningsHidden(!_showIgnoredWarnings);
                }
                        
                // While FilteredValidationResults is still null, this gives an empty list and only
                // updates the header.
                PopulateVisibleValidationResults();
            }
        }
        /// <summary>
        /// Usually holds a deferred query, so enumerating it again picks up later IsIgnored
        /// changes.
        /// </summary>
        public IEnumerable<ValidationResult> VisibleValidationResults
        {
            get => _visibleValidationResults;
            set
            {
                OnPropertyChanging();

                if (Equals(VisibleValidationResults, value))
                {
                    return;
                }

                _visibleValidationResults = value;
                OnPropertyChanged();
            }
        }
        public int WarningsCount
        {
            get => _warningsCount;
            set
            {
                if (_warningsCount == value)
                {
                    return;
                }

                OnPropertyChanging();
                _warningsCount = value;
                OnPropertyChanged();
            }
        }
        public string MessageColumnHeader
        {
            get => _messageColumnHeader;
            set
            {
                if (string.Equals(_messageColumnHeader, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging();
                _messageColumnHeader = value;
                OnPropertyChanged();
            }
        }


        #region Constructor
        public ValidationViewModel(IValidationView view, ISettings settings)
            : base(view, false)
        {
            _settings = settings;
            // LoadValidationResults clears and refills this collection, so it must exist before
            // initialization runs.
            SeverityFilterOptions = new ObservableCollection<SeverityFilterOption>();
            PerformInitialize();
        }
        #endregion


        #region Methods
        /// <summary>
        /// Does nothing before the options are populated. If no option has the requested severity,
        /// for example because it had no results and was left out, it falls back to the AllItems
        /// option.
        /// </summary>
        public void SetFilterOption(ValidationSeverity validationSeverity)
        {
            if (SeverityFilterOptions == null || !SeverityFilterOptions.Any())
            {
                return;
            }

            SeverityFilterOption = SeverityFilterOptions.FirstOrDefault(o => o.Severity == validationSeverity) ?? SeverityFilterOptions.FirstOrDefault(o => o.Severity == ValidationSeverity.AllItems);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The backing field starts false. A settings value of "not hidden" therefore changes
            // it to true, writes the same value back and recomputes the visible list, which is
            // still empty at this point.
            ShowIgnoredWarnings = !_settings.UserSettings.IsIgnoredWarningsHidden();
            LoadValidationResults();
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            EditCommand = new DelegateCommand(OnEditSelectedResult);
            RefreshCommand = new DelegateCommand(OnRefreshValidationResults);
            IgnoreCheckedCommand = new DelegateCommand<ValidationResult>(OnIgnoreChecked);
        }

        private void LoadValidationResults()
        {
            using (WaitCursor.StartWait())
            {
                // ToList materialises the results once, so the later counts, hash lookups and flag
                // updates all act on the same objects.
                ValidationResults = (new ValidationService()).Validate(ProjectDefinition.Context).ToList();

                if (!ValidationResults.IsNullOrEmpty())
                {
                    UpdateIsCheckedOutStatusBasedOnPendingChanges(ValidationResults.ToList());
                }

                // The total count of all results, before any filter. The column header compares
                // the visible count against it.
                WarningsCount = ValidationResults?.Count() ?? 0;

                // App permanently stores warnings identifiers that have been ignored, cleanup is required
                var warningIdentifiers = _settings.UserSettings.GetIgnoredWarningIdentifiers().ToList();

                // The stored identifiers were read into a list above, so removing them all is
                // safe. The loop then re-adds only those that match a current result, which prunes
                // identifiers of warnings that no longer occur.
                _settings.UserSettings.RemoveAllIgnoredWarnings();

                foreach (var warningIdentifier in warningIdentifiers)
                {
                    // Only the first result with a matching hash is marked; a second result with
                    // the same hash stays unignored.
                    var validationResult = ValidationResults.FirstOrDefault(result => result.GetMd5Hash() == warningIdentifier);

                    if (validationResult == null)
                    {
                        continue;
                    }

                    validationResult.IsIgnored = true;
                    _settings.UserSettings.AddIgnoredWarning(validationResult.GetMd5Hash());
                }

                // The order matters. The ignored count can force ShowIgnoredWarnings on; the
                // options must exist before a severity option is selected, which builds the
                // filtered results; the visible list is built last.
                UpdateNumberOfIgnoredWarnings();
                PopulateSeverityFilterOptions();
                PopulateVisibleValidationResults();
            }
        }

        private void UpdateFilteredResults()
        {
            using (WaitCursor.StartWait())
            {
                // Where is deferred, and FilterFunction reads the current SeverityFilterOption
                // each time the query is enumerated, so the stored query reflects the option in
                // force at enumeration time.
                FilteredValidationResults = ValidationResults.Where(FilterFunction);
                PopulateVisibleValidationResults();
            }
        }

        private void PopulateSeverityFilterOptions()
        {
            // The current severity is saved before Clear, so the same severity can be selected
            // again once the options are rebuilt.
            var severity = SeverityFilterOption?.Severity ?? ValidationSeverity.AllItems;
            SeverityFilterOptions.Clear();
            var options = new List<SeverityFilterOption>();

            foreach (var validationSeverity in Enum.GetValues(typeof(ValidationSeverity)))
            {
                // HasFlag tests bits, so a result whose severity combines several flags is counted
                // under each of them, and option counts can add up to more than the total.
                var count = ValidationResults.Count(result => result.Severity.HasFlag((ValidationSeverity) validationSeverity));
                var isNoneEntry = (ValidationSeverity) validationSeverity == ValidationSeverity.AllItems;

                if ((count <= 0) && !isNoneEntry)
                {
                    // we don't want to add an option with count 0
                    continue;
                }

                // The AllItems entry is always added and shows the total number of results; every
                // other severity is added only when at least one result has it.
                options.Add(new SeverityFilterOption((ValidationSeverity) validationSeverity, isNoneEntry ? ValidationResults.Count() : count));
            }

            // Options are sorted by their description text, not by severity value.
            SeverityFilterOptions.AddRange(options.OrderBy(option => option.Description));
            var currentOption = SeverityFilterOptions.FirstOrDefault(option => option.Severity == severity);
            var none = SeverityFilterOptions.FirstOrDefault(option => option.Severity == ValidationSeverity.AllItems);
            // If the old severity has no option after a refresh, for example a filter on errors
            // when no errors remain, AllItems is selected instead.
            SeverityFilterOption = currentOption ?? none;
        }

        private void PopulateVisibleValidationResults()
        {
            IList<ValidationResult> resultsList;

            // This is null until a severity option has been set.
            if (FilteredValidationResults != null)
            {
                VisibleValidationResults = ShowIgnoredWarnings ? FilteredValidationResults : FilteredValidationResults.Where(result => !result.IsIgnored);
                // A Where query is not an IList, so it is materialised once for counting; a list
                // is counted directly.
                resultsList = VisibleValidationResults as IList<ValidationResult> ?? VisibleValidationResults.ToList();
            }
            else
            {
                resultsList = new List<ValidationResult>();
            }

            // The count appears only when it tells the user something. With 10 results, a filter
            // showing 3 gives "Warnings (3)". Showing all 10 with none ignored gives "Warnings".
            // Showing all 10 with some ignored also gives "Warnings (10)".
            MessageColumnHeader = resultsList.Count() != WarningsCount || IgnoredWarningsCount > 0
                ? "Warnings (" + resultsList.Count().ToString() + ")"
                : "Warnings";
        }

        /// <summary>
        /// Marks a result as checked out to the current user when a component with pending changes
        /// equals its affected model; the flag is only ever set to true here. Failures are logged
        /// and rethrown, so they abort the load.
        /// </summary>
        private void UpdateIsCheckedOutStatusBasedOnPendingChanges(List<ValidationResult> validationResults)
        {
            try
            {
                var pendingChangesModels = ProjectDefinitionService.Current.GetComponentsWithPendingChanges(ProjectDefinition).ToList();

                foreach (var result in validationResults)
                {
                    if (pendingChangesModels.Any(model => model.EditableComponent.Equals(result.AffectedModelDefinition)))
                    {
                        result.IsCheckedOutToCurrentUser = true;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating version control status for validation results");
                throw;
            }
        }

        private void UpdateNumberOfIgnoredWarnings()
        {
            IgnoredWarningsCount = ValidationResults.Count(o => o.IsIgnored);

            // With nothing ignored, the show-ignored toggle is forced on and saved, so a warning
            // ignored next stays visible until the user hides ignored warnings.
            if (IgnoredWarningsCount == 0)
            {
                ShowIgnoredWarnings = true;
            }
        }

        /// <summary>
        /// Navigation depends on the affected model's type. Some types open the owner's editor, a
        /// folder opens itself, a process opens the process editor on the failing node, and a
        /// deployment environment may open its editor. Any other type does nothing.
        /// </summary>
        private void OnEditSelectedResult()
        {
            if (SelectedValidationResult == null)
            {
                return;
            }

            var modelDefinition = SelectedValidationResult.AffectedModelDefinition;

            // project was not yet saved - navigate to home
            if (modelDefinition == null)
            {
                // A null affected model is sent to the home view that matches the project type.
                if (ProjectDefinition.ProjectType == ProjectType.Implementation)
                {
                    NavigationService.Current.NavigateTo<IImplementationHomeViewModel>(RegionNames.PrimaryWorkSpace);
                }
                else
                {
                    NavigationService.Current.NavigateTo<ILibraryHomeViewModel>(RegionNames.PrimaryWorkSpace);
                }

                return;
            }

            switch (modelDefinition.ModelType)
            {
                // These types have no editor of their own; they break out of the switch and the
                // owner model is opened after it.
                case ModelType.BusinessTerm:
                case ModelType.ComplexType:
                case ModelType.BlockingPolicy:
                case ModelType.Operation:
                case ModelType.PreConditionPolicy:
                case ModelType.ProcessElement:
                case ModelType.PostConditionPolicy:
                    break;
                // Unlike the owner-navigating types above, a folder is opened directly.
                case ModelType.FolderDeprecated:
                    ModelNavigationService.Current.Navigate(modelDefinition, OperatingContext);
                    return;
                case ModelType.Process:
                    var ownerModelDefinition = SelectedValidationResult.OwnerModelDefinition;
                    // The as-cast gives null when the error source is not a process node; null is
                    // still passed on to the editor.
                    var processNodeDefinition = SelectedValidationResult.ErrorSource as IProcessNode; // try to identify the node responsible for the validation result and select it within the editor

                    // The process editor needs both the owner's id and the process's id. If either
                    // is missing, nothing is opened.
                    if ((ownerModelDefinition != null) && (modelDefinition.Id != null))
                    {
                        NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(RegionNames.PrimaryWorkSpace, new ProcessEditorNavigationParameters(ownerModelDefinition.Id, modelDefinition.Id), viewModel =>
                        {
                            // The node request is deferred until the editor has finished
                            // initialising, so it acts on a loaded process.
                            viewModel.AdditionalInitializationAction = () => viewModel.ExternalNodeEditRequest(processNodeDefinition);
                        });
                    }
                    return;
                case ModelType.DeploymentEnvironment:

                    if (SelectedValidationResult.IsDeploymentEnvironmentValidation)
                    {
                        // When the result is marked as an environment validation, its ErrorSource
                        // must be a DeploymentEnvironment, or this cast throws.
                        var parameters = new EnvironmentEditorNavigationParameters(((DeploymentEnvironment) SelectedValidationResult.ErrorSource).Id);
                        NavigationService.Current.NavigateTo<EnvironmentEditorNavigationParameters, IEnvironmentEditorViewModel>(RegionNames.DialogRegion, parameters, viewModel => { });
                    }

                    // In library projects the model itself is also opened, whether or not the
                    // environment editor was opened above.
                    if (ProjectDefinition.ProjectType == ProjectType.Library)
                    {
                        ModelNavigationService.Current.Navigate(modelDefinition, OperatingContext);
                    }
                    return;
                default:
                    return;
            }

            // Only the types listed at the top of the switch reach this line.
            ModelNavigationService.Current.Navigate(SelectedValidationResult.OwnerModelDefinition, OperatingContext); // navigate to owner in other cases
        }

        private void OnRefreshValidationResults()
        {
            LoadValidationResults();
        }

        /// <summary>
        /// Flips the ignored state, stores or removes its hash in settings, then updates the
        /// ignored count and the visible list. The filtered query needs no rebuild because it is
        /// evaluated lazily.
        /// </summary>
        private void OnIgnoreChecked(ValidationResult result)
        {
            result.IsIgnored = !result.IsIgnored;

            if (result.IsIgnored)
            {
                using (WaitCursor.StartWait())
                {
                    _settings.UserSettings.AddIgnoredWarning(result.GetMd5Hash());
                }
            }
            else
            {
                using (WaitCursor.StartWait())
                {
                    _settings.UserSettings.RemoveIgnoredWarning(result.GetMd5Hash());
                }
            }

            UpdateNumberOfIgnoredWarnings();
            PopulateVisibleValidationResults();
        }

        private bool FilterFunction(ValidationResult o)
        {
            // A null option or AllItems lets every result through. Otherwise a result passes when
            // its severity contains every bit of the chosen severity.
            return (SeverityFilterOption == null) || (SeverityFilterOption.Severity == ValidationSeverity.AllItems) || o.Severity.HasFlag(SeverityFilterOption.Severity);
        }
        #endregion
    }
}
