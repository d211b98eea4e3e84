/*
 * Edits how a process definition is exposed as a service endpoint: a gRPC flag and an optional
 * REST endpoint with category, method, URI template, title, description, and header and query
 * input variables. Assigning ProcessDefinition copies its stored settings into the editor's
 * properties. Switching IsRestEndpoint on fills default values and rebuilds the variable lists.
 * AddUpdateInputButtonCommand sends the user's action to the header editor, the query editor or a
 * full commit, depending on which add or edit mode is active. PerformCommitChanges writes the
 * edited values back onto the same ProcessDefinition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor;
using Prism.Commands;
using MiriRa.Services;

namespace Renravel.UI.View.ProcessEditor
{
    public class ProcessServiceEndpointEditorViewModel : DataEditorViewModel, IProcessServiceEndpointEditorViewModel
    {
        private readonly ITypeDefinitionService typeDefinitionService;
        private string category;
        private bool isRestEndpoint;
        private bool isGrpcServiceEndpoint;
        private IProcessDefinition processDefinition;
        private string restMethod;
        private List<string> restMethods;
        private string uriTemplate;
        private string restTitle;
        private string restDescription;
        private ChangeMonitor changeMonitor;
        private DelegateCommand addUpdateInputButtonCommand;
        private DelegateCommand addUpdateHeaderCommand;
        private DelegateCommand addUpdateQueryCommand;
        private DelegateCommand clearCommand;
        private DelegateCommand queryClearCommand;
        private bool inAddHeaderMode;
        private bool inAddQueryMode;
        private bool inEditHeaderMode;
        private bool inEditQueryMode;
        private ObservableCollection<ProcessVariableData> availableProcessInputVariables;
        private ObservableCollection<ProcessVariableData> processInputVariables;
        private ObservableCollection<ProcessVariableData> headerInputVariables;
        private ObservableCollection<ProcessVariableData> queryInputVariables;

        /// <summary>
        /// The type definition service is used only by CreateProcessVariableData, to look up
        /// compatible data types for complex or interface input variables.
        /// </summary>
        public ProcessServiceEndpointEditorViewModel(IProcessServiceEndpointEditorView view, ITypeDefinitionService typeDefinitionService) : base(view) {
            this.typeDefinitionService = typeDefinitionService;
        }

        public IProcessDefinition ProcessDefinition {
            get { return processDefinition; }
            set {
                // Assigning the instance already held returns here, so nothing reloads; a
                // different instance raises notifications and then reloads every editor property
                // from it through ProcessDefinitionChanged.
                if (object.Equals(processDefinition, value))
                    return;
                OnPropertyChanging("ProcessDefinition");
                processDefinition = value;
                OnPropertyChanged("ProcessDefinition");
                ProcessDefinitionChanged();
            }
        }

        public bool IsGrpcServiceEndpoint {
            get { return isGrpcServiceEndpoint; }
            set {
                if (isGrpcServiceEndpoint == value)
                    return;
                OnPropertyChanging("IsGrpcServiceEndpoint");
                isGrpcServiceEndpoint = value;
                OnPropertyChanged("IsGrpcServiceEndpoint");
                // The gRPC flag refreshes the OK command's enabled state directly, while the REST
                // fields refresh AddUpdateInputButtonCommand instead.
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsRestEndpoint {
            get { return isRestEndpoint; }
            set {
                // Defaults are filled only on a false-to-true change and before the field changes.
                // SetRestEndpointDefaults then acts only when no REST definition is stored yet, so
                // stored values are never overwritten.
                if (!isRestEndpoint && value)
                    SetRestEndpointDefaults();
                // This setter has no equality guard, so every assignment, even of the same value,
                // rebuilds the input variable lists and empties the header and query selections.
                // ProcessDefinitionChanged relies on this to fill ProcessInputVariables first. A
                // ProcessDefinition must already be set, because both helpers dereference it.
                OnPropertyChanging("IsRestEndpoint");
                isRestEndpoint = value;
                OnPropertyChanged("IsRestEndpoint");
                AddUpdateInputButtonCommand.RaiseCanExecuteChanged();
                ProcessInputVariablesRefresh();
            }
        }

        public string Category {
            get { return category; }
            set {
                if (string.Equals(category, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging("Category");
                category = value;
                OnPropertyChanged("Category");
                // Category, RestMethod and UriTemplate are the three fields checked by
                // CanExecuteOkCommand. Their setters re-query AddUpdateInputButtonCommand, whose
                // fallback check is OkButtonCommand.CanExecute.
                AddUpdateInputButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public string RestTitle {
            get { return restTitle; }
            set {
                if (string.Equals(restTitle, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging("RestTitle");
                restTitle = value;
                OnPropertyChanged("RestTitle");
            }
        }

        public string RestDescription {
            get { return restDescription; }
            set {
                if (string.Equals(restDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging("RestDescription");
                restDescription = value;
                OnPropertyChanged("RestDescription");
            }
        }

        public string Namespace {
            // Read from the current project rather than from the edited process; it has no backing
            // field and raises no change notification.
            get { return ProjectDefinition.Current.ServiceEndpointNamespace; }
        }

        public string RestMethod {
            get { return restMethod; }
            set {
                if (string.Equals(restMethod, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging("RestMethod");
                restMethod = value;
                OnPropertyChanged("RestMethod");
                AddUpdateInputButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public List<string> RestMethods {
            get {
                // The list is built lazily on first read, and the same instance is returned
                // afterwards.
                return restMethods ?? (restMethods = new List<string> { "GET", "PUT", "POST", "DELETE", "PATCH" });
            }
        }

        public string UriTemplate {
            get { return uriTemplate; }
            set {
                if (string.Equals(uriTemplate, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging("UriTemplate");
                uriTemplate = value;
                OnPropertyChanged("UriTemplate");
                AddUpdateInputButtonCommand.RaiseCanExecuteChanged();
            }
        }

        public ChangeMonitor ChangeMonitor {
            get { return changeMonitor; }
            set {
                if (object.Equals(changeMonitor, value))
                    return;
                OnPropertyChanging("ChangeMonitor");
                changeMonitor = value;
                OnPropertyChanged("ChangeMonitor");
            }
        }

        public DelegateCommand AddUpdateInputButtonCommand {
            get { return addUpdateInputButtonCommand; }
            set {
                if (object.Equals(addUpdateInputButtonCommand, value))
                    return;
                OnPropertyChanging("AddUpdateInputButtonCommand");
                addUpdateInputButtonCommand = value;
                OnPropertyChanged("AddUpdateInputButtonCommand");
            }
        }

        public DelegateCommand AddUpdateHeaderCommand {
            get { return addUpdateHeaderCommand; }
            set {
                if (object.Equals(addUpdateHeaderCommand, value))
                    return;
                OnPropertyChanging("AddUpdateHeaderCommand");
                addUpdateHeaderCommand = value;
                OnPropertyChanged("AddUpdateHeaderCommand");
            }
        }

        public DelegateCommand AddUpdateQueryCommand {
            get { return addUpdateQueryCommand; }
            set {
                if (object.Equals(addUpdateQueryCommand, value))
                    return;
                OnPropertyChanging("AddUpdateQueryCommand");
                addUpdateQueryCommand = value;
                OnPropertyChanged("AddUpdateQueryCommand");
            }
        }

        public DelegateCommand ClearCommand {
            get { return clearCommand; }
            set {
                if (object.Equals(clearCommand, value))
                    return;
                OnPropertyChanging("ClearCommand");
                clearCommand = value;
                OnPropertyChanged("ClearCommand");
            }
        }

        public DelegateCommand QueryClearCommand {
            get { return queryClearCommand; }
            set {
                if (object.Equals(queryClearCommand, value))
                    return;
                OnPropertyChanging("QueryClearCommand");
                queryClearCommand = value;
                OnPropertyChanged("QueryClearCommand");
            }
        }

        public bool InAddHeaderMode {
            get { return inAddHeaderMode; }
            set {
                if (inAddHeaderMode == value)
                    return;
                OnPropertyChanging("InAddHeaderMode");
                inAddHeaderMode = value;
                OnPropertyChanged("InAddHeaderMode");
            }
        }

        public bool InAddQueryMode {
            get { return inAddQueryMode; }
            set {
                if (inAddQueryMode == value)
                    return;
                OnPropertyChanging("InAddQueryMode");
                inAddQueryMode = value;
                OnPropertyChanged("InAddQueryMode");
            }
        }

        public bool InEditHeaderMode {
            get { return inEditHeaderMode; }
            set {
                if (inEditHeaderMode == value)
                    return;
                OnPropertyChanging("InEditHeaderMode");
                inEditHeaderMode = value;
                OnPropertyChanged("InEditHeaderMode");
            }
        }

        public bool InEditQueryMode {
            get { return inEditQueryMode; }
            set {
                if (inEditQueryMode == value)
                    return;
                OnPropertyChanging("InEditQueryMode");
                inEditQueryMode = value;
                OnPropertyChanged("InEditQueryMode");
            }
        }

        public ObservableCollection<ProcessVariableData> AvailableProcessInputVariables {
            get { return availableProcessInputVariables; }
            set {
                OnPropertyChanging("AvailableProcessInputVariables");
                if (object.Equals(AvailableProcessInputVariables, value))
                    return;
                availableProcessInputVariables = value;
                OnPropertyChanged("AvailableProcessInputVariables");
            }
        }

        public ObservableCollection<ProcessVariableData> ProcessInputVariables {
            get { return processInputVariables; }
            set {
                OnPropertyChanging("ProcessInputVariables");
                if (object.Equals(ProcessInputVariables, value))
                    return;
                processInputVariables = value;
                OnPropertyChanged("ProcessInputVariables");
            }
        }

        public ObservableCollection<ProcessVariableData> HeaderInputVariables {
            get { return headerInputVariables; }
            set {
                OnPropertyChanging("HeaderInputVariables");
                if (object.Equals(HeaderInputVariables, value))
                    return;
                headerInputVariables = value;
                OnPropertyChanged("HeaderInputVariables");
            }
        }

        public ObservableCollection<ProcessVariableData> QueryInputVariables {
            get { return queryInputVariables; }
            set {
                OnPropertyChanging("QueryInputVariables");
                if (object.Equals(QueryInputVariables, value))
                    return;
                queryInputVariables = value;
                OnPropertyChanged("QueryInputVariables");
            }
        }

        protected override void ConfigureCommands() {
            base.ConfigureCommands();
            // Header add or edit mode takes priority over query mode, and only when neither is
            // active does the button commit the whole editor. The can-execute lambda follows the
            // same order, so the button's enabled state always matches the action it will take.
            AddUpdateInputButtonCommand = new Prism.Commands.DelegateCommand(() => {
                if (InAddHeaderMode || InEditHeaderMode) {
                    if (AddUpdateHeaderCommand.CanExecute()) {
                        AddUpdateHeaderCommand.Execute();
                        // The available list is rebuilt after the header or query command runs, so
                        // a variable just placed in a list is no longer offered.
                        AvailableProcessInputVariablesRefresh();
                    }
                }
                else if (InAddQueryMode || InEditQueryMode) {
                    if (AddUpdateQueryCommand.CanExecute()) {
                        AddUpdateQueryCommand.Execute();
                        AvailableProcessInputVariablesRefresh();
                    }
                }
                else
                    CommitChanges();
            }, () => InAddHeaderMode || InEditHeaderMode ? AddUpdateHeaderCommand.CanExecute()
                : InAddQueryMode || InEditQueryMode ? AddUpdateQueryCommand.CanExecute() : OkButtonCommand.CanExecute());
        }
        protected override bool CanExecuteOkCommand() {
            // A non-REST endpoint can always be confirmed. For REST, all three fields must pass
            // IsNotEmpty: Category "Sales", RestMethod "GET" and an empty UriTemplate gives false,
            // while unchecking REST gives true whatever the fields hold.
            return !IsRestEndpoint || (Category.IsNotEmpty() && RestMethod.IsNotEmpty() && UriTemplate.IsNotEmpty());
        }
        protected override void PerformCommitChanges() {
            // All writes to the process definition happen between Pause and Resume, followed by a
            // single explicit RaiseChangeDetectedEvent call.
            ChangeMonitor.Pause();
            ProcessDefinition.IsGrpcServiceEndpoint = IsGrpcServiceEndpoint;
            // With REST enabled, an existing REST definition is updated in place, or a new one is
            // attached. With REST disabled, the stored definition is set to null, which drops its
            // header and query lists as well.
            if (IsRestEndpoint) {
                var restEndpointDefinition = ProcessDefinition.RestServiceEndpointDefinition;
                if (restEndpointDefinition == null) {
                    restEndpointDefinition = new RestServiceEndpointDefinition();
                    ProcessDefinition.RestServiceEndpointDefinition = restEndpointDefinition;
                }
                restEndpointDefinition.Category = Category;
                restEndpointDefinition.Description = RestDescription;
                restEndpointDefinition.Title = RestTitle;
                restEndpointDefinition.Method = RestMethod;
                restEndpointDefinition.UriTemplate = UriTemplate;
                // Only variable ids are stored. Null entries are skipped: ProcessDefinitionChanged
                // produces them for stored ids that match no current input variable. For example,
                // header entries [v1, null, v3] are saved as ids v1 and v3.
                restEndpointDefinition.HeaderInputVariables = new RestServiceEndpointInputVariableDefinitionCollection(HeaderInputVariables.Where(x => x != null).Select(x => x.Id));
                restEndpointDefinition.QueryInputVariables = new RestServiceEndpointInputVariableDefinitionCollection(QueryInputVariables.Where(x => x != null).Select(x => x.Id));
            }
            else ProcessDefinition.RestServiceEndpointDefinition = null;
            ChangeMonitor.Resume();
            ChangeMonitor.RaiseChangeDetectedEvent();
        }
        protected override void ExecuteCancelCommand() {
            // Cancel first leaves a header edit, then a query edit, and only discards the whole
            // editor when no sub-edit is active. A clear command that is null falls through to the
            // next case.
            if ((InEditHeaderMode || InAddHeaderMode) && ClearCommand != null)
                ClearCommand.Execute();
            else if ((InEditQueryMode || InAddQueryMode) && QueryClearCommand != null)
                QueryClearCommand.Execute();
            else
                DiscardChanges();

            // Cancelling can change the active mode, and the button's can-execute depends on that
            // mode, so it is re-queried after every cancel.
            AddUpdateInputButtonCommand.RaiseCanExecuteChanged();
        }

        private void ProcessDefinitionChanged() {
            // The gRPC flag is assigned before IsRestEndpoint because assigning
            // IsGrpcServiceEndpoint does not rebuild the variable lists.
            IsGrpcServiceEndpoint = ProcessDefinition.IsGrpcServiceEndpoint;
            // This assignment must come before the lookups below. Through the IsRestEndpoint
            // setter it rebuilds ProcessInputVariables, which the header and query lookups search.
            IsRestEndpoint = ProcessDefinition.RestServiceEndpointDefinition != null;

            if (ProcessDefinition.RestServiceEndpointDefinition != null) {
                Category = ProcessDefinition.RestServiceEndpointDefinition.Category;
                RestDescription = ProcessDefinition.RestServiceEndpointDefinition.Description;
                RestMethod = ProcessDefinition.RestServiceEndpointDefinition.Method;
                RestTitle = ProcessDefinition.RestServiceEndpointDefinition.Title;
                UriTemplate = ProcessDefinition.RestServiceEndpointDefinition.UriTemplate;
                // Each stored id is resolved to the matching ProcessVariableData by Id. A missing
                // match yields a null entry, and two matches make SingleOrDefault throw.
                HeaderInputVariables = ProcessDefinition.RestServiceEndpointDefinition.HeaderInputVariables.Select(o => ProcessInputVariables.SingleOrDefault(variable => variable.Id == o.VariableDefinitionId)).ToObservable();
                QueryInputVariables = ProcessDefinition.RestServiceEndpointDefinition.QueryInputVariables.Select(o => ProcessInputVariables.SingleOrDefault(variable => variable.Id == o.VariableDefinitionId)).ToObservable();
                // The available list is recomputed only for a stored REST definition; for others
                // it was already computed during the IsRestEndpoint refresh with empty header and
                // query lists.
                AvailableProcessInputVariablesRefresh();
            }
        }
        private void SetRestEndpointDefaults() {
            if (ProcessDefinition.RestServiceEndpointDefinition == null) {
                // The category comes from the owner's category tag, the title from the process
                // name passed through AddSpaceBeforeUppercase, and the description is copied
                // unchanged.
                Category = ProcessDefinition.Owner.Category.TagName;
                RestTitle = ProcessDefinition.Name.AddSpaceBeforeUppercase();
                RestDescription = ProcessDefinition.Description;
            }
        }

        private void AvailableProcessInputVariablesRefresh() {
            // The available list holds the process input variables sorted by VariableName, minus
            // any already chosen as a header or query variable. For example, inputs C, A, B with A
            // as a header give B, C.
            var availableVariables = new ObservableCollection<ProcessVariableData>(ProcessInputVariables.OrderBy(x => x.VariableName));
            availableVariables.RemoveWhere(o => HeaderInputVariables.Contains(o) || QueryInputVariables.Contains(o));
            // A new collection is assigned instead of editing the old one, so the property setter
            // raises its change notification for bound views.
            AvailableProcessInputVariables = new ObservableCollection<ProcessVariableData>(availableVariables);
        }

        private void ProcessInputVariablesRefresh() {
            // Reads the backing field directly. Each input variable of the process is wrapped
            // through CreateProcessVariableData, and the results are sorted by VariableName.
            var inputVariables = processDefinition.RetrieveInputVariables().Select(variable => CreateProcessVariableData(variable)).OrderBy(x => x.VariableName);
            ProcessInputVariables = new ObservableCollection<ProcessVariableData>(inputVariables);
            // Header and query selections always restart empty here. Any caller that wants stored
            // selections, such as ProcessDefinitionChanged, must load them after this call.
            HeaderInputVariables = new ObservableCollection<ProcessVariableData>();
            QueryInputVariables = new ObservableCollection<ProcessVariableData>();
            AvailableProcessInputVariablesRefresh();
        }

        private ProcessVariableData CreateProcessVariableData(IVariableDefinition variableDefinition) {
            var variableData = ProcessVariableData.FromVariableDefinition(variableDefinition, OperatingContext);
            // Only Implementation processes change the defaults from FromVariableDefinition: their
            // variables are locked and cannot be deleted. For other process types, the data is
            // returned exactly as FromVariableDefinition built it.
            if (ProcessDefinition.ProcessType == ProcessType.Implementation) {
                variableData.IsDeletable = false;
                variableData.IsLocked = true;
                if (variableDefinition.VariableType == VariableType.Input || variableDefinition.VariableType == VariableType.InputOutput) {
                    // Only Input or InputOutput variables whose type is classified Complex or
                    // Interface get a choice of data types; other variables keep their data type
                    // locked.
                    if (variableDefinition.DataType.Classification.HasAnyFlag(new Enum[] { TypeDefinitionClassification.Complex, TypeDefinitionClassification.Interface })) {
                        IVariableDefinition baseVariableDefinition = null;
                        if (ProcessDefinition.BaseProcessDefinition != null)
                            baseVariableDefinition = ProcessDefinition.BaseProcessDefinition.RetrieveInputOutputVariables().FirstOrDefault(variable => variable.VariableId == variableDefinition.VariableId);
                        var sourceVariableDefinition = baseVariableDefinition ?? variableDefinition;
                        var compatibleDataTypes = typeDefinitionService.FindDescendantGraph(sourceVariableDefinition.DataType, OperatingContext).ToList();
                        // When FindDescendantGraph returns nothing, the source type itself becomes
                        // the single compatible type, so the list is never empty.
                        if (!compatibleDataTypes.Any())
                            compatibleDataTypes.Add(sourceVariableDefinition.DataType);
                        variableData.CompatibleDataTypes = compatibleDataTypes;
                        // The data type is unlocked only here, after CompatibleDataTypes is set,
                        // so the user can choose among the listed types.
                        variableData.IsDataTypeLocked = false;
                    }
                }
            }
            return variableData;
        }
    }
}
