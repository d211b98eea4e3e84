/*
 * Edits a data lookup node in the process editor. The user picks a queryable complex type, a
 * target variable, a result type, maximum results and optional paging expressions, plus criteria
 * and sort rows. InitializeNodeEditorViewModel copies the node's stored values into the view
 * model, and UpdateNode writes them back, parsing text fields into expressions. Choosing a
 * different type clears and re-pads the criteria and sort rows and refreshes the add and OK
 * commands. Once initialized, changes to node-level properties mark the editor dirty through a
 * PropertyChanged handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor {
	public class DataLookupNodeEditorViewModel : LookupNodeEditorViewModel<IDataLookupNodeEditorView>, IDataLookupNodeEditorViewModel {
		private readonly ITypeDefinitionService typeDefinitionService;
		private ObservableCollection<IComplexTypeDefinition> dataTypes;
		private IComplexTypeDefinition selectedDataType;
		private string pageNumber;
		private string pageSize;

		/// <summary>
		/// Adding a criteria row needs a chosen type and no criteria or sort row being edited at
		/// that moment; CanExecuteAddCriteriaButtonCommand applies the same test.
		/// </summary>
		public override bool IsAddCriteriaAvailable {
			get {
				return SelectedDataType != null && !IsCurrentCriteriaAvailable &&
				       !IsCurrentSortDataAvailable;
			}
		}
		public override bool IsAddSortDataAvailable {
			get {
				return SelectedDataType != null && !IsCurrentCriteriaAvailable &&
				       !IsCurrentSortDataAvailable;
			}
		}
		/// <summary>
		/// Loaded on first read. If no type definition service was supplied, the field stays null,
		/// so each read retries and returns null.
		/// </summary>
		public ObservableCollection<IComplexTypeDefinition> DataTypes {
			get {
				if (dataTypes == null) {
					populateDataTypeChoices();
				}
				return dataTypes;
			}
		}

		public IComplexTypeDefinition SelectedDataType {
			get {
				return selectedDataType;
			}
			set {
				if (Equals(selectedDataType, value)) {
					return;
				}
				// The availability flags and the lookup member provider are all derived from this
				// value, so they are announced together with it.
				OnPropertyChanging("IsAddCriteriaAvailable");
				OnPropertyChanging("IsAddSortDataAvailable");
				OnPropertyChanging("LookupMemberProviderTypeDefinition");
				OnPropertyChanging(nameof(SelectedDataType));
				selectedDataType = value;
				OnPropertyChanged("IsAddCriteriaAvailable");
				OnPropertyChanged("IsAddSortDataAvailable");
				OnPropertyChanged("LookupMemberProviderTypeDefinition");
				OnPropertyChanged(nameof(SelectedDataType));
				// Existing criteria and sort rows are emptied because the member provider type
				// they were picked from has changed; the add and OK commands are then re-queried,
				// since their availability depends on the type.
				CriteriaCollection.Clear();
				SortDataCollection.Clear();
				PadCriteriaCollection();
				PadSortDataCollection();
				AddCriteriaButtonCommand.RaiseCanExecuteChanged();
				AddSortButtonCommand.RaiseCanExecuteChanged();
				AddUpdateDataCommand.RaiseCanExecuteChanged();
			}
		}

		public string PageNumber {
			get {
				return pageNumber;
			}
			set {
				if (string.Equals(pageNumber, value, StringComparison.Ordinal)) {
					return;
				}
				OnPropertyChanging(nameof(PageNumber));
				pageNumber = value;
				OnPropertyChanged(nameof(PageNumber));
			}
		}
		
		public string PageSize {
			get {
				return pageSize;
			}
			set {
				if (string.Equals(pageSize, value, StringComparison.Ordinal)) {
					return;
				}
				OnPropertyChanging(nameof(PageSize));
				pageSize = value;
				OnPropertyChanged(nameof(PageSize));
			}
		}
		
		public new DataLookupNode SourceNode {
			get {
				return (DataLookupNode)base.SourceNode;
			}
			set {
				OnPropertyChanging(nameof(SourceNode));
				if (Equals(SourceNode, value)) {
					return;
				}
				base.SourceNode = value;
				OnPropertyChanged(nameof(SourceNode));
			}
		}

		/// <summary>
		/// Supplies the members offered to criteria and sort rows; it is null while no type is
		/// selected.
		/// </summary>
		protected override ITypeDefinition LookupMemberProviderTypeDefinition {
			get {
				return SelectedDataType;
			}
		}

		public DataLookupNodeEditorViewModel(IDataLookupNodeEditorView view, ITypeDefinitionService typeDefinitionService) : base(view) {
			Title = "Data Lookup";
			this.typeDefinitionService = typeDefinitionService;
		}

		protected override void InitializeNodeEditorViewModel() {
			// Writes the field rather than the property, so the setter does not clear criteria and
			// sort rows or raise notifications during loading.
			if (SourceNode.SourceTypeDefinition != null) {
				selectedDataType = SourceNode.SourceTypeDefinition;
			}
			if (!SourceNode.TargetVariable.IsNullOrEmpty()) {
				TargetVariable = Convert.ToString(SourceNode.TargetVariable);
			}
			InitializeCriteria();
			InitializeSortData();
			IsSortCriteriaDynamic = SourceNode.IsSortCriteriaDynamic;
			ResultType = SourceNode.ResultType;
			ResultTypeDescriptions = EnumDescription.RetrieveEnumDescriptions<ResultType>().ToObservable();
			MaximumResults = Convert.ToString(SourceNode.MaximumResults);
			// A paging expression that is absent stays null instead of being turned into text.
			PageSize = SourceNode.PageSize == null ? null : Convert.ToString(SourceNode.PageSize);
			PageNumber = SourceNode.PageNumber == null ? null : Convert.ToString(SourceNode.PageNumber);
			// The handler is attached only after every value above is loaded, so those assignments
			// do not mark the node dirty; the second action detaches it.
			AutoCleanupAction(
				() => {
					PropertyChanged += onPropertyChanged;
				},
				() => {
					PropertyChanged -= onPropertyChanged;
				});
		}

		protected override void UpdateNode() {
			SourceNode.SourceTypeDefinition = SelectedDataType;
			SourceNode.ResultType = ResultType;
			SourceNode.RegisterTargetVariableFromName(TargetVariable);
			SourceNode.MaximumResults = DiagramContext.ParseExpression(MaximumResults);
			// Blank paging text becomes a null expression, which removes paging from the node.
			SourceNode.PageNumber = generateExpression(PageNumber);
			SourceNode.PageSize = generateExpression(PageSize);
			SourceNode.IsSortCriteriaDynamic = IsSortCriteriaDynamic;
			SourceNode.CriteriaCollection = RetrieveUpdatedCriteria();
			SourceNode.SortCriteriaCollection = RetrieveUpdatedSortCriteria();
		}

		protected override bool CanExecuteAddSortButtonCommand() {
			return SelectedDataType != null && !IsCurrentCriteriaAvailable &&
			       !IsCurrentSortDataAvailable;
		}
		/// <summary>
		/// An open criteria or sort row is validated first. Otherwise the node itself needs a
		/// target variable and a type. Paging is optional, but once either field has text both must
		/// parse as integers: PageNumber "2" with an empty PageSize fails, because empty text never
		/// counts as an integer.
		/// </summary>
		protected override bool CanExecuteAddUpdateCommand() {
			if (IsCurrentCriteriaAvailable) {
				return CurrentCriteria.IsValidExpression();
			}
			if (IsCurrentSortDataAvailable) {
				return CurrentSortData.Property != null && (!IsSortCriteriaDynamic || CurrentSortData.DynamicOrderExpression != null);
			}
			if (string.IsNullOrWhiteSpace(TargetVariable) || SelectedDataType == null) {
				return false;
			}
			if (PageNumber.IsNotEmpty() || PageSize.IsNotEmpty()) {
				if (!isIntegerExpression(PageNumber) || !isIntegerExpression(PageSize)) {
					return false;
				}
			}
			return true;
		}
		protected override bool CanExecuteAddCriteriaButtonCommand() {
			return SelectedDataType != null && !IsCurrentCriteriaAvailable &&
			       !IsCurrentSortDataAvailable;
		}

		/// <summary>
		/// Parses the text against the editor's available variables and accepts only a result whose
		/// inner data type equals the integer type definition; empty text or a null parse result
		/// returns false.
		/// </summary>
		private bool isIntegerExpression(string value) {
			var isInt = false;
			if (value.IsNotEmpty()) {
				IExpression expression = ExpressionParser.Current.Parse(value, AvailableVariables, OperatingContext);
				if (expression != null && Equals(expression.DataType.InnerTypeDefinition, new IntegerTypeDefinition())) {
					isInt = true;
				}
			}
			return isInt;
		}

		/// <summary>
		/// Rebuilds the sort rows from the node's stored sort criteria, keeping their order, then
		/// pads the collection.
		/// </summary>
		private void InitializeSortData() {
			SortDataCollection = new ObservableCollection<SortData>();
			if (!SourceNode.SortCriteriaCollection.IsNullOrEmpty()) {
				var sortCriteriaList = SourceNode.SortCriteriaCollection.ToList();
				if (!sortCriteriaList.IsNullOrEmpty()) {
					foreach (SortCriteria sortCriteria in sortCriteriaList) {
						SortDataCollection.Add(CreateSortData(sortCriteria));
					}
				}
			}
			PadSortDataCollection();
		}

		private void populateDataTypeChoices() {
			if (typeDefinitionService != null) {
				// The types are sorted by friendly name for display in the type chooser.
				var orderedTypes = typeDefinitionService.FindQueryableTypeDefinitions<IComplexTypeDefinition>(DiagramContext.OperatingContext, true).OrderBy(source => source.FriendlyName);
				dataTypes = orderedTypes.Cast<IComplexTypeDefinition>().ToObservable();
			}
		}

		private IExpression generateExpression(string value) {
			IExpression expression = null;
			if (!string.IsNullOrWhiteSpace(value)) {
				expression = ExpressionParser.Current.Parse(value, AvailableVariables, OperatingContext);
			}
			return expression;
		}

		/// <summary>
		/// Only node-level properties re-evaluate the OK command and mark the node dirty; changes
		/// to any other property are ignored here.
		/// </summary>
		private void onPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs) {
			if (eventArgs.WasRaisedForProperty(nameof(TargetVariable),
				nameof(SelectedDataType), nameof(ResultType), nameof(MaximumResults),
				nameof(Description), nameof(PageNumber), nameof(PageSize))) {
				OkButtonCommand.RaiseCanExecuteChanged();
				MarkDirty();
			}
		}
	}
}
