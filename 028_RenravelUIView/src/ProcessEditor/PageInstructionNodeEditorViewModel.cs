/*
 * Backs the editor for a page instruction process node: the user picks an instruction kind and a
 * context, and a view model for that kind is navigated into the "PageInstructionEditor" region to
 * edit the rest. Selection and context are loaded from the node at initialization and written back
 * in UpdateNode, which clears every instruction-specific node field before the child editor
 * commits its own. The child is wired up in OnPageInstructionEditorCreated and receives this
 * object's PropertyChanged events. While the child reports add or edit mode, CommitChanges and
 * DiscardChanges act on that sub-operation instead of the node.
 */
namespace Renravel.UI.View.ProcessEditor
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using Renravel.Infrastructure.Composition;
	using Renravel.Infrastructure.Navigation;
	using Renravel.Infrastructure.UserInterface;
	using MiriRa;
	using MiriRa.Process;
	using MiriRa.View;

	public class PageInstructionNodeEditorViewModel : ProcessNodeViewModelBase, IPageInstructionNodeEditorViewModel
	{
		/// <summary>
		/// The child editor from the latest navigation. It is null until the first one is created
		/// and is replaced on each later creation. Commit, add/edit handling and container updates
		/// are forwarded to it.
		/// </summary>
		private PageInstructionEditorViewModelBase pageInstructionModel;

		private string selectedContext;

		private IViewElementDefinition selectedPageInstructionDefinition;

		/// <summary>
		/// Set per instruction kind by OnPageInstructionEditorCreated; ShowOptions also requires a
		/// selection.
		/// </summary>
		private bool showOptions;

		private bool m_showParentViewChooser;

		private IViewDefinition m_selectedParentViewDefinition;

		private bool m_inAddMode;

		private bool m_inEditMode;

		/// <summary>
		///     Gets or sets a value indicating whether a parent context view definition chooser should be shown.
		/// </summary>
		public bool ShowParentViewChooser
		{
			get => m_showParentViewChooser;
			set
			{
				if (value == m_showParentViewChooser)
				{
					return;
				}

				OnPropertyChanging();
				m_showParentViewChooser = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Rebuilt on each read: every view definition for the operating context except the one
		/// whose Id matches the owner of this node's diagram.
		/// </summary>
		public List<IViewDefinition> AvailableParentViewDefinitions =>
			ViewDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(IsNotOwnerDefinition).ToList();

		public IViewDefinition SelectedParentViewDefinition
		{
			get => m_selectedParentViewDefinition;
			set
			{
				if (Equals(m_selectedParentViewDefinition, value))
				{
					return;
				}

				// CurrentViewElementContainer depends on this value, so its change is raised as
				// well; OnOwnPropertyChanged then pushes the new container to the child editor.
				OnPropertyChanging(() => CurrentViewElementContainer);
				OnPropertyChanging();
				m_selectedParentViewDefinition = value;
				OnPropertyChanged(() => CurrentViewElementContainer);
				OnPropertyChanged();
			}
		}

		public IViewElementContainerDefinition CurrentViewElementContainer
		{
			get
			{
				// Example: context "Parent" with no parent view chosen yet falls back to the
				// diagram's owner model definition, the same as context "Current".
				if ((SelectedContext == "Parent") && (SelectedParentViewDefinition != null))
				{
					return SelectedParentViewDefinition;
				}

				return (IViewElementContainerDefinition) SourceNode.DiagramContext.OwnerModelDefinition;
			}
		}

		public List<string> AvailableContexts => new List<string>{"Current", "Parent"};

		public string SelectedContext
		{
			get => selectedContext;
			set
			{
				if (string.Equals(selectedContext, value, System.StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging(() => CurrentViewElementContainer);
				OnPropertyChanging();
				selectedContext = value;
				OnPropertyChanged(() => CurrentViewElementContainer);
				OnPropertyChanged();
				// The chooser is shown for "Parent" and hidden otherwise, until
				// OnPageInstructionEditorCreated overrides it for the notification and download
				// kinds.
				ShowParentViewChooser = selectedContext == "Parent";
			}
		}

		public new PageInstructionNode SourceNode
		{
			get => (PageInstructionNode) base.SourceNode;
			set
			{
				// AvailableParentViewDefinitions and CurrentViewElementContainer both read this
				// node's diagram owner, so they are notified together with the node.
				OnPropertyChanging(() => AvailableParentViewDefinitions);
				OnPropertyChanging(() => CurrentViewElementContainer);
				OnPropertyChanging();
				if (Equals(SourceNode, value))
				{
					return;
				}

				base.SourceNode = value;
				OnPropertyChanged(() => AvailableParentViewDefinitions);
				OnPropertyChanged(() => CurrentViewElementContainer);
				OnPropertyChanged();
			}
		}

		public IEnumerable<IViewElementDefinition> AvailablePageInstructions
		{
			get
			{
				// Five kinds are listed for every call; the download kind is appended only when
				// the definition service returns one.
				var definitions = new List<IViewElementDefinition>
				                  {
					                  ViewElementDefinitionService.Current.ContentInstruction,
					                  ViewElementDefinitionService.Current.DisplayInstruction,
					                  ViewElementDefinitionService.Current.NavigateInstruction,
					                  ViewElementDefinitionService.Current.ValueInstruction,
					                  ViewElementDefinitionService.Current.NotificationInstruction
				                  };

				var downloadInstruction = ViewElementDefinitionService.Current.DownloadInstruction;
				if (downloadInstruction != null)
				{
					definitions.Add(downloadInstruction);
				}

				return definitions;
			}
		}

		public IViewElementDefinition SelectedPageInstruction
		{
			get => selectedPageInstructionDefinition;
			set
			{
				if (Equals(selectedPageInstructionDefinition, value))
				{
					return;
				}

				OnPropertyChanging(() => ShowOptions);
				OnPropertyChanging();
				selectedPageInstructionDefinition = value;
				OnPropertyChanged(() => ShowOptions);
				OnPropertyChanged();

				// A new selection swaps the child editor in the region; ShowPageInstructionEditor
				// does nothing while IsInitializing is true.
				ShowPageInstructionEditor();
			}
		}

		public bool ShowOptions => SelectedPageInstruction != null && showOptions;

		public bool InAddMode
		{
			get => m_inAddMode;
			set
			{
				if (m_inAddMode == value)
				{
					return;
				}

				OnPropertyChanging();
				m_inAddMode = value;
				OnPropertyChanged();
			}
		}

		public bool InEditMode
		{
			get => m_inEditMode;
			set
			{
				if (m_inEditMode == value)
				{
					return;
				}

				OnPropertyChanging();
				m_inEditMode = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The name of the page instruction editor region.
		/// </summary>
		public const string EDITOR_REGION_NAME = "PageInstructionEditor";

		public PageInstructionNodeEditorViewModel(IPageInstructionNodeEditorView view) : base(view)
		{
		}

		/// <summary>
		/// A pending add or edit in the child editor takes precedence: it is cancelled, the mode
		/// flag is cleared, and the node's own changes stay untouched.
		/// </summary>
		public override void DiscardChanges()
		{
			if (InAddMode)
			{
				pageInstructionModel.CancelAdd();
				InAddMode = false;
				return;
			}

			if (InEditMode)
			{
				pageInstructionModel.CancelEdit();
				InEditMode = false;
				return;
			}

			base.DiscardChanges();
		}

		/// <summary>
		/// Mirrors DiscardChanges: a pending add or edit is performed in the child editor, and the
		/// method returns without committing the node itself.
		/// </summary>
		public override void CommitChanges()
		{
			if (InAddMode)
			{
				pageInstructionModel.PerformAdd();
				InAddMode = false;
				return;
			}

			if (InEditMode)
			{
				pageInstructionModel.PerformEdit();
				InEditMode = false;
				return;
			}

			base.CommitChanges();
		}

		/// <summary>
		/// Navigation skipped during initialization happens here, once the view has loaded.
		/// </summary>
		protected override void OnViewInitiallyLoaded() => ShowPageInstructionEditor();

		protected override void InitializeNodeEditorViewModel()
		{
			SelectedPageInstruction = SourceNode.PageInstructionViewElement;

			// A node without a stored context defaults to "Current"; a stored parent view id is
			// resolved back to its definition.
			SelectedContext = SourceNode.Context ?? "Current";
			if (SourceNode.ParentContextViewDefinitionId != null)
			{
				SelectedParentViewDefinition =
					ViewDefinitionService.Current.FindById(SourceNode.ParentContextViewDefinitionId);
			}

			// The self-subscription is registered after the initial assignments, so loading values
			// from the node does not reach OnOwnPropertyChanged and mark it dirty.
			AutoCleanupAction(SubscribeToPropertyChanged, UnsubscribeFromPropertyChanged);
		}

		protected override void UpdateNode()
		{
			SourceNode.PageInstructionViewElement = SelectedPageInstruction;

			SourceNode.Context = SelectedContext ?? "Current";
			// The parent view id is stored only for the "Parent" context; for example, context
			// "Current" with a parent view still selected saves null.
			SourceNode.ParentContextViewDefinitionId =
				SelectedContext != "Parent" ? null : SelectedParentViewDefinition?.Id;

			// Every instruction-specific field is cleared so values from a previously chosen kind
			// don't persist; the child editor's CommitChanges follows, null-conditional because no
			// child may have been created yet.
			SourceNode.TargetElementIds = null;
			SourceNode.ThemeExpression = null;
			SourceNode.LocaleExpression = null;
			SourceNode.ContainerElementId = null;
			SourceNode.ViewElementsExpression = null;
			SourceNode.UiParametersExpression = null;
			SourceNode.ViewDefinitionId = null;
			SourceNode.TargetElementId = null;
			SourceNode.EventName = null;
			SourceNode.ValueExpression = null;
			SourceNode.Opacity = null;
			SourceNode.TargetElementIdSuffixExpression = null;
			SourceNode.NotificationMessage = null;
			SourceNode.NotificationTitle = null;
			SourceNode.NotificationIconId = null;
			SourceNode.NotificationDuration = null;
			SourceNode.UiParametersCollection = null;
			SourceNode.FilesExpression = null;

			pageInstructionModel?.CommitChanges();
		}

		private bool IsDownloadInstructionSelected()
		{
			var downloadInstruction = ViewElementDefinitionService.Current.DownloadInstruction;
			// Matches by name and needs a non-null selection, which holds when called from
			// OnPageInstructionEditorCreated.
			return downloadInstruction != null && SelectedPageInstruction.Name == downloadInstruction.Name;
		}

		private void ShowPageInstructionEditor()
		{
			if (IsInitializing)
			{
				return;
			}

			// Only one child editor lives in the region: the previous one is closed before
			// navigating to the new kind.
			if (pageInstructionModel != null)
			{
				NavigationService.Current.Close(pageInstructionModel);
			}

			if (SelectedPageInstruction != null)
			{
				// Each navigation hands the created child to OnPageInstructionEditorCreated for
				// wiring.
				System.Action<IPageInstructionEditorViewModel> pageInstructionCreatedAction = pageInstructionViewModel => { OnPageInstructionEditorCreated(pageInstructionViewModel); };

				// Kinds are matched by Name against the service's definitions in this order; a
				// selection that matches none navigates nowhere.
				if (SelectedPageInstruction.Name == ViewElementDefinitionService.Current.ContentInstruction.Name)
				{
					NavigationService.Current.NavigateTo<IContentInstructionEditorViewModel>(RegionManager, EDITOR_REGION_NAME, pageInstructionCreatedAction);
					return;
				}

				if (SelectedPageInstruction.Name == ViewElementDefinitionService.Current.DisplayInstruction.Name)
				{
					NavigationService.Current.NavigateTo<IDisplayInstructionEditorViewModel>(RegionManager, EDITOR_REGION_NAME, pageInstructionCreatedAction);
					return;
				}

				if (SelectedPageInstruction.Name == ViewElementDefinitionService.Current.NavigateInstruction.Name)
				{
					NavigationService.Current.NavigateTo<INavigateInstructionEditorViewModel>(RegionManager, EDITOR_REGION_NAME, pageInstructionCreatedAction);
					return;
				}

				if (SelectedPageInstruction.Name == ViewElementDefinitionService.Current.ValueInstruction.Name)
				{
					NavigationService.Current.NavigateTo<IValueInstructionEditorViewModel>(RegionManager, EDITOR_REGION_NAME, pageInstructionCreatedAction);
					return;
				}

				if (SelectedPageInstruction.Name == ViewElementDefinitionService.Current.NotificationInstruction.Name)
				{
					NavigationService.Current.NavigateTo<INotificationInstructionEditorViewModel>(RegionManager, EDITOR_REGION_NAME, pageInstructionCreatedAction);
				}
				else if (SelectedPageInstruction.Name == ViewElementDefinitionService.Current.DownloadInstruction.Name)
				{
					NavigationService.Current.NavigateTo<IDownloadInstructionEditorViewModel>(RegionManager, EDITOR_REGION_NAME, pageInstructionCreatedAction);
				}
			}
		}

		private void OnOwnPropertyChanged(object s, PropertyChangedEventArgs e)
		{
			// Only the user's choice of kind or context marks the node dirty; other own property
			// changes don't.
			if (e.PropertyName == this.GetPropertyName(viewModel => viewModel.SelectedPageInstruction) ||
			    e.PropertyName == this.GetPropertyName(viewModel => viewModel.SelectedContext))
			{
				MarkDirty();
			}

			// Keeps the child editor's container in step whenever the context or the parent view
			// changes.
			if (e.PropertyName == this.GetPropertyName(viewModel => viewModel.CurrentViewElementContainer))
			{
				if (pageInstructionModel != null)
				{
					pageInstructionModel.CurrentViewElementContainer = CurrentViewElementContainer;
				}
			}
		}

		private bool IsNotOwnerDefinition(IViewDefinition o) => o.Id != SourceNode.DiagramContext.OwnerModelDefinition.Id;

		private void SubscribeToPropertyChanged() => PropertyChanged += OnOwnPropertyChanged;

		private void UnsubscribeFromPropertyChanged() => PropertyChanged -= OnOwnPropertyChanged;

		private void OnPageInstructionEditorCreated(IPageInstructionEditorViewModel o)
		{
			// The child gets the container, the node and callbacks for dirtiness and for add/edit
			// toggles; SetAddMode and SetEditMode turn those toggles into InAddMode and
			// InEditMode.
			o.CurrentViewElementContainer = CurrentViewElementContainer;
			o.PageInstructionNode = SourceNode;
			o.OnPropertyChangedAction = MarkDirty;
			o.ToggleAddModeAction = SetAddMode;
			o.ToggleEditModeAction = SetEditMode;

			// The previous child's forwarding handler is detached first, so only the current child
			// receives this object's PropertyChanged events.
			if (pageInstructionModel != null)
			{
				PropertyChanged -= pageInstructionModel.RaisePropertyChanged;
			}

			// The cast requires each child editor to derive from
			// PageInstructionEditorViewModelBase.
			pageInstructionModel = (PageInstructionEditorViewModelBase) o;
			PropertyChanged += pageInstructionModel.RaisePropertyChanged;

			bool containsContext = IsDownloadInstructionSelected();

			// notification and download instructions show no options,
			// therefore the context is fixed and the options editor is hidden
			if (SelectedPageInstruction.Name == ViewElementDefinitionService.Current.NotificationInstruction.Name ||
			    containsContext)
			{
				// Example: a notification instruction forces context "Parent" and a download
				// instruction forces "Current"; both hide the options and the parent view chooser.
				SelectedContext = containsContext ? "Current" : "Parent";
				showOptions = false;
				OnPropertyChanged(() => ShowOptions);
				ShowParentViewChooser = false;
			}
			else
			{
				// Any other kind shows options and restores the chooser from the current context.
				showOptions = true;
				OnPropertyChanged(() => ShowOptions);
				ShowParentViewChooser = selectedContext == "Parent";
			}
		}

		private void SetAddMode(bool o) => InAddMode = o;

		private void SetEditMode(bool o) => InEditMode = o;
	}
}
