/*
 * Edits a select-options process node whose options come either from a chosen complex type or, in
 * list mode, from the element type of a list expression. EffectiveDataType picks one of these two
 * sources. A change to it rebuilds the value-property options and the display-expression
 * variables, and resets the criteria and sort rows. InitializeNodeEditorViewModel loads the node's
 * stored values, mostly through backing fields so that the reset does not run, and then subscribes
 * HandlePropertyChanged so that later edits mark the editor dirty. UpdateNode writes the current
 * state back, parsing the text expressions against the diagram's variables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.DataManagement.Common;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.View;
using Prism.Commands;
using Renravel.Dal.Interface;

namespace Renravel.UI.View.ProcessEditor
{
	public class SelectOptionsNodeEditorViewModel :
		LookupNodeEditorViewModel<ISelectOptionsNodeEditorView>,
		ISelectOptionsNodeEditorViewModel
	{
		/// <summary>
		/// Supplies the queryable types for DataTypes and resolves each property's type id in
		/// UpdateValuePropertyItems; when it is null, DataTypes stays null.
		/// </summary>
		private readonly ITypeDefinitionService typeDefinitionService_;
		private ObservableCollection<IComplexTypeDefinition> dataTypes;
		private string displayProperty;
		/// <summary>
		/// Built on first use from static global variables; UpdateValuePropertyItems then adds and
		/// removes the current type's properties, so this is the scope that DisplayProperty is
		/// parsed against.
		/// </summary>
		private IVariableDefinitionCollection displayPropertyVariables;
		private bool isListSource;
		private IComplexTypeDefinition selectedDataType;
		private IVariableDefinition selectFieldVariable;
		private string sourceList;
		private ObservableCollection<PropertyOption> valueProperties;
		private PropertyOption valueProperty;
		private ObservableCollection<IVariableDefinition> availableSelectFieldVariables;
		private IComplexTypeDefinition sourceListDataType;

		public override bool IsAddCriteriaAvailable
		{
			// Same test as CanExecuteAddCriteriaButtonCommand, so the bound button state matches
			// the command: adding is blocked while a criteria or sort row is open for editing.
			get { return EffectiveDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable; }
		}

		public override bool IsAddSortDataAvailable
		{
			get { return EffectiveDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable; }
		}

		public IVariableDefinitionCollection DisplayPropertyVariables
		{
			get
			{
				return displayPropertyVariables
					?? (displayPropertyVariables = new VariableDefinitionCollection(
						DiagramContext.VariableDefinitions.Where(variable => variable.IsStatic && variable.DataType.Namespace == NamespaceInfo.Global)));
			}
		}

		public string SourceList
		{
			get { return sourceList; }
			set
			{
				if (string.Equals(sourceList, value, StringComparison.Ordinal)) return;

				OnPropertyChanging();
				sourceList = value;
				OnPropertyChanged();

				// The old element type is captured before reparsing so the check below can
				// compare; switching between two expressions with the same element type keeps the
				// criteria and sort rows.
				var previousSourceListDataType = SourceListDataType;
				UpdateSourceListDataType();

				// Only in list mode, and only when the element type differs, does a new list change
				// EffectiveDataType, so only then are the value properties, criteria and sort rows reset.
				if (IsListSource && !Equals(previousSourceListDataType, SourceListDataType)) OnDataTypeChanged();
			}
		}

		public IComplexTypeDefinition EffectiveDataType
		{
			// In list mode the element type derived from SourceList wins, even if a
			// SelectedDataType is still set.
			get { return !IsListSource ? SelectedDataType : SourceListDataType; }
		}

		public bool IsListSource
		{
			get { return isListSource; }
			set
			{
				if (isListSource == value) return;

				// EffectiveDataType and both Add availabilities depend on the mode, so their
				// notifications are raised with it.
				OnPropertyChanging(() => EffectiveDataType);
				OnPropertyChanging(() => IsAddCriteriaAvailable);
				OnPropertyChanging(() => IsAddSortDataAvailable);
				OnPropertyChanging(() => IsListSource);
				isListSource = value;
				OnPropertyChanged(() => EffectiveDataType);
				OnPropertyChanged(() => IsAddCriteriaAvailable);
				OnPropertyChanged(() => IsAddSortDataAvailable);
				OnPropertyChanged(() => IsListSource);

				// While loading, the stored type, list and properties must survive, so the reset
				// below is skipped.
				if (IsInitializing) return;

				// Each setter below resets only when its own value actually changes; the final
				// OnDataTypeChanged makes the reset happen even when everything was already null.
				SelectedDataType = null;
				SourceList = null;
				DisplayProperty = null;
				ValueProperty = null;
				OnDataTypeChanged();
			}
		}

		public string DisplayProperty
		{
			get { return displayProperty; }
			set
			{
				if (string.Equals(displayProperty, value, StringComparison.Ordinal)) return;

				OnPropertyChanging();
				displayProperty = value;
				OnPropertyChanged();
				// DisplayProperty is one of the required values checked in
				// CanExecuteAddUpdateCommand, so the command is re-queried.
				AddUpdateDataCommand.RaiseCanExecuteChanged();
			}
		}

		public PropertyOption ValueProperty
		{
			get { return valueProperty; }
			set
			{
				if (Equals(valueProperty, value)) return;

				OnPropertyChanging();
				valueProperty = value;
				OnPropertyChanged();
				AddUpdateDataCommand.RaiseCanExecuteChanged();
			}
		}

		public ObservableCollection<IVariableDefinition> AvailableSelectFieldVariables
		{
			get { return availableSelectFieldVariables; }
			private set
			{
				OnPropertyChanging();
				if (Equals(AvailableSelectFieldVariables, value)) return;
				availableSelectFieldVariables = value;
				OnPropertyChanged();
			}
		}

		public IVariableDefinition SelectFieldVariable
		{
			get { return selectFieldVariable; }
			set
			{
				if (Equals(selectFieldVariable, value)) return;

				OnPropertyChanging();
				selectFieldVariable = value;
				OnPropertyChanged();
				AddUpdateDataCommand.RaiseCanExecuteChanged();
			}
		}

		public IComplexTypeDefinition SelectedDataType
		{
			get { return selectedDataType; }
			set
			{
				if (Equals(selectedDataType, value)) return;

				OnPropertyChanging(() => EffectiveDataType);
				OnPropertyChanging(() => IsAddCriteriaAvailable);
				OnPropertyChanging(() => IsAddSortDataAvailable);
				OnPropertyChanging(() => LookupMemberProviderTypeDefinition);
				OnPropertyChanging(() => SelectedDataType);
				selectedDataType = value;
				OnPropertyChanged(() => EffectiveDataType);
				OnPropertyChanged(() => IsAddCriteriaAvailable);
				OnPropertyChanged(() => IsAddSortDataAvailable);
				OnPropertyChanged(() => LookupMemberProviderTypeDefinition);
				OnPropertyChanged(() => SelectedDataType);
				// Runs on every real change of the chosen type, in both modes, clearing criteria
				// and sort rows.
				OnDataTypeChanged();
			}
		}

		public IComplexTypeDefinition SourceListDataType
		{
			get { return sourceListDataType; }
			// Only raises notifications; the SourceList setter decides whether a reset follows.
			private set
			{
				if (Equals(sourceListDataType, value)) return;

				OnPropertyChanging(() => EffectiveDataType);
				OnPropertyChanging(() => IsAddCriteriaAvailable);
				OnPropertyChanging(() => IsAddSortDataAvailable);
				OnPropertyChanging(() => LookupMemberProviderTypeDefinition);
				OnPropertyChanging(() => SourceListDataType);
				sourceListDataType = value;
				OnPropertyChanged(() => EffectiveDataType);
				OnPropertyChanged(() => IsAddCriteriaAvailable);
				OnPropertyChanged(() => IsAddSortDataAvailable);
				OnPropertyChanged(() => LookupMemberProviderTypeDefinition);
				OnPropertyChanged(() => SourceListDataType);
			}
		}

		public SelectOptionsNode SourceNode
		{
			// Casts the base node, so a node of another type throws InvalidCastException here.
			get { return (SelectOptionsNode) base.SourceNode; }
			set
			{
				OnPropertyChanging(() => SourceNode);
				if (Equals(SourceNode, value)) return;
				base.SourceNode = value;
				OnPropertyChanged(() => SourceNode);
			}
		}

		public ObservableCollection<PropertyOption> ValueProperties
		{
			get { return valueProperties ?? (valueProperties = new ObservableCollection<PropertyOption>()); }
		}

		public ObservableCollection<IComplexTypeDefinition> DataTypes
		{
			get
			{
				// Queried lazily on first access; if the service is null the field stays null, and
				// every access tries again.
				if (dataTypes == null) InitializeDataTypes();
				return dataTypes;
			}
		}

		/// <summary>
		/// Member lookups for criteria use the effective type, which is the list element type in list mode.
		/// </summary>
		protected override ITypeDefinition LookupMemberProviderTypeDefinition
		{
			get { return EffectiveDataType; }
		}

		public SelectOptionsNodeEditorViewModel(ISelectOptionsNodeEditorView view, ITypeDefinitionService typeDefinitionService)
			: base(view)
		{
			typeDefinitionService_ = typeDefinitionService;
			AvailableSelectFieldVariables = new ObservableCollection<IVariableDefinition>();
			Title = "Select Options";
		}

		protected override void InitializeNodeEditorViewModel()
		{
			// A node with no stored type is treated as new, so only criteria, sort rows and
			// variables are loaded.
			if (SourceNode.SourceTypeDefinition != null)
			{
				// Writing the field skips the setter, which would run OnDataTypeChanged and wipe
				// the node's stored criteria and sort rows.
				selectedDataType = SourceNode.SourceTypeDefinition;
				DisplayProperty = Convert.ToString(SourceNode.DisplayProperty);
				// Goes through the setter for notifications; the IsInitializing check there keeps
				// it from resetting values.
				IsListSource = SourceNode.IsListSource;
				// Set through the field so the stored list is parsed once below, without a reset.
				sourceList = Convert.ToString(SourceNode.SourceList);

				UpdateSourceListDataType();

				OnPropertyChanged(() => EffectiveDataType);
				// Must run before InitializeSelectFieldVariable, which picks ValueProperty from
				// these options.
				UpdateValuePropertyItems();
			}

			InitializeCriteria();

			InitializeSortDataCollection();

			InitializeAvailableSelectFieldVariables();

			IsSortCriteriaDynamic = SourceNode.IsSortCriteriaDynamic;

			ResultTypeDescriptions = EnumDescription.RetrieveEnumDescriptions<ResultType>().ToObservable();

			InitializeSelectFieldVariable();

			// Subscribed last, so loading the stored values does not mark the editor dirty; the
			// cleanup action unsubscribes it.
			AutoCleanupAction(
				() => PropertyChanged += HandlePropertyChanged,
				() => PropertyChanged -= HandlePropertyChanged
					);
		}

		protected override void UpdateNode()
		{
			// In list mode this stores the list's element type, which the next load reads back as
			// selectedDataType.
			SourceNode.SourceTypeDefinition = EffectiveDataType;
			SourceNode.IsListSource = IsListSource;
			// Outside list mode, or with no list text, the node keeps its previous SourceList
			// value.
			if (IsListSource && SourceList != null)
				SourceNode.SourceList = ExpressionParser.Current.Parse(SourceList, DiagramContext.VariableDefinitions, OperatingContext);
			SourceNode.DisplayProperty = ExpressionParser.Current.Parse(DisplayProperty, DisplayPropertyVariables, OperatingContext);
			// The null placeholder option stores a null id.
			SourceNode.ValuePropertyId = ValueProperty.Property != null ? ValueProperty.Property.Id : null;
			SourceNode.SelectFieldVariable = DiagramContext.ParseExpression(SelectFieldVariable.VariableId);
			SourceNode.IsSortCriteriaDynamic = IsSortCriteriaDynamic;
			SourceNode.CriteriaCollection = RetrieveUpdatedCriteria();
			SourceNode.SortCriteriaCollection = RetrieveUpdatedSortCriteria();
		}

		protected override bool CanExecuteAddSortButtonCommand()
		{
			return EffectiveDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
		}

		/// <summary>
		/// Validates whichever is being edited: an open criteria row, an open sort row, or else the
		/// node's own settings. For example, a dynamic sort row with a property but no
		/// DynamicOrderExpression returns false.
		/// </summary>
		protected override bool CanExecuteAddUpdateCommand()
		{
			if (IsCurrentCriteriaAvailable)
				return CurrentCriteria.IsValidExpression();

			if (IsCurrentSortDataAvailable)
				return CurrentSortData.Property != null
					&& (!IsSortCriteriaDynamic || CurrentSortData.DynamicOrderExpression != null);

			if (EffectiveDataType == null || DisplayProperty == null || ValueProperty == null || SelectFieldVariable == null)
				return false;

			// In list mode the effective type must be a list itself or have an inner type
			// classified ComplexNullable or Entity.
			if (IsListSource && !EffectiveDataType.IsList() && !EffectiveDataType.InnerTypeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.ComplexNullable, TypeDefinitionClassification.Entity))
				return false;

			return true;
		}

		protected override bool CanExecuteAddCriteriaButtonCommand()
		{
			return EffectiveDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
		}

		private void UpdateSourceListDataType()
		{
			// Empty text, a non-list expression, or a list of non-complex elements all leave the
			// element type null, which makes EffectiveDataType null in list mode.
			var sourceListExpression = RetrieveSourceListExpression();
			IComplexTypeDefinition complexTypeDefinition = null;
			if (sourceListExpression != null && sourceListExpression.DataType != null && sourceListExpression.DataType.IsList())
			{
				var innerComplexTypeDefinition = sourceListExpression.DataType.InnerTypeDefinition as IComplexTypeDefinition;
				if (innerComplexTypeDefinition != null)
					complexTypeDefinition = innerComplexTypeDefinition;
			}
			SourceListDataType = complexTypeDefinition;
		}

		private void OnDataTypeChanged()
		{
			// Clears the rows for the old type, then the base-class pad methods refill the emptied
			// collections, and all three commands are re-queried for the new type.
			OnPropertyChanged(() => EffectiveDataType);
			UpdateValuePropertyItems();
			CriteriaCollection.Clear();
			SortDataCollection.Clear();
			PadCriteriaCollection();
			PadSortDataCollection();

			AddCriteriaButtonCommand.RaiseCanExecuteChanged();
			AddSortButtonCommand.RaiseCanExecuteChanged();
			AddUpdateDataCommand.RaiseCanExecuteChanged();
		}

		private IExpression RetrieveSourceListExpression()
		{
			// Whitespace-only text is not parsed and counts as no list.
			if (!string.IsNullOrWhiteSpace(SourceList))
				return ExpressionParser.Current.Parse(SourceList, SourceNode.DiagramContext.VariableDefinitions, OperatingContext);
			return null;
		}

		private void InitializeSelectFieldVariable()
		{
			// Selects the option matching the stored ValuePropertyId; if the type does not
			// qualify, ValueProperty stays unset.
			if (IsDataTypeUpdatedProperly(EffectiveDataType))
				ValueProperty = ValueProperties.FirstOrDefault(IsCurrentValueProperty);

			// Select-field variables exist only when the process belongs to a view element
			// container, matching InitializeAvailableSelectFieldVariables.
			if (DiagramContext.ProcessDefinition.Owner is IViewElementContainerDefinition)
				SelectFieldVariable = DiagramContext.FindVariable(Convert.ToString(SourceNode.SelectFieldVariable));
		}

		private void InitializeSortDataCollection()
		{
			// A fresh collection holds one row per stored sort criterion and is then padded even
			// when none are stored.
			SortDataCollection = new ObservableCollection<SortData>();
			if (!SourceNode.SortCriteriaCollection.IsNullOrEmpty())
			{
				var sortCriteriaCollection = SourceNode.SortCriteriaCollection.ToList();
				if (!sortCriteriaCollection.IsNullOrEmpty())
				{
					foreach (var sortCriteria in sortCriteriaCollection)
					{
						SortDataCollection.Add(CreateSortData(sortCriteria));
					}
				}
			}

			PadSortDataCollection();
		}

		private void UpdateValuePropertyItems()
		{
			ValueProperties.Clear();

			// Removes the previous type's property variables but keeps the static global ones, so
			// the scope matches only the new type.
			DisplayPropertyVariables.UndefineVariables(variable => !variable.IsStatic || variable.DataType.Namespace != NamespaceInfo.Global);

			if (IsDataTypeUpdatedProperly(EffectiveDataType))
			{
				// Only non-list simple properties, sorted by name, become options; each is also
				// defined as a variable so DisplayProperty expressions can reference it.
				foreach (var property in ((IPropertiesProviderModelDefinition)EffectiveDataType.ModelDefinition).Properties.SimpleProperties
									.Where(property => !property.DataType.IsList()).OrderBy(property => property.Name))
				{
					// Also rejects properties whose type, looked up by PropertyTypeId, is a list.
					if (!typeDefinitionService_.FindById(property.PropertyTypeId).IsList())
					{
						ValueProperties.Add(new PropertyOption(property));
						DisplayPropertyVariables.DefineVariable(property.Name, property.DataType, VariableType.ComplexProperty);
					}
				}

				// The null option goes first as the "no value property" choice; properties Name,
				// Code and a list Tags yield [null, Code, Name].
				ValueProperties.Insert(0, new PropertyOption(null));
			}
		}
		
		private bool IsDataTypeUpdatedProperly(ITypeDefinition iTypeDefinition)
		{
			// A type qualifies only if it is non-null, classified ComplexNullable or Entity, and
			// has a model that exposes properties.
			return iTypeDefinition != null
			       && iTypeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.ComplexNullable, TypeDefinitionClassification.Entity)
			       && iTypeDefinition.ModelDefinition is IPropertiesProviderModelDefinition;
		}

		private void InitializeDataTypes()
		{
			if (typeDefinitionService_ != null)
			{
				var sortedDataTypes = typeDefinitionService_.FindQueryableTypeDefinitions<IComplexTypeDefinition>(DiagramContext.OperatingContext, true)
					.OrderBy(source => source.FriendlyName);

				dataTypes = sortedDataTypes.Cast<IComplexTypeDefinition>().ToObservable();
			}
		}

		private void InitializeAvailableSelectFieldVariables()
		{
			// Fills the list only while it is empty, so repeated calls add no duplicates.
			if (AvailableSelectFieldVariables.IsNullOrEmpty())
			{
				var selectFieldVariables = new List<IVariableDefinition>();
				var viewElementContainerDefinition = DiagramContext.ProcessDefinition.Owner as IViewElementContainerDefinition;

				if (viewElementContainerDefinition != null)
				{
					var viewElementDefinitionIds = ViewElementDefinitionService.Current.RetrieveViewElementsWithOptionDetails(OperatingContext).ToList();
					// Keeps only view element nodes whose element has option details, then maps
					// each to the variable whose MemberName equals its BehaviorAccessElementName;
					// nodes with no matching variable are skipped.
					foreach (var node in viewElementContainerDefinition.RetrieveAllDiagramNodes().OfType<ViewElementDiagramNode>().Where(node => viewElementDefinitionIds.Contains(node.ViewElement)))
					{
						var viewDiagramNode = node;
						var variableDefinition = DiagramContext.VariableDefinitions.FirstOrDefault(variable => variable.MemberName == viewDiagramNode.BehaviorAccessElementName);
						if (variableDefinition != null) selectFieldVariables.Add(variableDefinition);
					}
				}

				AvailableSelectFieldVariables.AddRange(selectFieldVariables.OrderBy(variableDefinition => variableDefinition.MemberName));
			}
		}

		private void HandlePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Only these edits re-query OK and mark the editor dirty; notifications for other
			// properties are ignored.
			if (propertyChangedEventArgs.WasRaisedForProperty("TargetVariable", "SelectedDataType", "ResultType", "MaximumResults",
				"Description", "DisplayProperty", "ValueProperty", "SelectFieldVariable", "IsListSource", "SourceList"))
			{
				OkButtonCommand.RaiseCanExecuteChanged();
				MarkDirty();
			}
		}

		private bool IsCurrentValueProperty(PropertyOption o)
		{
			// The && pairs bind before ||: the null option matches a null stored id, and any other
			// option matches only when its id equals the stored one.
			return o.Property == null && SourceNode.ValuePropertyId == null || o.Property != null && SourceNode.ValuePropertyId != null && o.Property.Id == SourceNode.ValuePropertyId;
		}
	}
}
