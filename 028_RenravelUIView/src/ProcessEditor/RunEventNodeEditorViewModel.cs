/*
 * Edits a run-event process node through a dialog view model. InitializeNodeEditorViewModel loads
 * the node into bindable properties, and user edits then cascade between them: event type, event
 * source, screen, selected process property, input variables and target variable. UpdateNode
 * writes the values back to the node. The Entity, View and All modes decide which fields are used
 * and required, and switching modes clears the fields the new mode does not use. A handler the
 * view model attaches to its own PropertyChanged re-evaluates the OK command and marks the editor
 * dirty.
 */
using Renravel.Common;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Renravel.UI.View.ProcessEditor
{
    public class RunEventNodeEditorViewModel : ProcessNodeViewModelBase, IRunEventNodeEditorViewModel
    {
        #region Attributes and Properties
        public string TargetVariable
        {
            get => targetVariable;
            set
            {
                // Ordinal comparison with an early return means assigning the same text raises no
                // notifications, so the editor is not marked dirty.
                if (string.Equals(targetVariable, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(TargetVariable));
                targetVariable = value;
                OnPropertyChanged(nameof(TargetVariable));
            }
        }
        private string targetVariable;

        public RunEventType RunEventType
        {
            get => runEventType;
            set
            {
                if (runEventType == value) return;
                OnPropertyChanging(nameof(RunEventType));
                runEventType = value;
                OnPropertyChanged(nameof(RunEventType));

                // Runs after the change notification and clears the fields the new mode does not
                // use. Each assignment goes through its setter, so it can cascade. For example,
                // clearing ViewDefinition rebuilds ProcessProperties for the new mode and clears
                // SelectedProcessProperty. A setter whose value is already null returns early and
                // cascades nothing.
                switch (RunEventType)
                {
                    case RunEventType.Entity:
                        ViewDefinition = null;
                        break;
                    case RunEventType.View:
                        EventSourceId = null;
                        EffectiveDate = null;
                        break;
                    case RunEventType.All:
                        ViewDefinition = null;
                        SelectedProcessProperty = null;
                        EffectiveDate = null;
                        break;
                }
            }
        }
        private RunEventType runEventType;

        public new RunEventNode SourceNode
        {
            // The hiding property casts the base node, so a base node of another type throws
            // InvalidCastException here, while null passes through.
            get => (RunEventNode)base.SourceNode;
            set
            {
                OnPropertyChanging(nameof(SourceNode));
                if (Equals(SourceNode, value)) return;
                base.SourceNode = value;
                OnPropertyChanged(nameof(SourceNode));
            }
        }

        public ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties
        {
            get => processProperties;
            private set
            {
                OnPropertyChanging(nameof(ProcessProperties));
                if (Equals(ProcessProperties, value)) return;
                processProperties = value;
                OnPropertyChanged(nameof(ProcessProperties));
            }
        }
        private ObservableCollection<ProcessEntityDefinitionProperty> processProperties;

        public IViewDefinition ViewDefinition
        {
            get => viewDefinition;
            set
            {
                if (Equals(viewDefinition, value)) return;
                OnPropertyChanging(nameof(ViewDefinition));
                viewDefinition = value;
                OnPropertyChanged(nameof(ViewDefinition));
                // The list of process properties depends on the chosen screen, so it is rebuilt
                // whenever the screen changes and the old selection is cleared.
                RefreshAvailableProperties();
                // The setter only acts if a property was selected. In that case it rebuilds the
                // input variables with no values and recomputes TargetVariable.
                SelectedProcessProperty = null;
            }
        }
        private IViewDefinition viewDefinition;

        public ObservableCollection<EnumDescription> AvailableEventTypes
        {
            get => availableEventTypes;
            private set
            {
                OnPropertyChanging(nameof(AvailableEventTypes));
                if (Equals(AvailableEventTypes, value)) return;
                availableEventTypes = value;
                OnPropertyChanged(nameof(AvailableEventTypes));
            }
        }
        private ObservableCollection<EnumDescription> availableEventTypes;

        public ObservableCollection<IViewDefinition> ViewDefinitions
        {
            get
            {
                // Lazy load. The definitions are fetched again on every get while the cached
                // collection is null or empty, not just on the first access.
                if (viewDefinitions.IsNullOrEmpty())
                {
                    viewDefinitions = ViewDefinitionService.Current.RetrieveDefinitions(OperatingContext).ToObservable();
                }
                return viewDefinitions;
            }
        }
        private ObservableCollection<IViewDefinition> viewDefinitions;

        public ProcessEntityDefinitionProperty SelectedProcessProperty
        {
            get => selectedProcessProperty;
            set
            {
                if (Equals(selectedProcessProperty, value)) return;
                OnPropertyChanging(nameof(SelectedProcessProperty));
                selectedProcessProperty = value;
                OnPropertyChanged(nameof(SelectedProcessProperty));
                // Passing null means values typed for the previously selected process are not
                // carried over. The target variable name is then derived from the new selection.
                InitializeInputVariables(null);
                RefreshRegisteredTargetVariable();
            }
        }
        private ProcessEntityDefinitionProperty selectedProcessProperty;

        public string EffectiveDate
        {
            get => effectiveDate;
            set
            {
                if (string.Equals(effectiveDate, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(EffectiveDate));
                effectiveDate = value;
                OnPropertyChanged(nameof(EffectiveDate));
            }
        }
        private string effectiveDate;

        public string UserVariable
        {
            get => userVariable;
            set
            {
                if (string.Equals(userVariable, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(UserVariable));
                userVariable = value;
                OnPropertyChanged(nameof(UserVariable));
            }
        }
        private string userVariable;

        public string EventSourceId
        {
            get => eventSourceId;
            set
            {
                if (string.Equals(eventSourceId, value, StringComparison.Ordinal)) return;
                OnPropertyChanging(nameof(EventSourceId));
                eventSourceId = value;
                OnPropertyChanged(nameof(EventSourceId));
                // The typed text becomes an expression first, because RefreshAvailableProperties
                // reads the entity events from EventSourceVariable's data type. A new source
                // invalidates the old event, so the selection is cleared afterwards.
                EventSourceVariable = DiagramContext.ParseExpression(EventSourceId);
                RefreshAvailableProperties();
                SelectedProcessProperty = null;
            }
        }
        private string eventSourceId;

        public IExpression EventSourceVariable
        {
            get => eventSourceVariable;
            set
            {
                if (Equals(eventSourceVariable, value)) return;
                OnPropertyChanging(nameof(EventSourceVariable));
                eventSourceVariable = value;
                OnPropertyChanged(nameof(EventSourceVariable));
            }
        }
        private IExpression eventSourceVariable;

        public ObservableCollection<VariableAssignmentData> InputVariables
        {
            get => inputVariables;
            private set
            {
                // AreInputVariablesAvailable has no setter of its own, so its notifications are
                // raised here together with the collection's.
                OnPropertyChanging(nameof(AreInputVariablesAvailable));
                OnPropertyChanging(nameof(InputVariables));
                if (Equals(InputVariables, value)) return;
                inputVariables = value;
                OnPropertyChanged(nameof(AreInputVariablesAvailable));
                OnPropertyChanged(nameof(InputVariables));
            }
        }
        private ObservableCollection<VariableAssignmentData> inputVariables;
        
        public bool IsExpanded
        {
            get => isExpanded;
            private set
            {
                if (isExpanded == value) return;
                OnPropertyChanging(nameof(IsExpanded));
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
        private bool isExpanded;

        /// <summary>
        /// Derived value, notified by hand wherever InputVariables is replaced or refilled.
        /// </summary>
        public bool AreInputVariablesAvailable => !InputVariables.IsNullOrEmpty();

        #endregion Attributes and Properties

        /// <summary>
        /// Both collections are created up front so the Clear and AddRange calls in the refresh
        /// methods work on an existing instance. The setters are private, so only this class swaps
        /// them.
        /// </summary>
        public RunEventNodeEditorViewModel(IRunEventNodeEditorView view) : base(view)
        {
            InputVariables = new ObservableCollection<VariableAssignmentData>();
            ProcessProperties = new ObservableCollection<ProcessEntityDefinitionProperty>();
        }

        /// <summary>
        /// Writes the editor state back to the node. Every mode-specific field is reset first, so
        /// switching from Entity to View, for example, leaves no stale event source or effective
        /// date on the node. Only the fields of the current mode are then set.
        /// </summary>
        protected override void UpdateNode()
        {
            // First initialize common values
            SourceNode.RunEventType = RunEventType;

            SourceNode.UserVariable = DiagramContext.ParseExpression(UserVariable);

            // Clear all dependencies
            SourceNode.EventSourceVariable = null;
            SourceNode.ProcessProperty = null;
            SourceNode.EffectiveDate = null;
            SourceNode.InputVariableAssignments = null;
            SourceNode.ViewDefinition = null;
            // Unregistering before each branch registers a name again keeps a renamed target from
            // leaving the old one registered.
            SourceNode.UnregisterTargetVariable();

            // Initialize values for selected run event type
            switch (RunEventType)
            {
                case RunEventType.Entity:
                    {
                        SourceNode.EventSourceVariable = EventSourceVariable;
                        SourceNode.ProcessProperty = SelectedProcessProperty;
                        SourceNode.RegisterTargetVariableFromName(TargetVariable);
                        SourceNode.EffectiveDate = DiagramContext.ParseExpression(EffectiveDate);
                        // Input values are parsed from their text here, at write-back time, not
                        // while the user edits them.
                        SourceNode.InputVariableAssignments = ExtractInputVariablesForProcess();
                    }
                    break;
                case RunEventType.View:
                    {
                        SourceNode.ViewDefinition = ViewDefinition;
                        SourceNode.ProcessProperty = SelectedProcessProperty;
                        SourceNode.RegisterTargetVariableFromName(TargetVariable);
                        SourceNode.InputVariableAssignments = ExtractInputVariablesForProcess();
                    }
                    break;
                case RunEventType.All:
                    {
                        SourceNode.RegisterTargetVariableFromName(TargetVariable);
                        SourceNode.EventSourceVariable = EventSourceVariable;
                    }
                    break;
            }
        }

        protected override bool CanExecuteOkCommand()
        {
            // UserVariable and TargetVariable are required in every mode. Each mode then adds its
            // own requirements below.
            bool result = !string.IsNullOrWhiteSpace(UserVariable) && !string.IsNullOrWhiteSpace(TargetVariable);
            
            switch (RunEventType)
            {
                case RunEventType.Entity:
                    {
                        // Entity mode also needs a parsed event source whose type offers events, a
                        // chosen event and a non-blank effective date.
                        result &= (EventSourceVariable != null) &&
                            !ProcessProperties.IsNullOrEmpty() && (SelectedProcessProperty != null) && !string.IsNullOrWhiteSpace(EffectiveDate);
                    }
                    break;
                case RunEventType.View:
                    {
                        // View mode needs a screen that exposes process properties and one of them
                        // selected, but no effective date.
                        result &= (ViewDefinition != null) && !ProcessProperties.IsNullOrEmpty() && (SelectedProcessProperty != null);
                    }
                    break;
                case RunEventType.All:
                    {
                        // All mode needs only the event source.
                        result &= (EventSourceVariable != null);
                            
                    }
                    break;
            }

            return result;
        }

        protected override void InitializeNodeEditorViewModel()
        {
            // Owners of type Module are offered only the View mode. Every other owner gets all
            // RunEventType values.
            AvailableEventTypes = (ProcessOwnerModelType == ModelType.Module ? 
                EnumDescription.RetrieveEnumDescriptions(new List<RunEventType>() { RunEventType.View }, true) :
                EnumDescription.RetrieveEnumDescriptions<RunEventType>()).ToObservable();
            // The backing field is written directly. Going through the setter would run its
            // clearing switch and wipe the values being loaded.
            runEventType = SourceNode.RunEventType;
            UserVariable = SourceNode.UserVariable.IfNotNull(Convert.ToString);

            switch (RunEventType)
            {
                case RunEventType.Entity:
                    {
                        EventSourceVariable = SourceNode.EventSourceVariable;
                        // The backing fields for eventSourceId and selectedProcessProperty are
                        // written to bypass their setters. The setters would re-parse the source,
                        // clear the selection, rebuild the inputs without stored values and
                        // overwrite the saved target name.
                        eventSourceId = SourceNode.EventSourceVariable.IfNotNull(Convert.ToString);
                        selectedProcessProperty = SourceNode.ProcessProperty;
                        EffectiveDate = SourceNode.EffectiveDate.IfNotNull(Convert.ToString);
                        // Refreshed only after EventSourceVariable is set, because the event list
                        // comes from its data type.
                        RefreshAvailableProperties();
                        // The node's stored assignments are passed in so previously entered input
                        // values reappear next to their variables.
                        InitializeInputVariables(SourceNode.InputVariableAssignments);
                    }
                    break;
                case RunEventType.View:
                    {
                        // Written to the field so the ViewDefinition setter does not clear the
                        // process property loaded on the next line.
                        viewDefinition = SourceNode.ViewDefinition;
                        selectedProcessProperty = SourceNode.ProcessProperty;
                        RefreshAvailableProperties();
                        InitializeInputVariables(SourceNode.InputVariableAssignments);
                    }
                    break;
                case RunEventType.All:
                    {
                        EventSourceVariable = SourceNode.EventSourceVariable;
                        eventSourceId = SourceNode.EventSourceVariable.IfNotNull(Convert.ToString);
                    }
                    break;
            }

            // Loaded last and taken from the node, not derived, because the selection above was
            // restored without triggering RefreshRegisteredTargetVariable.
            TargetVariable = Convert.ToString(SourceNode.TargetVariable);

            // The handler pair is handed over only after all values are loaded. The assignments
            // above therefore do not mark the node dirty.
            AutoCleanupAction(RegisterForEvents, UnregisterForEvents);
        }

        /// <summary>
        /// Builds one entry per listed input variable, keyed by its definition. Dictionary.Add
        /// throws if two rows share the same definition. InitializeInputVariables creates one row
        /// per definition.
        /// </summary>
        private Dictionary<IVariableDefinition, IExpression> ExtractInputVariablesForProcess()
        {
            Dictionary<IVariableDefinition, IExpression> result = new Dictionary<IVariableDefinition, IExpression>();

            if (InputVariables != null)
            {
                foreach (var variableAssignmentData in InputVariables)
                {
                    IExpression expression = DiagramContext.ParseExpression(variableAssignmentData.Value);
                    result.Add(variableAssignmentData.Variable, expression);
                }
            }

            return result;
        }

        private void InitializeInputVariables(Dictionary<IVariableDefinition, IExpression> inputVariableAssignments)
        {
            List<VariableAssignmentData> variableAssignmentData = new List<VariableAssignmentData>();

            // First create a variable data for each input variable
            if ((SelectedProcessProperty != null) && (SelectedProcessProperty.ProcessDefinition.RetrieveInputVariables() is IEnumerable<IVariableDefinition> inputVariableDefinitions))
            {
                // Sorting by VariableId keeps the rows in a stable order between openings of the
                // editor.
                foreach (var variableDefinition in inputVariableDefinitions.OrderBy(variable => variable.VariableId))
                {
                    string value = null;

                    // If we have an initializer for the current input variable, add it as input variable data
                    if (!inputVariableAssignments.IsNullOrEmpty())
                    {
                        // Matching is by MemberName, not by reference, so an assignment stored
                        // against another instance of the same variable definition still finds its
                        // row.
                        var inputVariable = inputVariableAssignments.FirstOrDefault(keyValuePair => keyValuePair.Key.MemberName == variableDefinition.MemberName);
                        // FirstOrDefault returns a default pair when nothing matches. Comparing
                        // against that default detects the miss, and the value then stays null,
                        // giving an empty row.
                        if (!inputVariable.Equals(default(KeyValuePair<IVariableDefinition, IExpression>)))
                        {
                            value = Convert.ToString(inputVariable.Value);
                        }
                    }

                    VariableAssignmentData inputVariableData = new VariableAssignmentData(variableDefinition, value);
                    // Editing any row's value marks the editor dirty. The subscription is paired
                    // with its removal for cleanup.
                    AutoCleanupAction(
                        () => inputVariableData.PropertyChanged += OnInputVariablePropertyChanged, 
                        () => inputVariableData.PropertyChanged -= OnInputVariablePropertyChanged);
                    variableAssignmentData.Add(inputVariableData);
                }

                // The input section is expanded whenever a process with readable input variables
                // is selected.
                IsExpanded = true;
            }

            // The collection is refilled in place rather than replaced, so views bound to it keep
            // the same instance. The derived flag is notified by hand because no setter runs.
            OnPropertyChanging(nameof(AreInputVariablesAvailable));
            InputVariables.Clear();
            InputVariables.AddRange(variableAssignmentData);
            OnPropertyChanged(nameof(AreInputVariablesAvailable));
        }

        private void OnInputVariablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// Rebuilds the selectable process properties for the current mode. All mode and incomplete
        /// sources leave the list empty.
        /// </summary>
        private void RefreshAvailableProperties()
        {
            var result = new List<ProcessEntityDefinitionProperty>();

            switch (RunEventType)
            {
                case RunEventType.Entity:
                    {
                        // The event source must have a data type, and that type must be an entity.
                        // Otherwise no events are offered.
                        if ((EventSourceVariable != null) && (EventSourceVariable.DataType != null) && EventSourceVariable.DataType.IsEntity())
                        {
                            if ((EventSourceVariable.DataType.ModelDefinition is IEntityDefinition entityDefinition))
                            {
                                // Each entity event contributes its process property, so the list
                                // has one entry per event.
                                result = entityDefinition.Events.Select(currentEvent => currentEvent.ProcessProperty).ToList();
                            }
                        }
                    }
                    break;
                case RunEventType.View:
                    {
                        if (ViewDefinition != null)
                        {
                            // In View mode the screen's own process properties are offered
                            // directly.
                            result = ViewDefinition.ProcessProperties.ToList();
                        }
                    }
                    break;
            }

            ProcessProperties.Clear();
            ProcessProperties.AddRange(result);
        }

        private void RefreshRegisteredTargetVariable()
        {
            // View mode names the result after the screen. The other modes name it after the event
            // source's model. For example, a model named Order and a selected property named
            // Approve give "OrderApproveResult".
            IModelDefinition property = (RunEventType == RunEventType.View) ? 
                ViewDefinition : EventSourceVariable?.DataType?.ModelDefinition;

            if ((property != null) && (SelectedProcessProperty != null))
            {
                TargetVariable = $"{property.Name}{SelectedProcessProperty.Name}Result";
            }
            else
            {
                // Without both parts no name can be built, so the target is cleared, and
                // CanExecuteOkCommand then keeps OK disabled.
                TargetVariable = null;
            }
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only properties that feed CanExecuteOkCommand or the saved node re-check OK and mark
            // the editor dirty. Derived or list properties, such as ProcessProperties, are not in
            // this list.
            if (e.WasRaisedForProperty(nameof(RunEventType), nameof(EventSourceId), nameof(ViewDefinition),
                nameof(SelectedProcessProperty), nameof(EffectiveDate), nameof(Description), 
                nameof(UserVariable), nameof(TargetVariable)))
            {
                OkButtonCommand.RaiseCanExecuteChanged();
                MarkDirty();
            }
        }

        private void RegisterForEvents()
        {
            // The view model listens to its own notifications, so every setter above reaches
            // HandlePropertyChanged once registration has happened.
            this.PropertyChanged += this.HandlePropertyChanged;
        }

        private void UnregisterForEvents()
        {
            // Paired with RegisterForEvents through AutoCleanupAction.
            this.PropertyChanged -= this.HandlePropertyChanged;
        }
    }
}
