/*
 * Code-behind for the process explorer view. Its DataContext serves as the view model.
 * InitializeView must run after ViewModel is assigned. It creates the diagram model, wired to the
 * surface's viewport accessors, and binds the surface's Diagram to the view model's DiagramModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using Mindscape.WpfDiagramming;
using Prism.Events;
using Prism.Regions;

namespace Renravel.UI.View.ProcessExplorer
{
  public partial class ProcessExplorerView : ViewUserControlBase, IProcessExplorerView
  {
    public IProcessExplorerViewModel ViewModel
    {
      get => (IProcessExplorerViewModel)DataContext;
      set
      {
        // Assigning the same view model skips both the DataContext reset and the change
        // notification.
        if (Equals(ViewModel, value))
        {
          return;
        }
        DataContext = value;

        OnPropertyChanged(() => ViewModel);
      }
    }
    
    public ProcessExplorerView()
    {
      InitializeComponent();
    }

    public override void InitializeView()
    {
      // The diagram model receives the surface's viewport getter and setter, so the model can read
      // and restore the visible area.
      ViewModel.DiagramModel = new HierarchicalDiagramModel(ProcessExplorerDiagramSurface.GetViewport, ProcessExplorerDiagramSurface.SetViewport);
      
      // One-way binding: replacing DiagramModel on the view model swaps the surface's diagram, but
      // changes never flow back.
      ProcessExplorerDiagramSurface.SetBinding(DiagramSurface.DiagramProperty, new Binding
      {
        Source = ViewModel,
        Path = new PropertyPath(ViewModel.GetPropertyName(viewModel => viewModel.DiagramModel)),
        Mode = BindingMode.OneWay,
        NotifyOnTargetUpdated = true
      });
    }
  }
}
