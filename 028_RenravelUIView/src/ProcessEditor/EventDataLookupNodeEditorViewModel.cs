using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.ServiceLocation;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Prism.Commands;
using Prism.Regions;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// A node editor view model for DataLookupNode.
	/// </summary>
	public class EventDataLookupNodeEditorViewModel : LookupNodeEditorViewModel<IEventDataLookupNodeEditorView>, IEventDataLookupNodeEditorViewModel
	{
		/// <summary>
		/// Only read by LoadDataTypes; when it is null, DataTypes stays null.
		/// </summary>
		private readonly ITypeDefinitionService m_TypeDefinitionService;
		private ObservableCollection<IComplexTypeDefinition> m_DataTypes;
		private IComplexTypeDefinition m_SelectedDataType;
		private bool m_IsAfter;
		private string m_UiEventVariable;

		/// <summary>
		/// Gets whether the user can add a criteria at this time.
		/// </summary>
		public override bool IsAddCriteriaAvailable { get { return SelectedDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable; } }
		/// <summary>
		/// Gets whether the user can add sort data at this time.
		/// </summary>
		public override bool IsAddSortDataAvailable { get { return SelectedDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable; } }
		/// <summary>
		/// The Global Event variable to monitor if the lookup doesn't have a specific before that.
		/// A specific "before" scenario implies IsBefore.
		/// Nevertheless, we allow this to be set even though there is a specific before as we wouldn't want the user to have to clear the before
		/// in the toolbox if they ever want to look at something else
		/// </summary>
		public String UiEventVariable
		{
			get { return m_UiEventVariable; }
			set
			{
				if (String.Equals(m_UiEventVariable, value, StringComparison.Ordinal)) return;
				OnPropertyChanging();
				m_UiEventVariable = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets whether this event data lookup is from chronologically after the specified event
		/// </summary>
		public bool IsAfter
		{
			get { return m_IsAfter; } 
			set
			{
				if (m_IsAfter == value) return;
				OnPropertyChanging();
				m_IsAfter = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the source node.
		/// </summary>
		public new EventDataLookupNode SourceNode
		{
			get { return (EventDataLookupNode)base.SourceNode; }
			set
			{
				OnPropertyChanging();
				// OnPropertyChanging is raised before the equality check, so assigning the same
				// node still raises a changing notification without a matching changed one.
				if (Equals(SourceNode, value)) return;
				base.SourceNode = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets the list of possible data types for this node.
		/// </summary>
		public ObservableCollection<IComplexTypeDefinition> DataTypes
		{
			get
			{
				// The list is built lazily on first read, so DiagramContext must already be set by
				// then.
				if (m_DataTypes == null) LoadDataTypes();
				return m_DataTypes;
			}
		}

		/// <summary>
		/// Gets or sets the selected data type.
		/// </summary>
		public IComplexTypeDefinition SelectedDataType
		{
			get { return m_SelectedDataType; }
			set
			{
				if (Equals(m_SelectedDataType, value)) return;
				// The availability flags and the member provider type are derived from
				// SelectedDataType, so they are announced around its change to keep bindings
				// current.
				OnPropertyChanging(nameof(IsAddCriteriaAvailable));
				OnPropertyChanging(nameof(IsAddSortDataAvailable));
				OnPropertyChanging(nameof(LookupMemberProviderTypeDefinition));
				OnPropertyChanging();
				m_SelectedDataType = value;
				OnPropertyChanged(nameof(IsAddCriteriaAvailable));
				OnPropertyChanged(nameof(IsAddSortDataAvailable));
				OnPropertyChanged(nameof(LookupMemberProviderTypeDefinition));
				OnPropertyChanged();
				// Criteria and sort rules refer to members of the old type, so they are cleared
				// and re-padded whenever the type changes.
				CriteriaCollection.Clear();
				SortDataCollection.Clear();
				PadCriteriaCollection();
				PadSortDataCollection();
				// The add and update commands depend on SelectedDataType, so their CanExecute
				// state is refreshed after the change.
				AddCriteriaButtonCommand.RaiseCanExecuteChanged();
				AddSortButtonCommand.RaiseCanExecuteChanged();
				AddUpdateDataCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Gets the type definition for the query member provider.
		/// </summary>
		protected override ITypeDefinition LookupMemberProviderTypeDefinition { get { return SelectedDataType; } }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="view"></param>
		public EventDataLookupNodeEditorViewModel(IEventDataLookupNodeEditorView view, ITypeDefinitionService typeDefinitionService)
			: base(view)
		{
			Title = "Event Data Lookup";
			m_TypeDefinitionService = typeDefinitionService;
		}

		protected override void InitializeNodeEditorViewModel()
		{
			// The backing field is set directly to skip the setter, which would clear and re-pad
			// the criteria and sort lists before they are loaded below.
			if (SourceNode.SourceTypeDefinition != null) m_SelectedDataType = SourceNode.SourceTypeDefinition;
			if (!SourceNode.TargetVariable.IsNullOrEmpty()) TargetVariable = Convert.ToString(SourceNode.TargetVariable);
			UiEventVariable = SourceNode.UiEventVariable.IfNotNull(Convert.ToString);
			IsAfter = SourceNode.LookupMode == LookupMode.After;
			InitializeCriteria();
			InitializeSortData();
			IsSortCriteriaDynamic = SourceNode.IsSortCriteriaDynamic;
			ResultType = SourceNode.ResultType;
			ResultTypeDescriptions = EnumDescription.RetrieveEnumDescriptions<ResultType>().ToObservable();
			MaximumResults = Convert.ToString(SourceNode.MaximumResults);
			// The handler is subscribed only after every field is loaded, so the initial
			// assignments neither mark the editor dirty nor refresh OK.
			AutoCleanupAction(() => PropertyChanged += HandlePropertyChanged, () => PropertyChanged -= HandlePropertyChanged);
		}

		protected override void UpdateNode()
		{
			SourceNode.SourceTypeDefinition = SelectedDataType;
			SourceNode.ResultType = ResultType;
			SourceNode.RegisterTargetVariableFromName(TargetVariable);
			// UiEventVariable is stored even when a specific before exists, so the user can switch
			// without clearing it first.
			SourceNode.UiEventVariable = DiagramContext.ParseExpression(UiEventVariable);
			// Any mode other than After is loaded as IsAfter false and saved back as Before.
			SourceNode.LookupMode = IsAfter ? LookupMode.After : LookupMode.Before;
			SourceNode.MaximumResults = DiagramContext.ParseExpression(MaximumResults);
			SourceNode.IsSortCriteriaDynamic = IsSortCriteriaDynamic;
			SourceNode.CriteriaCollection = RetrieveUpdatedCriteria();
			SourceNode.SortCriteriaCollection = RetrieveUpdatedSortCriteria();
		}


		protected override bool CanExecuteAddSortButtonCommand()
		{
			return SelectedDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
		}

		/// <summary>
		/// An open criterion is validated before open sort data, and only when neither is open is
		/// the node itself checked.
		/// </summary>
		protected override bool CanExecuteAddUpdateCommand()
		{
			//Priority: Criteria > SortData > Acces
			if (IsCurrentCriteriaAvailable) return CurrentCriteria.IsValidExpression();
			if (IsCurrentSortDataAvailable)
			{
				// A dynamic sort also needs an order expression; a static sort needs only a
				// property.
				return CurrentSortData.Property != null && (!IsSortCriteriaDynamic || CurrentSortData.DynamicOrderExpression != null);
			}
			// The node needs a target variable, a data type and a UI event variable;
			// whitespace-only names count as missing.
			if (String.IsNullOrWhiteSpace(TargetVariable) || SelectedDataType == null || String.IsNullOrWhiteSpace(UiEventVariable)) return false;
			return true;
		}


		protected override bool CanExecuteAddCriteriaButtonCommand()
		{
			return SelectedDataType != null && !IsCurrentCriteriaAvailable && !IsCurrentSortDataAvailable;
		}

		private void InitializeSortData()
		{
			SortDataCollection = new ObservableCollection<SortData>();
			if (!SourceNode.SortCriteriaCollection.IsNullOrEmpty())
			{
				// The collection is copied before enumeration, and the list is always padded
				// afterwards, even when it was empty.
				var sortCriteria = SourceNode.SortCriteriaCollection.ToList();
				if (!sortCriteria.IsNullOrEmpty())
				{
					foreach (var sort in sortCriteria) SortDataCollection.Add(CreateSortData(sort));
				}
			}
			PadSortDataCollection();
		}

		private void LoadDataTypes()
		{
			if (m_TypeDefinitionService != null)
			{
				// Types are sorted by FriendlyName so the picker shows them alphabetically.
				var dataTypes = m_TypeDefinitionService.FindQueryableTypeDefinitions<IComplexTypeDefinition>(DiagramContext.OperatingContext).OrderBy(source => source.FriendlyName);
				m_DataTypes = dataTypes.Cast<IComplexTypeDefinition>().ToObservable();
			}
		}

		private void HandlePropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs s)
		{
			// Only these properties enable OK and mark the editor dirty; a newly bound property
			// must be added here to be saved.
			if (s.WasRaisedForProperty(nameof(TargetVariable), nameof(SelectedDataType), nameof(ResultType), nameof(MaximumResults), nameof(Description), nameof(UiEventVariable), nameof(IsAfter)))
			{
				OkButtonCommand.RaiseCanExecuteChanged();
				MarkDirty();
			}
		}
	}
}
