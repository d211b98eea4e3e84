/*
 * Hosts a diagram surface bound one-way to the view model's DiagramModel, and moves itself between
 * a tab's content control and an expanded area of the enclosing ViewElementEditorView. On a data
 * context change the view gives the view model an arrange command and rebinds the surface. Load
 * and resize push the surface size into the view model, and load then builds the diagram. The host
 * found on expansion is kept in a field so that collapsing can put the view back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Common;
using Renravel.Infrastructure.Composition;
using MiriRa.Common;
using Renravel.UI.Common.UserControls;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.FlowDiagrams;
using Mindscape.WpfDiagramming.Foundation;

namespace Renravel.UI.View.ViewElementEditor
{
    public class StaticUiParameterEditorType
    {
        public string Name { get; set; }
        public bool DisplayDescription { get; set; }

        public StaticUiParameterEditorType(string name, bool displayDescription)
        {
            Name = name;
            DisplayDescription = displayDescription;
        }
    }

    /// <summary>
    /// Interaction logic for ViewElementDetailDiagramView.xaml
    /// </summary>
    public partial class ViewElementDetailDiagramView : ViewUserControlBase, IViewElementDetailDiagramView
    {
        new public IViewElementDetailDiagramViewModel ViewModel
        {
            get { return (IViewElementDetailDiagramViewModel)DataContext; }
            set
            {
                if (Equals(ViewModel, value)) return;
                DataContext = value;
            }
        }

        #region Fields

        /// <summary>
        /// Host that held this view before expansion; it stays null until the first successful
        /// expansion, and in that case collapsing only empties the expanded area.
        /// </summary>
        private ContentControl _viewElementDetailDiagramHostContent;

        #endregion

        #region Constructors

        public ViewElementDetailDiagramView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }
        #endregion

        /// <summary>
        /// Empties the named control inside the enclosing TabControl before setting this view as
        /// the content of replaceName in the nearest T ancestor, because a WPF element can be the
        /// content of only one parent at a time. Returns true once the host is found, even when
        /// replaceName is not a content control.
        /// </summary>
        private bool FindAndReplaceContent<T>(string findName, string replaceName) where T : FrameworkElement
        {
            var parent = this.FindParentOfType<TabControl>();
            var content = parent.FindChildByName<ContentControl>(findName);
            if (content != null)
            {
                _viewElementDetailDiagramHostContent = content;
                var parentViewElementEditorView = this.FindParentOfType<T>();

                _viewElementDetailDiagramHostContent.Content = null;

                if (parentViewElementEditorView.FindName(replaceName) is ContentControl replaceContent)
                {
                    replaceContent.Content = this;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reverses FindAndReplaceContent; returns false and moves nothing when there is no T
        /// ancestor or the name is not a content control.
        /// </summary>
        private bool ReturnViewElementDetailDiagramView<T>(string findName) where T : FrameworkElement
        {
            var parentViewElementEditorView = this.FindParentOfType<T>();
            if (parentViewElementEditorView != null)
            {
                if (
                    parentViewElementEditorView.FindName(findName) is
                        ContentControl viewElementExpandedEditorDiagram)
                {
                    viewElementExpandedEditorDiagram.Content = null;
                    if (_viewElementDetailDiagramHostContent != null)
                    {
                        _viewElementDetailDiagramHostContent.Content = this;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The arrange command handed over here is executed by the view model's layout code after
        /// it positions nodes, so it must exist before the first build.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel.ArrangeDiagramCommand = new Prism.Commands.DelegateCommand(ArrangeDiagram);
            ViewElementDetailDiagramSurface.SetBinding(DiagramSurface.DiagramProperty, new Binding
            {
                Source = ViewModel,
                Path = new PropertyPath("DiagramModel"),
                Mode = BindingMode.OneWay,
                NotifyOnTargetUpdated = true
            });
        }

        /// <summary>
        /// Returns the viewport to the origin with its current size and zoom 1; an
        /// InvalidOperationException from the surface is swallowed so the layout that triggered it
        /// carries on.
        /// </summary>
        private void ArrangeDiagram()
        {
            try
            {
                var viewport = ViewElementDetailDiagramSurface.GetViewport();
                ViewElementDetailDiagramSurface.SetViewport(new Rect(0, 0, viewport.Width, viewport.Height));
                ViewElementDetailDiagramSurface.Zoom = 1;
            }
            catch (InvalidOperationException)
            {
            }

        }

        /// <summary>
        /// Only updates the size used for centring; it does not rebuild the diagram.
        /// </summary>
        private void OnViewElementDefinitionDiagramSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ViewModel.DiagramHeight = e.NewSize.Height;
            ViewModel.DiagramWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Size is copied first because the view model builds nothing while either dimension is
        /// zero.
        /// </summary>
        private void OnViewElementDefinitionDiagramLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.DiagramHeight = ViewElementDetailDiagramSurface.ActualHeight;
            ViewModel.DiagramWidth = ViewElementDetailDiagramSurface.ActualWidth;
            ViewModel.LoadDiagram();
        }

        /// <summary>
        /// IsExpanded is read before ExpandCommand runs, so false means the view still sits in its
        /// tab; a failed move throws and the flag is not toggled.
        /// </summary>
        private void OnExpandButtonClick(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsExpanded)
            {
                if (!FindAndReplaceContent<ViewElementEditorView>("ViewElementEditorDiagramTabItemContentControl",
                    "ViewElementEditorExpandedDiagramControl"))
                {
                    throw new Exception("Expansion failed.");
                }
            }
            else
            {
                if (!ReturnViewElementDetailDiagramView<ViewElementEditorView>("ViewElementEditorExpandedDiagramControl"))
                {
                    throw new Exception("Reducing failed.");
                }
            }

            ViewModel.ExpandCommand.Execute();
        }
    }
}
