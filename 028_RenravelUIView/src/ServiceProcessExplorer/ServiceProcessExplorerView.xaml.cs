/*
 * Hosts the diagram surface for the service process explorer and keeps its view model as the
 * DataContext. InitializeView gives the view model a diagram model built on the surface's viewport
 * delegates, then binds the surface's diagram one-way to that model.
 */
using System;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using System.Windows;
using System.Windows.Data;
using Mindscape.WpfDiagramming;
using Renravel.Common.Utility;

namespace Renravel.UI.View.ServiceProcessExplorer
{
	/// <summary>
	/// Interaction logic for ServiceProcessExplorerView.xaml
	/// </summary>
	public partial class ServiceProcessExplorerView : ViewUserControlBase, IServiceProcessExplorerView
	{
		#region Properties

		public IServiceProcessExplorerViewModel ViewModel
		{
			get
			{
				return DataContext as IServiceProcessExplorerViewModel;
			}
			set
			{
				// Assigning the same view model again does nothing, so OnViewModelChanged runs
				// only on a real change.
				if( Equals( ViewModel, value ) )
				{
					return;
				}

				DataContext = value;
				OnViewModelChanged( ViewModel );
			}
		}

		#endregion

		#region Life Cycle

		public ServiceProcessExplorerView()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods  

		public override void InitializeView()
		{
			// DataContext must already hold an IServiceProcessExplorerViewModel here, because
			// ViewModel is null otherwise.
			ViewModel.DiagramModel = new HierarchicalDiagramModel( ServiceProcessExplorerDiagramSurface.GetViewport, ServiceProcessExplorerDiagramSurface.SetViewport );

			// The binding path is taken from the lambda, so it follows a rename of DiagramModel.
			ServiceProcessExplorerDiagramSurface.SetBinding( DiagramSurface.DiagramProperty, new Binding
				{
					Source = ViewModel,
					Path = new PropertyPath( ViewModel.GetPropertyName( viewModel => viewModel.DiagramModel ) ),
					Mode = BindingMode.OneWay,
					NotifyOnTargetUpdated = true
				} );
		}

		#endregion
	}
}
