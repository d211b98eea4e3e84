/*
 * Edits an event lookup process node: the node's source, target variable, criteria, sort criteria,
 * result type and maximum results are copied into editable properties, and UpdateNode writes them
 * back. The source type is always an event detail, wrapped in a list when ResultType is Array, and
 * LookupMemberProviderTypeDefinition hands that type to the base lookup editor. Changing Source
 * empties and re-pads the criteria and sort rows and rechecks the add commands. After
 * initialization a PropertyChanged handler rechecks OK and marks the editor dirty, and
 * AutoCleanupAction pairs its subscription with its removal.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Renravel.UI.Common;
using Renravel.UI.Common.UserControls;
using Prism.Regions;

namespace Renravel.UI.View.ProcessEditor.EventLookup
{
    /// <summary>
    /// Structure for EventLookupNodeEditorViewModel that holds
    /// Source Node and Variables defined in the Node.
    /// </summary>
    public class EventLookupNodeEditorViewModel : LookupNodeEditorViewModel<IEventLookupNodeEditorView>, IEventLookupNodeEditorViewModel
    {
        /// <summary>
        /// Raw source text as typed; it is parsed into an expression only when UpdateNode runs.
        /// </summary>
        private string _source;

        /// <inheritdoc />
        public override bool IsAddSortDataAvailable
        {
            get
            {
                // SourceTypeDefinition never returns null here, so in practice this is true only
                // while no criterion or sort row is open for editing.
                return SourceTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
            }
        }

        /// <inheritdoc />
        public override bool IsAddCriteriaAvailable
        {
            get
            {
                // Same condition as IsAddSortDataAvailable, so a criterion row and a sort row
                // cannot both be open at once.
                return SourceTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
            }
        }

        /// <inheritdoc />
        public new EventLookupNode SourceNode
        {
            get
            {
                return (EventLookupNode)base.SourceNode;
            }
            set
            {
                // PropertyChanging is raised before the equality check, so assigning the same node
                // raises PropertyChanging but no PropertyChanged.
                OnPropertyChanging();
                if (Equals(SourceNode, value))
                {
                    return;
                }
                base.SourceNode = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                // Ordinal comparison: changing only the letter case, e.g. "a" to "A", counts as a
                // new source and clears the criteria.
                if (string.Equals(_source, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging();
                _source = value;
                OnPropertyChanged();

                // Clear out the Criteria because we are changing the Source data so the criteria name don't make sense anymore
                CriteriaCollection.Clear();
                // Sort rows are cleared too, since their properties were picked against the old
                // source; both collections are then padded again.
                SortDataCollection.Clear();
                PadCriteriaCollection();
                PadSortDataCollection();

                // SourceTypeDefinition has no setter, so its change is announced by hand; the
                // three commands then recheck against the emptied collections.
                OnPropertyChanged(nameof(SourceTypeDefinition));
                AddCriteriaButtonCommand.RaiseCanExecuteChanged();
                AddSortButtonCommand.RaiseCanExecuteChanged();
                AddUpdateDataCommand.RaiseCanExecuteChanged();
            }
        }

        /// <inheritdoc />
        public ITypeDefinition SourceTypeDefinition
        {
            get
            {
                // A list lookup is given a list of event details, as the node types its result.
                // Every other result type gets a single event detail.
                if (ResultType == ResultType.Array)
                {
                    return new ListTypeDefinition(new EventDetailTypeDefinition());
                }
                return new EventDetailTypeDefinition();
                    
            }
        }

        /// <inheritdoc />
        public ObservableCollection<IVariableDefinition> SourceTypeVariables
        {
            get
            {
                // Variables come from InnerTypeDefinition, not from SourceTypeDefinition itself;
                // each read converts them again, and an inner type that is not a member container
                // yields null rather than an empty collection.
                var variableContainer = SourceTypeDefinition.InnerTypeDefinition as ITypeMemberContainer;

                if (variableContainer != null)
                {
                    return variableContainer.Variables.ToObservable();
                }
                return null;
            }
        }

        /// <inheritdoc />
        protected override ITypeDefinition LookupMemberProviderTypeDefinition
        {
            get
            {
                // Points the base lookup editor's member lookups at SourceTypeDefinition, so they
                // follow ResultType.
                return SourceTypeDefinition;
            }
        }

        /// <inheritdoc />
        public EventLookupNodeEditorViewModel(IEventLookupNodeEditorView view) : base(view)
        {
            Title = "Event Lookup";
        }

        /// <inheritdoc />
        protected override void InitializeNodeEditorViewModel()
        {
            // Writing _source directly skips the Source setter, whose clearing and command refresh
            // would run before the criteria are loaded.
            if (SourceNode.Source != null)
            {
                _source = Convert.ToString(SourceNode.Source);
                OnPropertyChanged(nameof(SourceTypeDefinition));
            }

            if (!SourceNode.TargetVariable.IsNullOrEmpty())
            {
                TargetVariable = Convert.ToString(SourceNode.TargetVariable);
            }

            InitializeCriteria();

            InitializeSortCriteria();

            IsSortCriteriaDynamic = SourceNode.IsSortCriteriaDynamic;

            // ResultType is assigned after the criteria and sort rows are loaded; from here on
            // SourceTypeDefinition yields a list type when it is Array.
            ResultType = SourceNode.ResultType;

            ResultTypeDescriptions = EnumDescription.RetrieveEnumDescriptions<ResultType>().ToObservable();

            // Kept as text for editing; Convert.ToString turns a null node value into an empty
            // string, and UpdateNode parses it back with DiagramContext.ParseExpression.
            MaximumResults = Convert.ToString(SourceNode.MaximumResults);

            // Add custom handling for this Editor
            AutoCleanupAction(() =>
            {
                // Attached only at the end of initialization, so the assignments above do not mark
                // the editor dirty.
                PropertyChanged += HandlePropertyChanged;
            }, () =>
            {
                PropertyChanged -= HandlePropertyChanged;
            });
        }

        /// <inheritdoc />
        protected override void UpdateNode()
        {
            // An empty or whitespace Source is stored as a null expression and is not parsed.
            SourceNode.Source = RetrieveSourceExpressionFromInputString();
            SourceNode.ResultType = ResultType;
            SourceNode.RegisterTargetVariableFromName(TargetVariable);
            SourceNode.MaximumResults = DiagramContext.ParseExpression(MaximumResults);
            SourceNode.IsSortCriteriaDynamic = IsSortCriteriaDynamic;
            SourceNode.CriteriaCollection = RetrieveUpdatedCriteria();
            SourceNode.SortCriteriaCollection = RetrieveUpdatedSortCriteria();
        }

        /// <inheritdoc />
        protected override bool CanExecuteAddSortButtonCommand()
        {
            return SourceTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
        }

        /// <inheritdoc />
        protected override bool CanExecuteAddUpdateCommand()
        {
            // Checked in order: an open criterion row needs a valid expression; an open sort row
            // needs a property, plus an order expression when sorting is dynamic, so a dynamic row
            // with only a property returns false; otherwise a target variable name is required.
            if (IsCurrentCriteriaAvailable)
            {
                return CurrentCriteria.IsValidExpression();
            }
            if (IsCurrentSortDataAvailable)
            {
                return CurrentSortData.Property != null && (!IsSortCriteriaDynamic || CurrentSortData.DynamicOrderExpression != null);   
            }
            if (string.IsNullOrWhiteSpace(TargetVariable) || SourceTypeDefinition == null)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        protected override bool CanExecuteAddCriteriaButtonCommand()
        {
            return SourceTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
        }

        private void InitializeSortCriteria()
        {
            SortDataCollection = new ObservableCollection<SortData>();
            // Each serialized sort criterion becomes one SortData row, and padding runs even when
            // the node has none.
            if (!SourceNode.SortCriteriaCollection.IsNullOrEmpty())
            {
                var serializedSortCriterias = SourceNode.SortCriteriaCollection.ToList();
                if (!serializedSortCriterias.IsNullOrEmpty())
                {
                    foreach (var serializedSortCriteria in serializedSortCriterias)
                    {
                        SortDataCollection.Add(CreateSortData(serializedSortCriteria));
                    }
                }
            }

            PadSortDataCollection();
        }

        private IExpression RetrieveSourceExpressionFromInputString()
        {
            if (!string.IsNullOrWhiteSpace(Source))
            {
                // Parsed against the variables of the node's own diagram context and the current
                // operating context, so the source text can refer to diagram variables.
                return ExpressionParser.Current.Parse(Source, SourceNode.DiagramContext.VariableDefinitions, OperatingContext);
            }
            return null;
        }

        private void HandlePropertyChanged(object o, PropertyChangedEventArgs s)
        {
            // Only edits to these five properties recheck OK and mark the editor dirty; changes
            // inside the criteria and sort collections are not handled here.
            if (!s.WasRaisedForProperty(PropertyUtil.GetNameFor<EventLookupNodeEditorViewModel>(this, viewModel => viewModel.TargetVariable),
                PropertyUtil.GetNameFor<EventLookupNodeEditorViewModel>(this, viewModel => viewModel.Source),
                PropertyUtil.GetNameFor<EventLookupNodeEditorViewModel>(this, viewModel => viewModel.ResultType),
                PropertyUtil.GetNameFor<EventLookupNodeEditorViewModel>(this, viewModel => viewModel.MaximumResults),
                PropertyUtil.GetNameFor<EventLookupNodeEditorViewModel>(this, viewModel => viewModel.Description)))
            {
                return;
            }
            OkButtonCommand.RaiseCanExecuteChanged();
            MarkDirty();
        }
    }
}
