/*
 * Hosts a diagram surface and connects it to its view model. When the data context changes, it
 * gives the view model an arrange command that resets the surface viewport and zoom, and it binds
 * the surface's diagram to the view model's DiagramModel. The surface size is pushed into the view
 * model on load and on every resize, and Loaded then asks the view model to build the diagram. The
 * expand button moves this control from a content control inside a tab to an expanded host in the
 * enclosing DataTransferEditorView and back. A field remembers the original host, and the view
 * model's expand command runs after each move.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.DataTransferEditor
{
    /// <summary>
    ///     Interaction logic for DataTransferDetailDiagramView.xaml
    /// </summary>
    public partial class DataTransferDetailDiagramView : ViewUserControlBase, IDataTransferDetailDiagramView
    {
        #region Fields

        /// <summary>
        /// Content control the view was taken out of when it was expanded. It is set only by
        /// TryChangeContentControlParent and read by TryReduceContentControlParent to put the view
        /// back, and it stays null until the first expansion that finds its source.
        /// </summary>
        private ContentControl _sourceContentControl;

        #endregion

        #region Constructors

        public DataTransferDetailDiagramView()
        {
            InitializeComponent();
            // The handler needs the new data context to be a non-null
            // IDataTransferDetailDiagramViewModel, because it uses ViewModel straight away.
            DataContextChanged += OnDataContextChanged;
        }

        #endregion

        #region IDataTransferDetailDiagramView Members

        public IDataTransferDetailDiagramViewModel ViewModel
        {
            // The explicit cast throws InvalidCastException when DataContext holds another type,
            // and yields null when DataContext is null.
            get { return (IDataTransferDetailDiagramViewModel) DataContext; }
            set
            {
                // If the same view model is assigned again, no change notification is raised.
                if (Equals(ViewModel, value))
                {
                }
                else
                {
                    // Assigning DataContext raises DataContextChanged, so OnDataContextChanged
                    // rebinds the surface and replaces the arrange command for the new view model.
                    DataContext = value;
                    OnPropertyChanged(nameof(ViewModel));
                }
            }
        }

        #endregion

        #region Event Handling Members

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The command is built here because it needs the diagram surface. The view model's
            // ArrangeDiagram runs it after placing nodes.
            ViewModel.ArrangeDiagramCommand = new Prism.Commands.DelegateCommand(
                () =>
                {
                    try
                    {
                        // Redo the layout logic.
                        var viewport = DataTransferDetailDiagramSurface.GetViewport();
                        // The view model lays out nodes centred on DiagramWidth and DiagramHeight,
                        // measured from (0,0). Moving the viewport origin to (0,0) at its current
                        // size, and setting zoom to 1, makes that layout appear centred on screen.
                        DataTransferDetailDiagramSurface.SetViewport(new Rect(0, 0, viewport.Width, viewport.Height));
                        DataTransferDetailDiagramSurface.Zoom = 1;
                    }
                    catch (InvalidOperationException)
                    {
                        // Sometimes GetViewport() gets upset if diagram is actually zero sized. Just ignore, it resolves itself.
                    }
                });

            // The binding's Source is the current view model instance, so the surface follows only
            // that instance's DiagramModel until the next data context change. OneWay means the
            // surface never writes back to the view model.
            DataTransferDetailDiagramSurface.SetBinding(
                Mindscape.WpfDiagramming.DiagramSurface.DiagramProperty,
                new Binding
                {
                    Source = ViewModel,
                    Path = new PropertyPath("DiagramModel"),
                    Mode = BindingMode.OneWay,
                    NotifyOnTargetUpdated = true
                });
        }

        private void DataTransferDetailDiagramSurface_SizeChanged(
            object sender,
            SizeChangedEventArgs e)
        {
            // SynchronizeData draws only when both sizes are positive, so these values control
            // whether and where nodes are placed.
            ViewModel.DiagramHeight = e.NewSize.Height;
            ViewModel.DiagramWidth = e.NewSize.Width;
        }

        private void DataTransferDetailDiagramSurface_Loaded(object sender, RoutedEventArgs e)
        {
            // The sizes are set before LoadDiagram because SynchronizeData leaves the diagram
            // empty while either size is zero.
            ViewModel.DiagramHeight = DataTransferDetailDiagramSurface.ActualHeight;
            ViewModel.DiagramWidth = DataTransferDetailDiagramSurface.ActualWidth;

            ViewModel.LoadDiagram();
        }

        private void DataTransferDetailDiagramExpandButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            if (!ViewModel.IsExpanded)
            {
                // IsExpanded still holds the state from before the click, because ExpandCommand,
                // which toggles it, runs only after the move.
                if (
                    !TryChangeContentControlParent<DataTransferEditorView>(
                        "DataTransferEditorDiagramTabItemContentControl",
                        "DataTransferEditorExpandedDiagramControl"))
                    throw new Exception("Expansion failed.");
            }
            else
            {
                // Moves the view out of the expanded host and back into the content control
                // remembered at expansion.
                if (
                    !TryReduceContentControlParent<DataTransferEditorView>(
                        "DataTransferEditorExpandedDiagramControl"))
                    throw new Exception("Reducing failed.");
            }

            ViewModel.ExpandCommand.Execute();
        }

        private bool TryChangeContentControlParent<T>(
            string sourceControlName,
            string destinationControlName)
            where T : FrameworkElement
        {
            // Looks up the source content control by name under the enclosing TabControl. If it is
            // not found, nothing changes and false is returned.
            var contentControl =
                this.FindParentOfType<TabControl>().FindChildByName<ContentControl>(
                    sourceControlName);
            if (contentControl != null)
            {
                _sourceContentControl = contentControl;

                var parentObject = this.FindParentOfType<T>();
                // The old host is emptied before the view is assigned elsewhere, because a WPF
                // element can be the logical child of only one parent.
                _sourceContentControl.Content = null;

                var destinationContentControl =
                    parentObject.FindName(destinationControlName) as ContentControl;
                // The result depends only on whether the source was found, so a destination that
                // can't be found still leads to true.
                if (destinationContentControl != null) destinationContentControl.Content = this;

                return true;
            }

            return false;
        }

        private bool TryReduceContentControlParent<T>(string sourceControlName)
            where T : FrameworkElement
        {
            // If there is no enclosing control of type T, or no control by that name, nothing is
            // moved and false is returned.
            var parentObject = this.FindParentOfType<T>();
            if (parentObject != null)
            {
                var contentControl = parentObject.FindName(sourceControlName) as ContentControl;
                if (contentControl != null)
                {
                    // The expanded host is emptied first so the view is free to become the content
                    // of the remembered source again.
                    contentControl.Content = null;
                    if (_sourceContentControl != null) _sourceContentControl.Content = this;

                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
