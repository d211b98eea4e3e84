/*
 * Hands the view model to WPF through DataContext, and InitializeView builds a
 * HierarchicalDiagramModel that reads and writes the diagram surface's viewport through the
 * surface's own GetViewport and SetViewport methods. It then binds the surface's Diagram property
 * to the view model's DiagramModel, so a model later put into that property replaces what the
 * surface shows.
 */
using System;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using System.Windows;
using System.Windows.Data;

namespace Renravel.UI.View.ExternalProcessExplorer
{
    /// <summary>
    /// Interaction logic for ExternalProcessExplorerView.xaml
    /// </summary>
    public partial class ExternalProcessExplorerView : ViewUserControlBase, IExternalProcessExplorerView
    {
        public IExternalProcessExplorerViewModel ViewModel
        {
            // Yields null when DataContext holds anything other than an
            // IExternalProcessExplorerViewModel.
            get { return DataContext as IExternalProcessExplorerViewModel; }
            set
            {
                // An equal value returns early, so DataContext is not reset and no change
                // notification is raised.
                if (Equals(this.ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;
                OnPropertyChanged(() => this.ViewModel);
            }
        }

        public ExternalProcessExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Creates the diagram model and binds the diagram surface to it.
        /// </summary>
        public override void InitializeView()
        {
            // ViewModel must already be set when this runs, because it is dereferenced here and in
            // the binding below.
            this.ViewModel.DiagramModel = new HierarchicalDiagramModel(
                this.ExternalProcessExplorerDiagramSurface.GetViewport,
                this.ExternalProcessExplorerDiagramSurface.SetViewport);
            // The path comes from an expression instead of a literal string, so it follows the
            // property's name; OneWay means the surface never writes back into the view model.
            this.ExternalProcessExplorerDiagramSurface.SetBinding(
                Mindscape.WpfDiagramming.DiagramSurface.DiagramProperty,
                new Binding()
                {
                    Source = this.ViewModel,
                    Path = new PropertyPath(this.ViewModel.GetPropertyName(viewModel => viewModel.DiagramModel)),
                    Mode = BindingMode.OneWay,
                    NotifyOnTargetUpdated = true,
                });
        }
    }
}
