/*
 * Edits a run-asynchronous-event process node: the user picks an event source expression, one of
 * the process properties its entity type defines, an effective date, a priority and values for the
 * chosen process's input variables. InitializeNodeEditorViewModel loads these from SourceNode,
 * changing EventSourceId rebuilds the property list and clears the selection, and changing the
 * selection rebuilds the input-variable rows. UpdateNode parses the text fields through
 * DiagramContext and writes everything back. Edits to watched properties or to any input row mark
 * the editor dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

using Prism.Commands;



namespace Renravel.UI.View.ProcessEditor
{
    public class RunAsynchronousEventNodeEditorViewModel
            : ProcessNodeViewModelBase, IRunAsynchronousEventNodeEditorViewModel
    {

        /// <summary>
        /// Hides the base property with a typed view of the same node; the getter's cast throws if
        /// the base node is another node type.
        /// </summary>
        public new RunAsynchronousEventNode SourceNode
        {
            get { return (RunAsynchronousEventNode)base.SourceNode; }
            set
            {
                OnPropertyChanging();
                if (Equals(SourceNode, value)) return;

                base.SourceNode = value;
                OnPropertyChanged();
            }
        }

        #region Event Source Variable
        private string eventSourceId;

        public string EventSourceId
        {
            get { return eventSourceId; }
            set
            {
                if (String.Equals(eventSourceId, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                eventSourceId = value;
                OnPropertyChanged();

                // The text is parsed at once so the property list can follow it; clearing the
                // selection then empties the input rows through SelectedProcessProperty's setter,
                // but only if a property was selected before, since the setter returns early on an
                // unchanged null.
                EventSourceVariable = DiagramContext.ParseExpression(EventSourceId);
                CreateProcessPropertyCollection();
                SelectedProcessProperty = null;
            }
        }
        
        private IExpression eventSourceVariable;
        
        public IExpression EventSourceVariable
        {
            get { return eventSourceVariable; }
            set
            {
                if (Equals(eventSourceVariable, value)) return;
                OnPropertyChanging();
                eventSourceVariable = value;
                OnPropertyChanged();
            }
        }
        #endregion

        private ProcessEntityDefinitionProperty selectedProcessProperty;
        
        /// <summary>
        /// Holds the choices for SelectedProcessProperty; CreateProcessPropertyCollection refills
        /// it in place.
        /// </summary>
        public ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties
        {
            get { return processProperties; }
            private set
            {
                OnPropertyChanging();
                if (Equals(ProcessProperties, value)) return;

                processProperties = value;
                OnPropertyChanged();
            }
        }
        private ObservableCollection<ProcessEntityDefinitionProperty> processProperties;
        
        public ProcessEntityDefinitionProperty SelectedProcessProperty
        {
            get { return selectedProcessProperty; }
            set
            {
                if (Equals(selectedProcessProperty, value)) return;

                OnPropertyChanging();
                selectedProcessProperty = value;

                OnPropertyChanged();

                // Passing null carries no earlier assignments over, so every row of the newly
                // chosen process starts with a null value.
                InitializeInputVariablesCollection(null);
            }
        }

        /// <summary>
        /// Kept as text and parsed only in UpdateNode; CanExecuteOkCommand requires it to contain
        /// non-whitespace characters.
        /// </summary>
        public string EffectiveDate
        {
            get { return effectiveDate; }
            set
            {
                if (String.Equals(effectiveDate, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                effectiveDate = value;

                OnPropertyChanged();
            }
        }
        private string effectiveDate;
        
        /// <summary>
        /// Also parsed only in UpdateNode, but unlike EffectiveDate it may stay blank without
        /// disabling OK.
        /// </summary>
        public string ExecutionPriority
        {
            get { return executionPriority; }
            set
            {
                if (String.Equals(executionPriority, value, StringComparison.Ordinal)) return;
                OnPropertyChanging();
                executionPriority = value;

                OnPropertyChanged();
            }
        }
        private string executionPriority;

        public ObservableCollection<VariableAssignmentData> InputVariables
        {
            get { return inputVariables; }
            private set
            {
                // AreInputVariablesAvailable is derived from this collection, so its notifications
                // are raised alongside.
                OnPropertyChanging(nameof(AreInputVariablesAvailable));
                OnPropertyChanging();
                if (Equals(InputVariables, value)) return;

                inputVariables = value;

                OnPropertyChanged(nameof(AreInputVariablesAvailable));
                OnPropertyChanged();
            }
        }
        private ObservableCollection<VariableAssignmentData> inputVariables;

        public bool IsExpanded
        {
            get { return isExpanded; }
            // Only ever set to true in this class, once the selected process supplies input
            // variables.
            private set
            {
                if (isExpanded == value) return;
                OnPropertyChanging();
                isExpanded = value;

                OnPropertyChanged();
            }
        }
        private bool isExpanded;
        
        public bool AreInputVariablesAvailable => !InputVariables.IsNullOrEmpty();

        public RunAsynchronousEventNodeEditorViewModel (IRunAsynchronousEventNodeEditorView view)
                : base(view)
        {
            // Here the title is set in the constructor, whereas the raise-errors editor sets it
            // during initialization.
            Title = "Run Asynchronous Event";
        }

        protected override void InitializeNodeEditorViewModel ()
        {
            // Both collections must exist before the calls below, since
            // InitializeInputVariablesCollection clears InputVariables without a null check.
            ProcessProperties = new ObservableCollection<ProcessEntityDefinitionProperty>();
            InputVariables = new ObservableCollection<VariableAssignmentData>();

            EventSourceVariable = SourceNode.EventSourceVariable;
            // Assigned to the field rather than to EventSourceId so the setter does not reparse
            // the text, rebuild the list and clear the selection read from the node;
            // Convert.ToString turns a null expression into an empty string.
            eventSourceId = Convert.ToString(SourceNode.EventSourceVariable);

            // Also assigned to the field, because the property setter would rebuild the rows with
            // null inputs and drop the node's stored assignments.
            selectedProcessProperty = SourceNode.ProcessProperty;

            // When the node has no effective date the field stays null, which keeps OK disabled
            // until the user enters one.
            if (SourceNode.EffectiveDate != null)
            {
                EffectiveDate = Convert.ToString(SourceNode.EffectiveDate);
            }
            if (SourceNode.ExecutionPriority != null)
            {
                ExecutionPriority = Convert.ToString(SourceNode.ExecutionPriority);
            }

            // Order matters: the property list depends on EventSourceVariable set above, and the
            // rows are built for the node's stored property using its stored assignments so
            // existing values appear.
            CreateProcessPropertyCollection();
            InitializeInputVariablesCollection(SourceNode.InputVariableAssignments);

            // Subscribed last, so none of the property assignments made during initialization mark
            // the editor dirty.
            AutoCleanupAction(RegisterPropertyChangedEvent, UnregisterPropertyChangedEvent);
        }

        protected override void UpdateNode ()
        {
            // The source expression was already parsed when EventSourceId changed, while the date
            // and priority text are parsed only now.
            SourceNode.EventSourceVariable = eventSourceVariable;
            SourceNode.ProcessProperty = selectedProcessProperty;
            SourceNode.EffectiveDate = DiagramContext.ParseExpression(effectiveDate);
            SourceNode.ExecutionPriority = DiagramContext.ParseExpression(executionPriority);

            var inputVariableAssignments = new Dictionary<IVariableDefinition, IExpression>();
            if (InputVariables != null)
            {
                foreach (var inputVariable in InputVariables)
                {
                    var variableValue = DiagramContext.ParseExpression(inputVariable.Value);

                    // Dictionary.Add throws ArgumentException if two rows hold the same variable
                    // definition.
                    inputVariableAssignments.Add(inputVariable.Variable, variableValue);
                }
            }
            SourceNode.InputVariableAssignments = inputVariableAssignments;
        }

        protected override bool CanExecuteOkCommand ()
        {
            // For example, a parsed source, a non-empty list, a chosen property and an effective
            // date of "  " still leave OK disabled, because whitespace-only text counts as
            // missing.
            return !(eventSourceVariable == null ||
                    ProcessProperties.IsNullOrEmpty() ||
                    SelectedProcessProperty == null ||
                    String.IsNullOrWhiteSpace(effectiveDate));
        }

        private void InitializeInputVariablesCollection (Dictionary<IVariableDefinition, IExpression> inputs)
        {
            var variableList = new List<VariableAssignmentData>();

            if (selectedProcessProperty != null)
            {
                var processInputVariables = selectedProcessProperty.ProcessDefinition.RetrieveInputVariables();
                if (processInputVariables != null)
                {
                    // Rows are ordered by VariableId so their order does not depend on the order
                    // of the process definition.
                    foreach (var variable in processInputVariables.OrderBy(variable => variable.VariableId))
                    {
                        string expressionValue = null;
                        if (!inputs.IsNullOrEmpty())
                        {
                            // Stored assignments are matched by MemberName instead of key
                            // identity, so a stored value still pairs with a different variable
                            // definition object that has the same member name.
                            var inputExpression = inputs.FirstOrDefault(keyValuePair => keyValuePair.Key.MemberName == variable.MemberName);
                            // When nothing matches, FirstOrDefault returns the default pair with
                            // null key and value, and comparing against that pair detects the
                            // miss.
                            if (!inputExpression.Equals(new KeyValuePair<IVariableDefinition, IExpression>()))
                            {
                                expressionValue = Convert.ToString(inputExpression.Value);
                            }
                        }
                        var newInputVariable = new VariableAssignmentData(variable, expressionValue);
                        // Each row's change subscription is registered with the cleanup mechanism,
                        // and editing a row's value marks the editor dirty.
                        AutoCleanupAction(
                                () => newInputVariable.PropertyChanged += InputVariableAssignmentViewModel_PropertyChanged,
                                () => newInputVariable.PropertyChanged -= InputVariableAssignmentViewModel_PropertyChanged
                        );
                        variableList.Add(newInputVariable);
                    }

                    IsExpanded = true;
                }
            }

            // The collection is changed in place, so its setter does not run and the availability
            // notifications must be raised here by hand.
            OnPropertyChanging(nameof(AreInputVariablesAvailable));
            InputVariables.Clear();
            InputVariables.AddRange(variableList);
            OnPropertyChanged(nameof(AreInputVariablesAvailable));
        }

        private void InputVariableAssignmentViewModel_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            MarkDirty();
        }

        private void CreateProcessPropertyCollection ()
        {
            // Reusing the existing instance lets controls bound to it see the refill through
            // collection change notifications.
            if (ProcessProperties == null)
            {
                ProcessProperties = new ObservableCollection<ProcessEntityDefinitionProperty>();
            }
            else
            {
                ProcessProperties.Clear();
            }

            // Only an entity-typed source yields properties, sorted by name; a null source, a
            // missing type or a non-entity type leaves the list empty, which disables OK.
            if (EventSourceVariable != null &&
                    EventSourceVariable.DataType != null &&
                    EventSourceVariable.DataType.IsEntity())
            {
                var entityDefinition = EventSourceVariable.DataType.ModelDefinition as IEntityDefinition;

                if (entityDefinition != null)
                {
                    ProcessProperties.AddRange(
                        entityDefinition.ProcessProperties.OrderBy(
                                processProperty => processProperty.Name
                        )
                    );
                }
            }
        }

        private void PropertyChangedEventHandler (object o, PropertyChangedEventArgs e)
        {
            // Only these four properties count as user edits; a new EventSourceId marks the editor
            // dirty only indirectly, when it clears a selection that was set.
            if (!e.WasRaisedForProperty(nameof(SelectedProcessProperty),
                                        nameof(EffectiveDate),
                                        nameof(Description),
                                        nameof(ExecutionPriority)))
            {
                return;
            }

            // CanExecuteOkCommand reads these values, so the command's enabled state is re-queried
            // after each change.
            OkButtonCommand.RaiseCanExecuteChanged();
            MarkDirty();
        }
        
        private void RegisterPropertyChangedEvent ()
        {
            PropertyChanged += PropertyChangedEventHandler;
        }

        private void UnregisterPropertyChangedEvent ()
        {
            PropertyChanged -= PropertyChangedEventHandler;
        }
    }
}
