/*
 * Hosts the diagram surface for one entity and connects it to its view model. When the data
 * context changes, it installs the arrange command and binds the surface's diagram to the view
 * model's DiagramModel. The surface's size and load events copy its dimensions into the view
 * model, and loading then asks the view model to build the diagram. The expand button moves this
 * control between a tab's content control and an expanded host inside the enclosing entity or
 * enumeration editor view, then runs the view model's expand command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;
using Renravel.UI.View.EnumerationEntityEditor;

namespace Renravel.UI.View.EntityEditor
{
	public partial class EntityDetailDiagramView : ViewUserControlBase, IEntityDetailDiagramView
	{
		public IEntityDetailDiagramViewModel ViewModel
		{
			get { return (IEntityDetailDiagramViewModel) DataContext; }
			set
			{
				if (Equals(ViewModel, value)) return;

				DataContext = value;
				OnPropertyChanged(nameof(ViewModel));
			}
		}

		/// <summary>
		/// Tab content control that held this view before it was expanded;
		/// UnlinkAndShowExpandedDiagram puts the view back into it.
		/// </summary>
		private ContentControl expandedTabControl;
		
		public EntityDetailDiagramView()
		{
			DebugContract.Requires(this);

			InitializeComponent();
			this.DataContextChanged += EntityDetailDiagramViewControl_DataContextChanged;
		}

		private bool LinkAndShowExpandedDiagram<T>(string expandedControlName, string parentExpandedControlName)
			where T : FrameworkElement
		{
			// Returns false when the enclosing TabControl has no child with this name, so the
			// caller can try the other editor type.
			var expandedTabControl = EntityDetailDiagramViewControl.FindParentOfType<TabControl>().FindChildByName<ContentControl>(expandedControlName);

			if (expandedTabControl != null)
			{
				this.expandedTabControl = expandedTabControl;

				var parentView = EntityDetailDiagramViewControl.FindParentOfType<T>();

				// The view is detached from the tab first because a WPF element can have only one
				// logical parent, and making it another control's content while still attached
				// would fail.
				this.expandedTabControl.Content = null;

				var control = parentView.FindName(parentExpandedControlName) as ContentControl;

				if (control != null)
					control.Content = this;

				return true;
			}
			return false;

		}
		private bool UnlinkAndShowExpandedDiagram<T>(string parentExpandedControlName)
			where T : FrameworkElement
		{
			var parentView = EntityDetailDiagramViewControl.FindParentOfType<T>();

			if (parentView != null)
			{
				var control = parentView.FindName(parentExpandedControlName) as ContentControl;

				if (control != null)
				{
					// The expanded host is cleared before the tab takes the view back, for the
					// same single-parent reason.
					control.Content = null;
					if (expandedTabControl != null)
						expandedTabControl.Content = this;
					return true;
				}
				
			}
			return false;
		}

		private void EntityDetailDiagramViewControl_DataContextChanged(object sender, 
			DependencyPropertyChangedEventArgs e)
		{
			if (ViewModel == null) return;

			// LoadNodes in the view model runs this command after placing nodes, so it has to be
			// installed before the diagram loads.
			ViewModel.ArrangeDiagramCommand =
				new Prism.Commands.DelegateCommand(ArrangeDiagramCommand_ExecuteHandler);

			EntityDetailDiagramSurface.SetBinding(Mindscape.WpfDiagramming.DiagramSurface.DiagramProperty, new System.Windows.Data.Binding()
				{
					Source = ViewModel,
					Path = new PropertyPath("DiagramModel"),
					Mode = System.Windows.Data.BindingMode.OneWay,
					NotifyOnTargetUpdated = true
				});
		}

		private void EntityDetailDiagramSurface_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ViewModel.DiagramHeight = e.NewSize.Height;
			ViewModel.DiagramWidth = e.NewSize.Width;
		}

		private void EntityDetailDiagramSurface_Loaded(object sender, RoutedEventArgs e)
		{
			// Sizes are set before LoadDiagram because the view model builds nodes only when both
			// dimensions are positive.
			ViewModel.DiagramHeight = EntityDetailDiagramSurface.ActualHeight;
			ViewModel.DiagramWidth = EntityDetailDiagramSurface.ActualWidth;
			ViewModel.LoadDiagram();
		}

		private void EntityDetailDiagramExpandButton_Click(object sender, RoutedEventArgs e)
		{
			if (!ViewModel.IsExpanded)
			{
				// The entity editor is tried first, and the enumeration editor is used when no
				// matching tab child is found.
				if (!LinkAndShowExpandedDiagram<EntityEditorView>("EntityEditorDiagramTabItemContentControl", "EntityEditorExpandedDiagramControl"))
					LinkAndShowExpandedDiagram<EnumerationEntityEditorView>("EnumerationEntityEditorDiagramTabItemContentControl", "EnumerationEntityEditorExpandedTabControl");
			}
			else
			{
				if (!UnlinkAndShowExpandedDiagram<EntityEditorView>("EntityEditorExpandedDiagramControl"))
					UnlinkAndShowExpandedDiagram<EnumerationEntityEditorView>("EnumerationEntityEditorExpandedTabControl");
			}
			// Runs after the move and toggles IsExpanded, so the check above reads the state from
			// before the toggle.
			ViewModel.ExpandCommand.Execute();
		}

		private void ArrangeDiagramCommand_ExecuteHandler()
		{
			try
			{
				var rect = EntityDetailDiagramSurface.GetViewport();
				// Moves the viewport back to origin 0,0, keeps its current size and resets zoom to
				// 1.
				EntityDetailDiagramSurface.SetViewport(new Rect(0, 0, rect.Width, rect.Height));
				EntityDetailDiagramSurface.Zoom = 1.0;
			}
			catch (System.InvalidOperationException)
			{
				// ignore
			}
		}
	}
}
