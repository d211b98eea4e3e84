/*
 * Hosts a diagram surface and treats the control's DataContext as its view model. InitializeView
 * creates a hierarchical diagram model that reads and moves the surface's viewport, then binds the
 * surface's diagram one-way to that model, so the view model must already be set by then.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using Mindscape.WpfDiagramming;
using PropertyChanged;

namespace Renravel.UI.View.InheritanceDiagram
{
    /// <summary>
    /// Interaction logic for InheritanceDiagramView.xaml
    /// </summary>
    public partial class InheritanceDiagramView : ViewUserControlBase, IInheritanceDiagramView
    {
        public bool IsRelationshipMode { get; set; }

        public IInheritanceDiagramViewModel ViewModel
        {
            // Yields null when DataContext is unset or is not this view model type.
            get { return DataContext as IInheritanceDiagramViewModel; }
            set
            {
                // Equals also treats two nulls as equal, so clearing an already empty view model
                // does nothing.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
            }
        }

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public InheritanceDiagramView()
        {
            InitializeComponent();
        }

        #endregion

        public override void InitializeView()
        {
            base.InitializeView();

            // Throws if no view model is set, since ViewModel is dereferenced directly.
            ViewModel.DiagramModel = new HierarchicalDiagramModel(this.InheritanceDiagramSurface.GetViewport, this.InheritanceDiagramSurface.SetViewport);
            // The path is taken from a lambda rather than typed as text, and NotifyOnTargetUpdated
            // raises TargetUpdated whenever the surface receives a new diagram.
            this.InheritanceDiagramSurface.SetBinding(DiagramSurface.DiagramProperty, new Binding()
            {
                Source = ViewModel,
                Path = new PropertyPath(ViewModel.GetPropertyName(viewModel => viewModel.DiagramModel)),
                Mode = BindingMode.OneWay,
                NotifyOnTargetUpdated = true
            });
        }
    }
}
