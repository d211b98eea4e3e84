/*
 * Edits a schedule-event process node. Text typed as the event source is parsed into an
 * expression, and the entity type of that expression supplies a list of event process properties.
 * Choosing one of those properties lists the input variables of its process so they can be
 * assigned. InitializeNodeEditorViewModel loads the node's saved values, and UpdateNode parses the
 * edited strings back onto the node. The ProcessProperties and InputVariables collections are
 * created once and then refilled in place, and edits mark the editor dirty and re-check whether OK
 * is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
    public class ScheduleEventNodeEditorViewModel : ProcessNodeViewModelBase, IScheduleEventNodeEditorViewModel
    {
        private string eventSourceId;
        private ProcessEntityDefinitionProperty selectedProcessProperty;
        private IExpression eventSourceVariable;
        private ObservableCollection<ProcessEntityDefinitionProperty> processProperties;
        private string effectiveDate;
        private string userVariable;
        private ObservableCollection<VariableAssignmentData> inputVariables;
        private bool isExpanded;

        public new ScheduleEventNode SourceNode
        {
            get => (ScheduleEventNode) base.SourceNode;
            set
            {
                // The changing notification is raised before the equality check, so it fires even
                // when the assignment turns out to be a no-op.
                OnPropertyChanging(nameof(SourceNode));

                if (Equals(SourceNode, value))
                {
                    return;
                }

                base.SourceNode = value;

                OnPropertyChanged();
            }
        }

        public string EventSourceId
        {
            get => eventSourceId;
            set
            {
                if (string.Equals(eventSourceId, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(EventSourceId));
                eventSourceId = value;
                OnPropertyChanged();
                // Each new id is parsed and the property list is rebuilt from the parsed type. The
                // selection is then cleared, which also empties the input variables when a
                // property had been selected.
                EventSourceVariable = DiagramContext.ParseExpression(EventSourceId);
                RefreshProcessProperties();
                SelectedProcessProperty = null;
            }
        }

        public IExpression EventSourceVariable
        {
            get => eventSourceVariable;
            set
            {
                if (Equals(eventSourceVariable, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(EventSourceVariable));
                eventSourceVariable = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties
        {
            get => processProperties;
            private set
            {
                // This setter is private and is only called by the constructor; later refreshes
                // refill the same instance so existing bindings stay attached.
                OnPropertyChanging(nameof(ProcessProperties));

                if (Equals(ProcessProperties, value))
                {
                    return;
                }

                processProperties = value;
                OnPropertyChanged();
            }
        }

        public ProcessEntityDefinitionProperty SelectedProcessProperty
        {
            get => selectedProcessProperty;
            set
            {
                if (Equals(selectedProcessProperty, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(SelectedProcessProperty));
                selectedProcessProperty = value;
                OnPropertyChanged();
                RefreshAvailableInputVariables();
            }
        }

        public string EffectiveDate
        {
            get => effectiveDate;
            set
            {
                if (string.Equals(effectiveDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(EffectiveDate));
                effectiveDate = value;
                OnPropertyChanged();
            }
        }

        public string UserVariable
        {
            get => userVariable;
            set
            {
                if (string.Equals(userVariable, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(UserVariable));
                userVariable = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<VariableAssignmentData> InputVariables
        {
            get => inputVariables;
            private set
            {
                // AreInputVariablesAvailable is derived from InputVariables, so its notifications
                // are raised together with those of InputVariables.
                OnPropertyChanging(nameof(AreInputVariablesAvailable));
                OnPropertyChanging(nameof(InputVariables));

                if (Equals(InputVariables, value))
                {
                    return;
                }

                inputVariables = value;
                OnPropertyChanged(nameof(AreInputVariablesAvailable));
                OnPropertyChanged();
            }
        }

        public bool IsExpanded
        {
            get => isExpanded;
            private set
            {
                if (isExpanded == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsExpanded));
                isExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is true when the collection holds at least one assignment row.
        /// </summary>
        public bool AreInputVariablesAvailable => !InputVariables.IsNullOrEmpty();

        public ScheduleEventNodeEditorViewModel(IScheduleEventNodeEditorView view)
            : base(view)
        {
            Title = "Schedule Event";
            // The collections are created here so the refresh methods can Clear and AddRange
            // without null checks.
            InputVariables = new ObservableCollection<VariableAssignmentData>();
            ProcessProperties = new ObservableCollection<ProcessEntityDefinitionProperty>();
        }

        protected override void InitializeNodeEditorViewModel()
        {
            // eventSourceId and selectedProcessProperty are written to their fields directly.
            // Going through the EventSourceId setter would reparse the text and clear the saved
            // process property.
            EventSourceVariable = SourceNode.EventSourceVariable;
            eventSourceId = Convert.ToString(SourceNode.EventSourceVariable);
            selectedProcessProperty = SourceNode.ProcessProperty;

            // When the node has no effective date the field stays null, so CanExecuteOkCommand
            // returns false until one is entered.
            if (SourceNode.EffectiveDate != null)
            {
                EffectiveDate = Convert.ToString(SourceNode.EffectiveDate);
            }

            UserVariable = Convert.ToString(SourceNode.UserVariable);

            RefreshProcessProperties();
            // The saved assignments are passed in so that matching rows are pre-filled with their
            // existing expressions.
            RefreshAvailableInputVariables(SourceNode.InputVariableAssignments);

            // The handler is attached only after loading, so the initial assignments above neither
            // mark the editor dirty nor re-check the OK command.
            AutoCleanupAction(
                () => PropertyChanged += WhenOwnPropertyChanged,
                () => PropertyChanged -= WhenOwnPropertyChanged
            );
        }

        protected override void UpdateNode()
        {
            // String fields are converted back into expressions with
            // DiagramContext.ParseExpression. EventSourceVariable is already parsed and is copied
            // as is.
            SourceNode.EventSourceVariable = EventSourceVariable;
            SourceNode.ProcessProperty = SelectedProcessProperty;
            SourceNode.EffectiveDate = DiagramContext.ParseExpression(EffectiveDate);
            SourceNode.UserVariable = DiagramContext.ParseExpression(UserVariable);

            // A new dictionary replaces the node's assignments on every update. Dictionary.Add
            // throws if two rows share the same Variable.
            var inputVariableAssignments = new Dictionary<IVariableDefinition, IExpression>();

            if (InputVariables != null)
            {
                foreach (var inputVariable in InputVariables)
                {
                    var expression = DiagramContext.ParseExpression(inputVariable.Value);
                    inputVariableAssignments.Add(inputVariable.Variable, expression);
                }
            }
            SourceNode.InputVariableAssignments = inputVariableAssignments;
        }

        protected override bool CanExecuteOkCommand()
        {
            // UserVariable and the input variable values are optional. Only a parsed source, a
            // non-empty property list, a selection and a non-blank effective date are required.
            return EventSourceVariable != null
                && !ProcessProperties.IsNullOrEmpty()
                && SelectedProcessProperty != null
                && !string.IsNullOrWhiteSpace(EffectiveDate);
        }

        /// <summary>
        /// This builds one row per input variable of the selected property's process, ordered by
        /// VariableId. Saved expressions are matched by MemberName rather than by definition
        /// reference. When called from the SelectedProcessProperty setter no dictionary is passed,
        /// so every value starts as null.
        /// </summary>
        private void RefreshAvailableInputVariables(IDictionary<IVariableDefinition, IExpression> expressions = null)
        {
            var inputVariables = new List<VariableAssignmentData>();

            if (SelectedProcessProperty != null)
            {
                var availableInputVariables = SelectedProcessProperty.ProcessDefinition.RetrieveInputVariables();

                if (availableInputVariables != null)
                {
                    foreach (var availableVariable in availableInputVariables.OrderBy(variable => variable.VariableId))
                    {
                        string assignedExpression = null;

                        if (!expressions.IsNullOrEmpty())
                        {
                            var existingExpression = expressions.FirstOrDefault(keyValuePair =>
                                keyValuePair.Key.MemberName == availableVariable.MemberName);

                            // FirstOrDefault returns a default pair with a null key when nothing
                            // matches. For example, saved {amount: 5} with an available variable
                            // named amount yields "5", while an unmatched name leaves the value
                            // null.
                            if (!existingExpression.Equals(default(KeyValuePair<IVariableDefinition, IExpression>)))
                            {
                                assignedExpression = Convert.ToString(existingExpression.Value);
                            }
                        }

                        var variableAssignmentData = new VariableAssignmentData(availableVariable, assignedExpression);

                        // Editing any row's value marks the editor dirty, but it does not re-check
                        // the OK command.
                        AutoCleanupAction(
                            () => variableAssignmentData.PropertyChanged += WhenInputVariablePropertyChanged,
                            () => variableAssignmentData.PropertyChanged -= WhenInputVariablePropertyChanged
                        );
                        inputVariables.Add(variableAssignmentData);
                    }
                    // This is the only place IsExpanded is set, and it is only ever set to true.
                    IsExpanded = true;
                }
            }

            // When no property is selected or the process reports no input variables, the
            // collection ends up empty.
            InputVariables.Clear();
            InputVariables.AddRange(inputVariables);
        }

        private void WhenInputVariablePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            MarkDirty();
        }

        private void RefreshProcessProperties()
        {
            var processProperties = new List<ProcessEntityDefinitionProperty>();

            // Only an entity-typed source with an IEntityDefinition model yields properties, one
            // per event of that entity. Any other source leaves the list empty.
            if (EventSourceVariable?.DataType != null && EventSourceVariable.DataType.IsEntity())
            {
                var entityDefinition = EventSourceVariable.DataType.ModelDefinition as IEntityDefinition;
                if (entityDefinition != null)
                {
                    processProperties = entityDefinition.Events.Select(currentEvent => currentEvent.ProcessProperty).ToList();
                }
            }
            ProcessProperties.Clear();
            ProcessProperties.AddRange(processProperties);
        }

        private void WhenOwnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // EventSourceId is not listed here. Editing it clears SelectedProcessProperty, which
            // raises a listed change only when a property was selected.
            if (eventArgs.WasRaisedForProperty(nameof(SelectedProcessProperty),
                                               nameof(EffectiveDate),
                                               nameof(Description),
                                               nameof(UserVariable)))
            {
                OkButtonCommand.RaiseCanExecuteChanged();
                MarkDirty();
            }
        }
    }
}
