/*
 * Edits a list lookup node from a source expression typed as text. The text is parsed through
 * DiagramContext each time the item type is read. When the parsed expression is a list, its inner
 * item type decides whether criteria and sort entries may be added and which member variables are
 * offered. InitializeNodeEditorViewModel loads the node's values into the view model and
 * subscribes a change handler that marks the editor dirty. UpdateNode writes the edited values
 * back onto the node. Setting Source clears and re-pads the criteria and sort collections and
 * re-evaluates the add and update commands.
 */
using Renravel.Build;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The ListLookupNodeEditorViewModel ViewModel Class.
    /// </summary>
    public class ListLookupNodeEditorViewModel : LookupNodeEditorViewModel<IListLookupNodeEditorView>, IListLookupNodeEditorViewModel
    {
        #region Member Variables

        /// <summary>
        /// Raw source text. Only the Source setter clears the criteria and sort collections;
        /// writing this field directly does not.
        /// </summary>
        private string source;

        #endregion Member Variables

        #region IListLookupNodeEditorViewModel Interface Implementation

        /// <summary>
        /// Gets whether the AddSortData Command is available.
        /// </summary>
        public override bool IsAddSortDataAvailable => SourceListItemTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;

        /// <summary>
        /// Gets whether the AddCriteria Command is available.
        /// </summary>
        public override bool IsAddCriteriaAvailable => SourceListItemTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;

        /// <summary>
        /// Gets or sets the IListLookupNode SourceNode.
        /// </summary>
        public ListLookupNode SourceNode 
        {
            // The base class stores the node under a broader type. The explicit cast throws if it
            // holds a node of another type.
            get => (ListLookupNode)base.SourceNode; 
            set
            {
                OnPropertyChanging();
                if (Equals(SourceNode, value))
                {
                    return;
                }

                // The node is stored only in the base class, so both this property and
                // base.SourceNode read the same instance.
                base.SourceNode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the source value.
        /// </summary>
        public string Source { get => source; set { if (string.Equals(source, value, StringComparison.Ordinal)) { return; } OnPropertyChanging(nameof(SourceListItemTypeDefinition)); OnPropertyChanging(nameof(IsAddSortDataAvailable)); OnPropertyChanging(nameof(IsAddCriteriaAvailable)); OnPropertyChanging(nameof(SourceListItemVariables)); OnPropertyChanging(nameof(LookupMemberProviderTypeDefinition)); OnPropertyChanging(); source = value; OnPropertyChanged(nameof(IsAddSortDataAvailable)); OnPropertyChanged(nameof(IsAddCriteriaAvailable)); OnPropertyChanged(nameof(SourceListItemVariables)); OnPropertyChanged(nameof(LookupMemberProviderTypeDefinition)); OnPropertyChanged(); CriteriaCollection.Clear(); SortDataCollection.Clear(); PadCriteriaCollection(); PadSortDataCollection(); OnPropertyChanged(nameof(SourceListItemTypeDefinition)); AddCriteriaButtonCommand.RaiseCanExecuteChanged(); AddSortButtonCommand.RaiseCanExecuteChanged(); AddUpdateDataCommand.RaiseCanExecuteChanged(); } }

        /// <summary>
        /// Gets the source list item type available.
        /// </summary>
        public ITypeDefinition SourceListItemTypeDefinition 
        {
            get
            {
                var sourceExpression = RetrieveSource();
                // For example, a source whose data type is a list of customers yields the customer
                // type. A blank source, a source with no data type or a non-list source yields
                // null, which disables adding criteria and sort entries.
                if (sourceExpression?.DataType != null && sourceExpression.DataType.IsList())
                { 
                    return sourceExpression.DataType.InnerTypeDefinition; 
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the source list item variables available.
        /// </summary>
        public IEnumerable<IVariableDefinition> SourceListItemVariables { get => SourceListItemTypeDefinition is ITypeMemberContainer typeContainer ? typeContainer.Variables : null; }

        /// <summary>
        /// Gets the type definition of a type that can be a source of data
        /// to be looked up.
        /// </summary>
        protected override ITypeDefinition LookupMemberProviderTypeDefinition => SourceListItemTypeDefinition;

        #endregion IListLookupNodeEditorViewModel Interface Implementation

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ListLookupNodeEditorViewModel"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        public ListLookupNodeEditorViewModel(IListLookupNodeEditorView view) : base(view) => Title = "List Lookup";

        #endregion Constructor

        #region Overrides

        /// <summary>
        /// Initializes the node editor view model.
        /// </summary>
        protected override void InitializeNodeEditorViewModel()
        {
            if (SourceNode.Source != null)
            {
                // Writes the field rather than the Source property, so the setter does not clear
                // the collections that InitializeCriteria and InitializeSortData are about to
                // fill.
                source = Convert.ToString(SourceNode.Source);
                OnPropertyChanged(nameof(SourceListItemTypeDefinition));
            }

            // An empty node value leaves the view model's current TargetVariable unchanged.
            if (!SourceNode.TargetVariable.IsNullOrEmpty()) { TargetVariable = Convert.ToString(SourceNode.TargetVariable); }
            InitializeCriteria();
            InitializeSortData();
            IsSortCriteriaDynamic = SourceNode.IsSortCriteriaDynamic;
            ResultType = SourceNode.ResultType;
            ResultTypeDescriptions = EnumDescription.RetrieveEnumDescriptions<ResultType>().ToObservable();
            // Shown as text for editing. Convert.ToString turns a null value into an empty string,
            // and UpdateNode parses the text back into an expression.
            MaximumResults = Convert.ToString(SourceNode.MaximumResults);
            // Pairs the subscription with its matching unsubscription, so the handler can be
            // removed when the view model is cleaned up.
            AutoCleanupAction(() => PropertyChanged += HandlePropertyChanged, () => PropertyChanged -= HandlePropertyChanged);
        }

        /// <summary>
        /// Updates the node from the ViewModel data.
        /// </summary>
        protected override void UpdateNode()
        {
            // The stored text is parsed again here, so a blank source is written to the node as
            // null.
            SourceNode.Source = RetrieveSource();
            SourceNode.ResultType = ResultType;
            SourceNode.RegisterTargetVariableFromName(TargetVariable);
            SourceNode.MaximumResults = DiagramContext.ParseExpression(MaximumResults);
            SourceNode.IsSortCriteriaDynamic = IsSortCriteriaDynamic;
            SourceNode.CriteriaCollection = RetrieveUpdatedCriteria();
            SourceNode.SortCriteriaCollection = RetrieveUpdatedSortCriteria();
        }

        /// <summary>
        /// Returns whether the AddSortButtonCommand is executable.
        /// </summary>
        protected override bool CanExecuteAddSortButtonCommand() => SourceListItemTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;

        /// <summary>
        /// Returns whether the AddUpdateCommand is executable.
        /// </summary>
        protected override bool CanExecuteAddUpdateCommand()
        {
            // An open criteria editor is checked first, then an open sort editor. Only when
            // neither is open are the node-level fields validated.
            if (IsCurrentCriteriaAvailable)
            {
                return CurrentCriteria.IsValidExpression();
            }
            else if (IsCurrentSortDataAvailable)
            {
                // A sort entry needs a property. When sorting is dynamic, it also needs a dynamic
                // order expression.
                return CurrentSortData.Property != null && (!IsSortCriteriaDynamic || CurrentSortData.DynamicOrderExpression != null);
            }

            // For example, a target named "result" with a source that is not a list still returns
            // false, because the item type is null.
            if (string.IsNullOrWhiteSpace(TargetVariable) || SourceListItemTypeDefinition == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whether the AddCriteriaButtonCommand is executable.
        /// </summary>
        protected override bool CanExecuteAddCriteriaButtonCommand() => SourceListItemTypeDefinition != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;

        #endregion Overrides

        #region Private Methods

        private void InitializeSortData()
        {
            SortDataCollection = new ObservableCollection<SortData>();
            if (!SourceNode.SortCriteriaCollection.IsNullOrEmpty())
            {
                // Materialises the node's sort criteria once before each entry is converted
                // through CreateSortData.
                var sortCriteriaList = SourceNode.SortCriteriaCollection.ToList();
                if (!sortCriteriaList.IsNullOrEmpty())
                {
                    foreach (var sortCriteria in sortCriteriaList)
                    {
                        SortDataCollection.Add(CreateSortData(sortCriteria));
                    }
                }
            }

            // Padding runs even when the node has no sort criteria, so the collection ends up in
            // its padded form either way.
            PadSortDataCollection();
        }

        private IExpression RetrieveSource() => !string.IsNullOrWhiteSpace(Source) ? DiagramContext.ParseExpression(Source) : null;

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these five properties re-evaluate the OK command and mark the editor dirty.
            // Changes to any other property of this view model are ignored here.
            if ((e).WasRaisedForProperty(nameof(TargetVariable), nameof(Source), nameof(ResultType), nameof(MaximumResults), nameof(Description)))
            {
                OkButtonCommand.RaiseCanExecuteChanged();
                MarkDirty();
            }
        }

        #endregion Private Methods
    }
}
