/*
 * Code-behind for the namespace explorer, whose data context is its view model. InitializeView
 * gives the view model a hierarchical diagram model tied to the diagram surface's viewport, then
 * binds the surface's diagram one-way to that model. Selecting a diagram node hands its namespace
 * to the view model.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.View.NamespaceExplorer
{
   /// <summary>
   /// Interaction logic for NamespaceExplorerView.xaml
   /// </summary>
   public partial class NamespaceExplorerView : INamespaceExplorerView
   {
      public INamespaceExplorerViewModel ViewModel
      {
         get => DataContext as INamespaceExplorerViewModel;
         set
         {
            if (ReferenceEquals(ViewModel, value))
            {
               return;
            }
            DataContext = value;
            OnPropertyChanged(() => ViewModel);
         }
      }

      public NamespaceExplorerView()
      {
         this.InitializeComponent();
      }

      public void HandleOnSelectedElementChangedEvent(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
      {
         // Only node selections are handled. Node is cast with as, so a node that is not a
         // NamespaceNode reaches UpdateSelectedNamespace as null.
         if (this.NamespaceExplorerDiagramSurface.SelectedElement is DiagramNodeElement diagramNode)
         {
            ViewModel.UpdateSelectedNamespace(diagramNode.Node as NamespaceNode);
         }
      }

      public override void InitializeView()
      {
         base.InitializeView();

         // Created before the binding below, so the binding finds the model already set. The
         // viewport getter and setter let the model read and move the surface's view.
         ViewModel.DiagramModel = new HierarchicalDiagramModel(NamespaceExplorerDiagramSurface.GetViewport,
            NamespaceExplorerDiagramSurface.SetViewport);

         NamespaceExplorerDiagramSurface.SetBinding(DiagramSurface.DiagramProperty, new Binding
         {
            Source = ViewModel, 
            Path = new PropertyPath(ViewModel.GetPropertyName(viewModel => viewModel.DiagramModel)), 
            Mode = BindingMode.OneWay,
            NotifyOnTargetUpdated = true
         });
      }

      private void OnAddOptionsSelected(object o, RoutedEventArgs s)
      {
         // Unchecks the model-type toggle whenever an add option is chosen.
         SelectedModelTypeButton.IsChecked = false;
      }
   }
}
