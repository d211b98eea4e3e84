using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;
using MiriRa.View;
using Prism.Regions;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Renravel.UI.View.ViewEditorCommon
{
	/// <summary>
	/// ViewModel class for view element properties editor.
	/// </summary>
	public class ViewElementPropertiesEditorViewModel : DataEditorViewModel, IViewElementPropertiesEditorViewModel
	{
		#region Fields
		private IViewElementContainerDefinition _viewDefinition;
		private ViewElementContainerEditorViewModelBase _viewEditorViewModel;
		private IViewElementFieldValueProvider _viewElementFieldValueProvider;
		private ChangeMonitor _changeMonitor;
		private FieldValueCollection _displayFieldValueCollection;
		private ILibraryDefinition _libraryDefinition;
		#endregion

		#region Events
		/// <summary>
		/// Event that is raised when a property field value is changed.
		/// </summary>
		public event EventHandler<FieldChangedEventArgs> FieldChanged;
		#endregion


		#region Properties
		/// <summary>
		/// Gets or sets the view definition.
		/// </summary>
		public IViewElementContainerDefinition ViewDefinition
		{
			get { return _viewDefinition; }
			set
			{
				if (Equals(_viewDefinition, value))
					return;

				OnPropertyChanging(nameof(ViewDefinition));
				_viewDefinition = value;
				OnPropertyChanged(nameof(ViewDefinition));
			}
		}

		/// <summary>
		/// View editor view model that contains the element being edited.
		/// </summary>
		public ViewElementContainerEditorViewModelBase ViewEditorViewModel
		{
			get { return _viewEditorViewModel; }
			set
			{
				if (Equals(_viewEditorViewModel, value))
					return;

				// IsReadOnly is derived from this editor, so its change is raised alongside the
				// editor's own to keep bindings to the read-only state current.
				OnPropertyChanging(nameof(IsReadOnly));
				OnPropertyChanging(nameof(ViewEditorViewModel));
				_viewEditorViewModel = value;
				OnPropertyChanged(nameof(IsReadOnly));
				OnPropertyChanged(nameof(ViewEditorViewModel));
			}
		}

		/// <summary>
		/// Gets whether the editor is in read only mode.
		/// </summary>
		public bool IsReadOnly => ViewEditorViewModel.IsDiagramReadOnly;

		/// <summary>
		/// Field value provider for the view element being edited.
		/// </summary>
		public IViewElementFieldValueProvider ViewElementFieldValueProvider
		{
			get { return _viewElementFieldValueProvider; }
			set
			{
				if (Equals(_viewElementFieldValueProvider, value))
					return;

				OnPropertyChanging(nameof(ViewElementFieldValueProvider));
				_viewElementFieldValueProvider = value;
				OnPropertyChanged(nameof(ViewElementFieldValueProvider));
			}
		}

		/// <summary>
		/// Editor changed monitor.
		/// </summary>
		public ChangeMonitor ChangeMonitor
		{
			get { return _changeMonitor; }
			set
			{
				if (Equals(_changeMonitor, value))
					return;

				OnPropertyChanging(nameof(ChangeMonitor));
				_changeMonitor = value;
				OnPropertyChanged(nameof(ChangeMonitor));
			}
		}

		/// <summary>
		/// Gets or sets the display field value collections.
		/// </summary>
		public FieldValueCollection DisplayFieldValueCollection
		{
			get { return _displayFieldValueCollection; }
			set
			{
				if (Equals(_displayFieldValueCollection, value))
					return;

				OnPropertyChanging(nameof(DisplayFieldValueCollection));
				_displayFieldValueCollection = value;
				OnPropertyChanged(nameof(DisplayFieldValueCollection));
			}
		}

		/// <summary>
		/// Gets or sets the library definition.
		/// </summary>
		public ILibraryDefinition LibraryDefinition
		{
			get { return _libraryDefinition; }
			set
			{
				if (Equals(_libraryDefinition, value))
					return;

				OnPropertyChanging(nameof(LibraryDefinition));
				_libraryDefinition = value;
				OnPropertyChanged(nameof(LibraryDefinition));
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="view">The data editor view being displayed.</param>
		public ViewElementPropertiesEditorViewModel(IViewElementPropertiesEditorView view)
			: base(view)
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Initializes the model. Implementation must set the Model property.
		/// </summary>
		public override void InitializeModel(NavigationContext navigationContext)
		{
			base.InitializeModel(navigationContext);

			// Detaching from the previous collection first keeps a re-initialized editor from
			// receiving events from a collection it no longer shows.
			if (DisplayFieldValueCollection != null)
				DisplayFieldValueCollection.CollectionChanged -= OnDisplayFieldValueCollectionChanged;

			if (ViewElementFieldValueProvider != null)
			{
				// The collection is only replaced when a provider exists; with no provider the old
				// collection stays assigned but is no longer subscribed.
				DisplayFieldValueCollection = ViewElementFieldValueProvider.DisplayFieldValues;
				// The subscription is registered together with its undo, so the handler is
				// detached when the editor is cleaned up, not only on the next initialization.
				AutoCleanupAction(() => DisplayFieldValueCollection.CollectionChanged += OnDisplayFieldValueCollectionChanged,
					() => DisplayFieldValueCollection.CollectionChanged -= OnDisplayFieldValueCollectionChanged);
			}
		}

		/// <summary>
		/// Raises the FieldChanged event.
		/// </summary>
		/// <param name="eventArgs">Event data.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Cannot find cause or workaround for " +
			"error indicated. Workaround attempts have not worked.")]
		protected virtual void OnFieldChanged(FieldChangedEventArgs eventArgs)
		{
			FieldChanged?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// Commits any changed made to the model.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Cannot find cause or workaround " +
			"for error indicated. Workaround attempts have not worked.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Cannot find cause or workaround " +
			"for error indicated. Workaround attempts have not worked.")]
		protected override void PerformCommitChanges()
		{
		}

		/// <summary>
		/// Notifies the named property on the node and on all output connected nodes.
		/// </summary>
		/// <param name="node">Node whose property is notified.</param>
		/// <param name="expression">Name of the property to notify.</param>
		private static void NotifyDiagramNodeProperties(ViewDiagramNode node, string expression)
		{
			// The node is notified before its outputs, so a chain A -> B -> C raises A, then B,
			// then C. The recursion keeps no visited set, so a node reachable by two paths is
			// notified once per path, and a cycle in the outbound links never ends.
			node.RaisePropertyChanged(expression);
			foreach (ViewDiagramNode outputNode in node.OutboundConnectedNodes)
				NotifyDiagramNodeProperties(outputNode, expression);
		}

		/// <summary>
		/// Handles the event raised when the display field value collection is changed.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="eventArgs">Event data.</param>
		private void OnDisplayFieldValueCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
		{
			// Every collection change, including a reset or an edit that restores the old value,
			// is reported as a change, so the designer marks the work unsaved before any node
			// refresh or FieldChanged subscriber runs.
			ChangeMonitor.RaiseChangeDetectedEvent();
			// Only diagram-node providers have downstream nodes to refresh; for any other provider
			// the change is still reported and FieldChanged still raised.
			if (ViewElementFieldValueProvider is ViewElementDiagramNode viewElementNode)
			{
				NotifyDiagramNodeProperties(viewElementNode, viewElementNode.GetPropertyName(node => node.BehaviorAccessElementName));
			}

			// The sender is cast rather than the captured collection being used, so the handler
			// assumes every subscribed collection is a FieldPropertyValueCollection; any other
			// sender type throws InvalidCastException here.
			var fieldPropertyValue = (FieldPropertyValueCollection)sender;
			OnFieldChanged(new FieldChangedEventArgs(fieldPropertyValue.DisplayFieldDetail));
		}

		#endregion
	}
}
