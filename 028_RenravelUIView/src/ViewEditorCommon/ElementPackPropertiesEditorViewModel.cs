/*
 * Backs the element pack properties editor. Every property reads or writes through a
 * ViewElementPackDiagramNode. Assigning the node publishes its name and copies its pack definition
 * into SelectedElementPack. That setter writes the pack back to the node and, outside
 * initialization, raises a change event and schedules a preview refresh on the container view
 * model. Setting Name also raises the change event. Because of this, the container view model and
 * ChangeMonitor must be set before any user edit, and the node must be set before Name or
 * SelectedElementPack is read or written. Nothing is buffered, so commit has no work to do.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.View;
using Renravel.UI.View.ViewElementPackEditor;

namespace Renravel.UI.View.ViewEditorCommon
{
	public interface IElementPackPropertiesEditorViewModel : IDataEditorViewModel
	{
		ViewElementPackDiagramNode ViewElementPackDiagramNode { get; set; }

		ViewElementContainerEditorViewModelBase ViewElementContainerViewModel { get; set; }

		ChangeMonitor ChangeMonitor { get; set; }

		[UsedImplicitly]
		string Name { get; set; }

		[UsedImplicitly]
		ObservableCollection<IViewElementPackDefinition> AvailableElementPacks { get; }

		[UsedImplicitly]
		IViewElementPackDefinition SelectedElementPack { get; set; }
	}

	public class ElementPackPropertiesEditorViewModel : DataEditorViewModel, IElementPackPropertiesEditorViewModel
	{
		private IViewElementPackDefinition _selectedElementPack;
		private ViewElementPackDiagramNode _viewElementPackDiagramNode;
		private ViewElementContainerEditorViewModelBase _viewElementContainerViewModel;
		private ChangeMonitor _changeMonitor;

		public ViewElementPackDiagramNode ViewElementPackDiagramNode
		{
			get { return _viewElementPackDiagramNode; }
			set
			{
				if (Equals(_viewElementPackDiagramNode, value)) return;

				// Name is read straight from the node, so swapping the node also changes Name and
				// both notifications are raised.
				OnPropertyChanging(nameof(Name));
				OnPropertyChanging(nameof(ViewElementPackDiagramNode));

				_viewElementPackDiagramNode = value;

				OnPropertyChanged(nameof(Name));
				OnPropertyChanged(nameof(ViewElementPackDiagramNode));

				// This runs through the SelectedElementPack setter. When not initializing, that
				// setter raises a change event and schedules a preview refresh.
				SelectedElementPack = _viewElementPackDiagramNode.ElementPackDefinition;
			}
		}

		public ViewElementContainerEditorViewModelBase ViewElementContainerViewModel
		{
			get { return _viewElementContainerViewModel; }
			set
			{
				if (Equals(_viewElementContainerViewModel, value)) return;

				// The available packs are computed from the container view model, so they are
				// renotified whenever it changes.
				OnPropertyChanging(nameof(AvailableElementPacks));
				OnPropertyChanging(nameof(ViewElementContainerViewModel));

				_viewElementContainerViewModel = value;

				OnPropertyChanged(nameof(AvailableElementPacks));
				OnPropertyChanged(nameof(ViewElementContainerViewModel));
			}
		}

		public ChangeMonitor ChangeMonitor
		{
			get { return _changeMonitor; }
			set
			{
				if (Equals(_changeMonitor, value)) return;

				OnPropertyChanging(nameof(ChangeMonitor));

				_changeMonitor = value;

				OnPropertyChanged(nameof(ChangeMonitor));
			}
		}

		public string Name
		{
			get { return ViewElementPackDiagramNode.Name; }
			set
			{
				OnPropertyChanging(nameof(Name));
				if (string.Equals(Name, value, StringComparison.Ordinal)) return;

				ViewElementPackDiagramNode.Name = value;
				// The edit goes to the node at once. ChangeMonitor then reports it so the
				// surrounding editor sees a pending change.
				ChangeMonitor.RaiseChangeDetectedEvent();

				OnPropertyChanged(nameof(Name));
			}
		}

		public ObservableCollection<IViewElementPackDefinition> AvailableElementPacks
		{
			get
			{
				// When the container is a pack editor, the pack open in that editor is left out of
				// the list, and for any other container every definition is listed. Each read
				// queries the service and builds a new collection.
				var viewElementPackEditorViewModel = ViewElementContainerViewModel as IViewElementPackEditorViewModel;

				return ViewElementPackDefinitionService.Current
					.RetrieveDefinitions(OperatingContext)
					.Where(elementPackDefinition =>
						viewElementPackEditorViewModel == null ||
						elementPackDefinition.Id != viewElementPackEditorViewModel.ViewElementPackDefinition.Id)
					.ToObservable();
			}
		}

		public IViewElementPackDefinition SelectedElementPack
		{
			get { return _selectedElementPack; }
			set
			{
				if (Equals(_selectedElementPack, value)) return;

				OnPropertyChanging(nameof(SelectedElementPack));

				_selectedElementPack = value;

				OnPropertyChanged(nameof(SelectedElementPack));

				// The node is updated before the initialization check, so it mirrors the selection
				// even while loading.
				ViewElementPackDiagramNode.ElementPackDefinition = value;
				// While initializing, the pack copied from the node is not reported as a user
				// change and triggers no preview refresh.
				if (IsInitializing)
				{
					return;
				}

				ChangeMonitor.RaiseChangeDetectedEvent();
				ViewElementContainerViewModel.ScheduleRefreshPreview();
			}
		}

		public ElementPackPropertiesEditorViewModel([NotNull] IElementPackPropertiesEditorView view)
			: base(view)
		{
		}

		/// <summary>
		/// Edits are written to the diagram node as they happen, so committing has nothing left to
		/// apply.
		/// </summary>
		protected override void PerformCommitChanges()
		{
		}
	}
}
