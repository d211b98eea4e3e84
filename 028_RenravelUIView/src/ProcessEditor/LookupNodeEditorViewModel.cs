/*
 * Abstract view-model base for editing a lookup process node's filter criteria, sort order, result
 * type and target variable. Criteria and sort rows live in observable collections that are padded
 * with placeholder rows up to three entries. One row at a time is edited through CurrentCriteria
 * or CurrentSortData, and the matching Original property holds the real row being edited, or null
 * when a new row is being added. Changing either Current property re-raises can-execute on every
 * command, so list editing is locked while a row is open. RetrieveUpdatedCriteria and
 * RetrieveUpdatedSortCriteria turn the non-placeholder rows back into model expressions.
 */
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Derived types supply LookupMemberProviderTypeDefinition, which resolves sort properties and
	/// criteria members, and the three abstract enablement checks for the add and add/update
	/// commands.
	/// </summary>
	public abstract class LookupNodeEditorViewModel<TView> : ProcessNodeViewModelBase, IVariableOriginatorNodeEditorViewModel where TView : class, IView
	{
		#region Constructor

		protected LookupNodeEditorViewModel(TView view) : base(view)
		{
			// Fills SortOrderTypes before anything binds to it; _isSortCriteriaDynamic still has
			// its default of false here, so the list starts as Ascending and Descending.
			ConfigureSortOrderTypesSources();
		}

		#endregion Constructor

		#region Sort
		#region Methods

		/// <summary>
		/// Converts a model sort criterion into an editable row by taking the text form of its
		/// member expression and dynamic order expression through Convert.ToString;
		/// CreateSortCriteria performs the reverse step.
		/// </summary>
		public SortData CreateSortData(SortCriteria sortCriteria)
		{
			string property = Convert.ToString(sortCriteria.PropertyName);
			string dynamicOrderExpression = Convert.ToString(sortCriteria.DynamicOrderExpression);
			return new SortData(sortCriteria.SortOrderType, property) { DynamicOrderExpression = dynamicOrderExpression };
		}

		/// <summary>
		/// Rebuilds the model criterion from the row's text: the property name is resolved against
		/// LookupMemberProviderTypeDefinition, and the dynamic expression is parsed by
		/// DiagramContext.
		/// </summary>
		public SortCriteria CreateSortCriteria(SortData sortData)
		{
			string property = sortData.Property;
			SortOrderType sortOrderType = sortData.SortOrderType;
			string dynamicOrderExpression = sortData.DynamicOrderExpression;

			var sortCriteria = new SortCriteria();

			sortCriteria.PropertyName = MemberAccessExpression.CreateFromTypeMember(LookupMemberProviderTypeDefinition, property);
			sortCriteria.SortOrderType = sortOrderType;
			sortCriteria.DynamicOrderExpression = DiagramContext.ParseExpression(dynamicOrderExpression);

			return sortCriteria;
		}

		/// <summary>
		/// Removes every placeholder first and then tops the list back up, so placeholders always
		/// sit after the real rows. For example, one real row gets two placeholders, while four
		/// real rows get none.
		/// </summary>
		protected void PadCriteriaCollection()
		{
			CriteriaCollection.RemoveWhere(critera => critera.IsPlaceHolderEntry);

			if (CriteriaCollection.Count < 3)
			{
				for (int i = CriteriaCollection.Count; i < 3; i++)
				{
					CriteriaCollection.Add(new BooleanConditionData() { IsPlaceHolderEntry = true });
				}
			}
		}

		/// <summary>
		/// Returns an empty list rather than null when there are no criteria; placeholder rows are
		/// skipped, and each remaining row is built into a lookup BooleanExpression.
		/// </summary>
		protected IEnumerable<BooleanExpression> RetrieveUpdatedCriteria()
		{
			var result = new List<BooleanExpression>();

			if (CriteriaCollection.IsNullOrEmpty() == false)
			{
				result.AddRange(CriteriaCollection.Where(currentCriteriaData => !currentCriteriaData.IsPlaceHolderEntry).Select(o => BooleanExpression.CreateForLookup(o, DiagramContext, LookupMemberProviderTypeDefinition)));
			}

			return result;
		}

		/// <summary>
		/// Same pattern as RetrieveUpdatedCriteria: placeholders are skipped, each real row goes
		/// through CreateSortCriteria, and an empty list comes back when the collection is null or
		/// empty.
		/// </summary>
		protected IEnumerable<SortCriteria> RetrieveUpdatedSortCriteria()
		{
			var result = new List<SortCriteria>();

			if (SortDataCollection.IsNullOrEmpty() == false)
			{
				result.AddRange(SortDataCollection.Where(sortData => !sortData.IsPlaceHolderEntry).Select(CreateSortCriteria));
			}

			return result;
		}

		/// <summary>
		/// A null OriginalSortData together with a new CurrentSortData puts the editor into add
		/// mode. The default order type matches the options ConfigureSortOrderTypesSources offers
		/// for the current dynamic setting.
		/// </summary>
		protected void ExecuteAddSortButtonCommand()
		{
			OriginalSortData = null;
			CurrentSortData = new SortData() { SortOrderType = IsSortCriteriaDynamic ? SortOrderType.Dynamic : SortOrderType.Ascending };
		}

		/// <summary>
		/// Edits are made on a clone so that cancelling leaves the listed row untouched; the real
		/// row is kept in OriginalSortData so ExecuteAddUpdateCommand can copy the changes back.
		/// </summary>
		protected void ExecuteEditSortCommand(SortData currentSortData)
		{
			CurrentSortData = (SortData)currentSortData.Clone();
			OriginalSortData = currentSortData;
		}

		/// <summary>
		/// Criteria are checked before sort data in both edit and add mode. When neither mode
		/// applies, no row is open, and the command instead commits the node's changes through
		/// CommitChanges.
		/// </summary>
		protected void ExecuteAddUpdateCommand()
		{
			if (IsEditMode)
			{
				if (IsCurrentCriteriaAvailable)
				{
					OriginalCriteria.UpdateFrom(CurrentCriteria);
				}
				else if (IsCurrentSortDataAvailable)
				{
					OriginalSortData?.UpdateFrom(CurrentSortData);
				}

				MarkDirty();
			}
			else if (IsAddMode)
			{
				if (IsCurrentCriteriaAvailable)
				{
					CriteriaCollection.Add(CurrentCriteria);
					// Re-padding after the add drops the trailing placeholders and adds them
					// again, so the new row lands before them.
					PadCriteriaCollection();
				}
				else if (IsCurrentSortDataAvailable)
				{
					SortDataCollection.Add(CurrentSortData);
					PadSortDataCollection();
				}

				MarkDirty();
			}
			else
			{
				CommitChanges();
			}

			// Clearing all four properties closes the row editor, which leaves IsAddMode and
			// IsEditMode false and re-enables the list commands through the setters.
			CurrentCriteria = null;
			CurrentSortData = null;
			OriginalCriteria = null;
			OriginalSortData = null;
		}

		/// <summary>
		/// Delete and edit stay disabled while a criteria or sort row is open in the editor; the
		/// result depends only on that editor state.
		/// </summary>
		protected bool CanExecuteDeleteSortCommand(SortData currentSortCriteria)
		{
			return IsCurrentCriteriaAvailable == false && IsCurrentSortDataAvailable == false;
		}

		/// <summary>
		/// Padding after removal keeps at least three visible entries; deleting one of three real
		/// rows, for example, leaves two rows plus one placeholder.
		/// </summary>
		protected void ExecuteDeleteSortCommand(SortData currentSortCriteria)
		{
			SortDataCollection.Remove(currentSortCriteria);
			MarkDirty();
			PadSortDataCollection();
		}

		protected bool CanExecuteEditSortCommand(SortData currentSortData)
		{
			return IsCurrentCriteriaAvailable == false && IsCurrentSortDataAvailable == false;
		}

		/// <summary>
		/// Same padding rule as PadCriteriaCollection, applied to sort rows with SortData
		/// placeholders.
		/// </summary>
		protected void PadSortDataCollection()
		{
			SortDataCollection.RemoveWhere(sortData => sortData.IsPlaceHolderEntry);

			if (SortDataCollection.Count < 3)
			{
				for (int i = SortDataCollection.Count; i < 3; i++)
				{
					SortDataCollection.Add(new SortData() { IsPlaceHolderEntry = true });
				}
			}
		}

		protected bool CanExecuteDeleteCriteriaCommand(BooleanConditionData currentCriteria)
		{
			return IsCurrentCriteriaAvailable == false && IsCurrentSortDataAvailable == false;
		}

		/// <summary>
		/// Mirrors ExecuteEditSortCommand: the editor works on a clone, and the listed row is held
		/// in OriginalCriteria until it is committed.
		/// </summary>
		protected void ExecuteEditCriteriaCommand(BooleanConditionData currentCriteria)
		{
			CurrentCriteria = (BooleanConditionData)currentCriteria.Clone();
			OriginalCriteria = currentCriteria;
		}

		#endregion Methods

		#region Overrides

		/// <summary>
		/// The cancel command has no can-execute check, so it stays enabled in every state; each
		/// other command is paired with its own check.
		/// </summary>
		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();

			CancelButtonCommand = new DelegateCommand(ExecuteCancelButtonCommand);
			EditCriteriaCommand = new DelegateCommand<BooleanConditionData>(ExecuteEditCriteriaCommand, CanExecuteEditCriteriaCommand);
			DeleteCriteriaCommand = new DelegateCommand<BooleanConditionData>(ExecuteDeleteCriteriaCommand, CanExecuteDeleteCriteriaCommand);
			AddCriteriaButtonCommand = new DelegateCommand(ExecuteAddCriteriaButtonCommand, CanExecuteAddCriteriaButtonCommand);
			AddUpdateDataCommand = new DelegateCommand(ExecuteAddUpdateCommand, CanExecuteAddUpdateCommand);
			DeleteSortCommand = new DelegateCommand<SortData>(ExecuteDeleteSortCommand, CanExecuteDeleteSortCommand);
			EditSortCommand = new DelegateCommand<SortData>(ExecuteEditSortCommand, CanExecuteEditSortCommand);
			AddSortButtonCommand = new DelegateCommand(ExecuteAddSortButtonCommand, CanExecuteAddSortButtonCommand);
		}

		/// <summary>
		/// A fresh condition with no original puts the editor into criteria add mode.
		/// </summary>
		protected void ExecuteAddCriteriaButtonCommand()
		{
			CurrentCriteria = new BooleanConditionData();
			OriginalCriteria = null;
		}

		/// <summary>
		/// Cancel works in levels: if a row is open, only the open criteria or sort row is dropped,
		/// and its clone is discarded; otherwise the whole node edit is discarded.
		/// </summary>
		protected void ExecuteCancelButtonCommand()
		{
			if (IsCurrentCriteriaAvailable)
			{
				CurrentCriteria = null;
				OriginalCriteria = null;
			}
			else if (IsCurrentSortDataAvailable)
			{
				CurrentSortData = null;
				OriginalSortData = null;
			}
			else
			{
				DiscardChanges();
			}
		}

		/// <summary>
		/// The removed row's place is refilled by PadCriteriaCollection whenever fewer than three
		/// rows remain.
		/// </summary>
		protected void ExecuteDeleteCriteriaCommand(BooleanConditionData currentCriteria)
		{
			CriteriaCollection.Remove(currentCriteria);
			MarkDirty();
			PadCriteriaCollection();
		}

		/// <summary>
		/// Assigns a new collection rather than clearing the old one, so bindings are notified
		/// through the setter; every expression on SourceNode becomes a row, and padding then
		/// follows.
		/// </summary>
		protected void InitializeCriteria()
		{
			CriteriaCollection = new ObservableCollection<BooleanConditionData>();

			if (SourceNode.CriteriaCollection.IsNullOrEmpty() == false)
			{
				foreach (BooleanExpression currentBooleanExpression in SourceNode.CriteriaCollection)
				{
					CriteriaCollection.Add(new BooleanConditionData(currentBooleanExpression));
				}
			}

			PadCriteriaCollection();
		}

		protected bool CanExecuteEditCriteriaCommand(BooleanConditionData currentCondition)
		{
			return IsCurrentCriteriaAvailable == false && IsCurrentSortDataAvailable == false;
		}

		#endregion Overrides

		#endregion Sort

		#region Filter Critera

		#region Properties

		// Abstract
		public abstract bool IsAddCriteriaAvailable { get; }

		/// <summary>
		/// Abstract flags that derived types compute; the CurrentCriteria setter announces changes
		/// to both of them.
		/// </summary>
		public abstract bool IsAddSortDataAvailable { get; }

		/// <summary>
		/// Type whose members are used to resolve sort property names and to build lookup criteria
		/// expressions.
		/// </summary>
		protected abstract ITypeDefinition LookupMemberProviderTypeDefinition { get; }

		#endregion Properties

		#region Commands

		// Abstract
		protected abstract bool CanExecuteAddUpdateCommand();

		protected abstract bool CanExecuteAddSortButtonCommand();

		protected abstract bool CanExecuteAddCriteriaButtonCommand();

		#endregion Commands

		#endregion Filter Critera

		#region Properties

		private DelegateCommand _addCriteriaButtonCommand;

		public DelegateCommand AddCriteriaButtonCommand
		{
			get { return _addCriteriaButtonCommand; }
			protected set
			{
				if (_addCriteriaButtonCommand == value)
					return;

				if (Equals(_addCriteriaButtonCommand, value))
					return;

				OnPropertyChanging();
				_addCriteriaButtonCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand<BooleanConditionData> _deleteCriteriaCommand;

		public DelegateCommand<BooleanConditionData> DeleteCriteriaCommand
		{
			get
			{
				return _deleteCriteriaCommand;
			}

			protected set
			{
				// PropertyChanging is raised before the equality check here, so it is raised even
				// when the same value is assigned and no PropertyChanged follows.
				OnPropertyChanging();
				if (Equals(DeleteCriteriaCommand, value))
					return;

				_deleteCriteriaCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand<BooleanConditionData> _editCriteriaCommand;

		public DelegateCommand<BooleanConditionData> EditCriteriaCommand
		{
			get { return _editCriteriaCommand; }
			protected set
			{
				OnPropertyChanging();
				if (Equals(EditCriteriaCommand, value))
					return;

				_editCriteriaCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand _addSortButtonCommand;

		public DelegateCommand AddSortButtonCommand
		{
			get { return _addSortButtonCommand; }
			protected set
			{
				if (_addSortButtonCommand == value)
					return;

				if (Equals(_addSortButtonCommand, value))
					return;

				OnPropertyChanging();
				_addSortButtonCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand<SortData> _deleteSortCommand;

		public DelegateCommand<SortData> DeleteSortCommand
		{
			get
			{
				return _deleteSortCommand;
			}

			protected set
			{
				OnPropertyChanging();
				if (Equals(DeleteSortCommand, value))
					return;

				_deleteSortCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand<SortData> _editSortCommand;

		public DelegateCommand<SortData> EditSortCommand
		{
			get { return _editSortCommand; }
			protected set
			{
				OnPropertyChanging();
				if (Equals(EditSortCommand, value))
					return;

				_editSortCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand _addUpdateDataCommand;

		public DelegateCommand AddUpdateDataCommand
		{
			get
			{
				return _addUpdateDataCommand;
			}

			protected set
			{
				if (_addUpdateDataCommand == value)
					return;

				if (Equals(_addUpdateDataCommand, value))
					return;

				OnPropertyChanging();
				_addUpdateDataCommand = value;
				OnPropertyChanged();
			}
		}

		private string _targetVariable;

		public string TargetVariable
		{
			get
			{
				return _targetVariable;
			}

			set
			{
				if (string.Equals(_targetVariable, value, StringComparison.Ordinal))
					return;

				if (string.Equals(_targetVariable, value, StringComparison.Ordinal))
					return;

				OnPropertyChanging();
				_targetVariable = value;
				OnPropertyChanged();

				// Add/update enablement is re-queried whenever the target variable text changes.
				AddUpdateDataCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Kept as raw text and reset to null by the ResultType setter whenever the result type is
		/// not SingleOrDefault.
		/// </summary>
		private string _maximumResults;

		public string MaximumResults
		{
			get
			{
				return _maximumResults;
			}

			set
			{
				if (string.Equals(_maximumResults, value, StringComparison.Ordinal))
					return;

				if (string.Equals(_maximumResults, value, StringComparison.Ordinal))
					return;

				OnPropertyChanging();
				_maximumResults = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// True only for ResultType.SingleOrDefault; for every other result type MaximumResults is
		/// cleared.
		/// </summary>
		public bool IsMaximumResultsAvailable => ResultType == ResultType.SingleOrDefault;

		private ResultType _resultType;

		public ResultType ResultType
		{
			get
			{
				return _resultType;
			}

			set
			{
				if (_resultType == value)
					return;

				if (_resultType == value)
					return;

				// Because IsMaximumResultsAvailable is computed from ResultType, its change is
				// announced together with ResultType's own.
				OnPropertyChanging(nameof(IsMaximumResultsAvailable));
				OnPropertyChanging();
				_resultType = value;
				OnPropertyChanged(nameof(IsMaximumResultsAvailable));
				OnPropertyChanged();

				// For example, switching from SingleOrDefault to another result type sets
				// MaximumResults to null and raises its change events.
				if (ResultType != ResultType.SingleOrDefault)
				{
					MaximumResults = null;
				}
			}
		}

		private ObservableCollection<EnumDescription> _resultTypeDescriptions;

		public ObservableCollection<EnumDescription> ResultTypeDescriptions
		{
			get { return _resultTypeDescriptions; }
			protected set
			{
				OnPropertyChanging();
				if (Equals(ResultTypeDescriptions, value))
					return;

				_resultTypeDescriptions = value;
				OnPropertyChanged();
			}
		}

		private ObservableCollection<BooleanConditionData> _criteriaCollection;

		public ObservableCollection<BooleanConditionData> CriteriaCollection
		{
			get { return _criteriaCollection; }
			set
			{
				OnPropertyChanging();
				if (Equals(CriteriaCollection, value))
					return;

				_criteriaCollection = value;
				OnPropertyChanged();
			}
		}

		private BooleanConditionData _originalCriteria;

		public BooleanConditionData OriginalCriteria
		{
			get
			{
				return _originalCriteria;
			}

			protected set
			{
				if (_originalCriteria == value)
				{
					return;
				}

				if (Equals(_originalCriteria, value))
				{
					return;
				}

				// IsAddMode and IsEditMode depend on the Original properties, so both are
				// announced here as well.
				OnPropertyChanging(nameof(IsAddMode));
				OnPropertyChanging(nameof(IsEditMode));
				OnPropertyChanging();

				_originalCriteria = value;

				OnPropertyChanged(nameof(IsAddMode));
				OnPropertyChanged(nameof(IsEditMode));
				OnPropertyChanged();
			}
		}

		public bool IsCurrentCriteriaAvailable => CurrentCriteria != null;

		private ObservableCollection<SortData> _sortDataCollection;

		public ObservableCollection<SortData> SortDataCollection
		{
			get { return _sortDataCollection; }
			set
			{
				OnPropertyChanging();
				if (Equals(SortDataCollection, value))
					return;

				_sortDataCollection = value;
				OnPropertyChanged();
			}
		}

		private bool _isSortCriteriaDynamic;

		/// <summary>
		/// Switching the sort kind rebuilds the order-type options and retypes any open row.
		/// Outside initialization, it also throws away every existing sort row, because those rows
		/// were written for the other kind.
		/// </summary>
		public bool IsSortCriteriaDynamic
		{
			get
			{
				return _isSortCriteriaDynamic;
			}

			set
			{
				if (_isSortCriteriaDynamic == value)
					return;

				if (_isSortCriteriaDynamic == value)
					return;

				OnPropertyChanging();
				_isSortCriteriaDynamic = value;
				OnPropertyChanged();

				ConfigureSortOrderTypesSources();

				// Any() also counts placeholders, so once the collection is padded, every toggle
				// clears and re-pads it and marks the node dirty, even when it held no real rows.
				if (IsInitializing == false && SortDataCollection.Any())
				{
					SortDataCollection.Clear();
					PadSortDataCollection();
					MarkDirty();
				}

				if (CurrentSortData != null)
				{
					CurrentSortData.SortOrderType = _isSortCriteriaDynamic ? SortOrderType.Dynamic : SortOrderType.Ascending;
				}
			}
		}

		private ObservableCollection<SortOrderType> _sortOrderTypes;

		public ObservableCollection<SortOrderType> SortOrderTypes => _sortOrderTypes ?? (_sortOrderTypes = new ObservableCollection<SortOrderType>());

		private SortData _currentSortData;

		/// <summary>
		/// Opening or closing a sort row changes which commands are allowed, so every command's
		/// can-execute state is re-raised after the change events.
		/// </summary>
		public SortData CurrentSortData
		{
			get
			{
				return _currentSortData;
			}

			protected set
			{
				if (_currentSortData == value)
				{
					return;
				}

				if (Equals(_currentSortData, value))
				{
					return;
				}

				OnPropertyChanging(nameof(IsCurrentSortDataAvailable));
				OnPropertyChanging(nameof(IsAddMode));
				OnPropertyChanging(nameof(IsEditMode));
				OnPropertyChanging();
				_currentSortData = value;

				OnPropertyChanged(nameof(IsCurrentSortDataAvailable));
				OnPropertyChanged(nameof(IsAddMode));
				OnPropertyChanged(nameof(IsEditMode));
				OnPropertyChanged();
				AddCriteriaButtonCommand.RaiseCanExecuteChanged();
				EditCriteriaCommand.RaiseCanExecuteChanged();
				DeleteCriteriaCommand.RaiseCanExecuteChanged();
				AddSortButtonCommand.RaiseCanExecuteChanged();
				EditSortCommand.RaiseCanExecuteChanged();
				DeleteSortCommand.RaiseCanExecuteChanged();
				AddUpdateDataCommand.RaiseCanExecuteChanged();

				if (CurrentSortData != null)
				{
					// The instance is copied into a local so that the detach action passed to
					// AutoCleanupAction unsubscribes this row, and not whatever CurrentSortData
					// holds later.
					SortData sortData = CurrentSortData;
					AutoCleanupAction(() => sortData.PropertyChanged += CurrentPropertyChanged, () => sortData.PropertyChanged -= CurrentPropertyChanged);
				}
			}
		}

		/// <summary>
		/// Any property edit on the open row marks the node dirty and lets the add/update check
		/// re-run against the new values.
		/// </summary>
		private void CurrentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			MarkDirty();
			AddUpdateDataCommand.RaiseCanExecuteChanged();
		}

		private SortData _originalSortData;

		public SortData OriginalSortData
		{
			get
			{
				return _originalSortData;
			}

			protected set
			{
				if (_originalSortData == value)
				{
					return;
				}

				if (Equals(_originalSortData, value))
				{
					return;
				}

				OnPropertyChanging(nameof(IsAddMode));
				OnPropertyChanging(nameof(IsEditMode));
				OnPropertyChanging();
				_originalSortData = value;
				OnPropertyChanged(nameof(IsAddMode));
				OnPropertyChanged(nameof(IsEditMode));
				OnPropertyChanged();
			}
		}

		public bool IsCurrentSortDataAvailable => CurrentSortData != null;

		/// <summary>
		/// For example, a current row with no original means add mode, and a current row with an
		/// original means edit mode. When no row is open, both modes are false.
		/// </summary>
		public bool IsAddMode => ((IsCurrentCriteriaAvailable && OriginalCriteria == null) || (IsCurrentSortDataAvailable && OriginalSortData == null));

		public bool IsEditMode => ((IsCurrentCriteriaAvailable && OriginalCriteria != null) || (IsCurrentSortDataAvailable && OriginalSortData != null));

		private bool _isCriteriaCollapsed;

		public bool IsCriteriaCollapsed
		{
			get
			{
				return _isCriteriaCollapsed;
			}

			set
			{
				if (_isCriteriaCollapsed == value)
					return;

				if (_isCriteriaCollapsed == value)
					return;

				OnPropertyChanging();
				_isCriteriaCollapsed = value;
				OnPropertyChanged();
			}
		}

		private BooleanConditionData _currentCriteria;

		public BooleanConditionData CurrentCriteria
		{
			get
			{
				return _currentCriteria;
			}

			// Unlike the sort setter, this one does no Equals check beyond reference equality, and
			// it also announces IsAddCriteriaAvailable and IsAddSortDataAvailable.
			protected set
			{
				if (_currentCriteria == value)
				{
					return;
				}

				OnPropertyChanging(nameof(IsCurrentCriteriaAvailable));
				OnPropertyChanging(nameof(IsAddMode));
				OnPropertyChanging(nameof(IsEditMode));
				OnPropertyChanging();
				_currentCriteria = value;

				OnPropertyChanged();
				OnPropertyChanged(nameof(IsAddCriteriaAvailable));
				OnPropertyChanged(nameof(IsAddSortDataAvailable));
				OnPropertyChanged(nameof(IsCurrentCriteriaAvailable));
				OnPropertyChanged(nameof(IsAddMode));
				OnPropertyChanged(nameof(IsEditMode));

				AddCriteriaButtonCommand.RaiseCanExecuteChanged();
				EditCriteriaCommand.RaiseCanExecuteChanged();
				DeleteCriteriaCommand.RaiseCanExecuteChanged();
				AddSortButtonCommand.RaiseCanExecuteChanged();
				EditSortCommand.RaiseCanExecuteChanged();
				DeleteSortCommand.RaiseCanExecuteChanged();
				AddUpdateDataCommand.RaiseCanExecuteChanged();

				if (CurrentCriteria != null)
				{
					BooleanConditionData criteria = CurrentCriteria;
					// Subscription follows the same local-capture pattern as CurrentSortData, so
					// the cleanup detaches the handler from this exact condition object.
					AutoCleanupAction(() => criteria.PropertyChanged += CurrentPropertyChanged, () => criteria.PropertyChanged -= CurrentPropertyChanged);
				}
			}
		}

		/// <summary>
		/// Hides the base property with a LookupNode view; the getter casts, so a base node of
		/// another type throws InvalidCastException here.
		/// </summary>
		public new LookupNode SourceNode
		{
			get
			{
				return (LookupNode)base.SourceNode;
			}

			set
			{
				OnPropertyChanging();
				if (Equals(SourceNode, value))
					return;

				base.SourceNode = value;
				OnPropertyChanged();
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Rebuilds the options in place, so the same collection instance stays bound. Dynamic
		/// sorting offers only Dynamic; otherwise the choices are Ascending and Descending.
		/// </summary>
		private void ConfigureSortOrderTypesSources()
		{
			SortOrderTypes.Clear();

			if (IsSortCriteriaDynamic)
			{
				SortOrderTypes.Add(SortOrderType.Dynamic);
			}
			else
			{
				SortOrderTypes.Add(SortOrderType.Ascending);
				SortOrderTypes.Add(SortOrderType.Descending);
			}
		}

		#endregion Methods
	}
}
