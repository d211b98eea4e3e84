namespace Renravel.UI.View.ViewEditorCommon
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using Renravel.Common.Extension;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure.Composition;
    using Renravel.UI.Common;
    using Renravel.UI.View.ViewEditor;
    using Renravel.UI.View.ViewElementPackEditor;
    using Prism.Commands;

    /// <summary>
    /// provides a view for a view editor container
    /// </summary>
    public partial class ViewElementContainerEditorView : ViewUserControlBase, IViewElementContainerEditorView
    {
        /// <summary>
        /// resource key for default diagram surface style
        /// </summary>
        private const string DefaultDiagramSurfaceStyleResourceKey = "DefaultDiagramSurfaceStyle";

        /// <summary>
        /// indicator to track whether view was initialized
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// view updated timer, used to prevent too
        /// many thumbnails update in quick succession
        /// </summary>
        private DispatcherTimer viewUpdatedTimer;

        /// <summary>
        /// indicator to track whether preview is
        /// currently reloading after a size change.
        /// </summary>
        private bool isPreviewResizing;

        /// <summary>
        /// boolean flag tracking whether preview
        /// image source was updated
        /// </summary>
        private bool hasPreviewImageUpdated;

        /// <summary>
        ///  view manager for handling code executed
        /// by UI control events
        /// </summary>
        private ViewElementContainerEditorViewManagerBase viewManager;

        /// <summary>
        /// resource key for binding default diagram surface style
        /// </summary>
        public static ResourceKey DefaultDiagramSurfaceStyleKey => new ComponentResourceKey(typeof(ViewElementContainerEditorView), DefaultDiagramSurfaceStyleResourceKey);

        /// <summary>
        /// view model for this view
        /// </summary>
        public ViewElementContainerEditorViewModelBase ViewModel
        {
            // Yields null when the data context is missing or of another type, so callers before
            // the view model is assigned see null rather than an exception.
            get => DataContext as ViewElementContainerEditorViewModelBase;
            set
            {
                // Skipping an unchanged value avoids resetting the data context, which would
                // rebind every binding in the view.
                if (Equals(ViewModel, value)) return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// initializes a new instance of the ViewElementContainerEditorView class
        /// </summary>
        public ViewElementContainerEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// initializes view
        /// </summary>
        public override void InitializeView()
        {
            // Setup waits for Loaded so the data context and named children exist before the view
            // manager reads them.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// provides disposal logic
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // The live preview is disposed after the base disposal; it is not released by the base
            // class.
            LivePreview.Dispose();
        }

        /// <summary>
        /// sets up preview full screen logic
        /// </summary>
        private void SetUpPreviewFullScreen()
        {
            // executes when browser size is updated
            void BrowserSizeUpdatedHandler(object sender, RoutedEventArgs eventArgs)
            {
                // While the browser reloads at its new size its buffer is not a usable thumbnail,
                // so thumbnail copies pause until PageLoaded clears this flag.
                isPreviewResizing = true;
                InjectViewboxImage();

                // The injected snapshot is hidden until UpdateThumbnail copies fresh pixels and
                // restores its opacity to 1.
                var imageControl = LivePreviewThumbnailViewbox.Child as Image;
                if (imageControl != null) imageControl.Opacity = 0;
            }

            // executes when page is loaded in preview
            void PageLoadedHandler(object sender, RoutedEventArgs args)
            {
                isPreviewResizing = false;
            }

            // executes when preview image buffer is updated
            void ImageBufferUpdatedHandler(object sender, RoutedEventArgs eventArgs)
            {
                hasPreviewImageUpdated = true;
            }

            // copies the latest preview image to the thumbnail
            void UpdateThumbnail()
            {
                // A copy happens only when a new frame arrived, no resize reload is pending and
                // the buffer holds an image; otherwise the tick does nothing.
                if (hasPreviewImageUpdated && !isPreviewResizing && LivePreview.ImageBuffer.Source != null)
                {
                    var sourceBitmap = (WriteableBitmap)LivePreview.ImageBuffer.Source;
                    var imageControl = LivePreviewThumbnailViewbox.Child as Image;
                    if (imageControl != null)
                    {
                        // The first tick allocates a bitmap of the source size; later ticks copy
                        // pixels into it, which assumes the source size has not changed since.
                        if (imageControl.Source == null)
                            imageControl.Source = new WriteableBitmap(sourceBitmap);
                        else
                            BitmapUtil.CopyPixels((BitmapSource)LivePreview.ImageBuffer.Source, (WriteableBitmap)imageControl.Source);

                        imageControl.Opacity = 1;
                    }

                    // Cleared after copying so the 250 ms timer does not recopy an unchanged
                    // frame.
                    hasPreviewImageUpdated = false;
                }
            }

            // exit fullscreen mode
            void ExitFullScreen()
            {
                // unhook events happening in preview because
                // we no longer need them.
                LivePreview.BrowserSizeUpdated -= BrowserSizeUpdatedHandler;
                // Handlers are local functions, so this unsubscribe works only from inside the
                // closure that subscribed them.
                LivePreview.PageLoaded -= PageLoadedHandler;
                LivePreview.ImageBufferUpdated -= ImageBufferUpdatedHandler;

                LivePreviewFullScreen.Visibility = Visibility.Collapsed;

                var imageControl = LivePreviewThumbnailViewbox.Child as Image;
                // Releases the snapshot bitmap before the live preview is moved back into the
                // thumbnail viewbox.
                if (imageControl != null) imageControl.Source = null;
                // The preview must be detached from the full-screen viewbox first, since a WPF
                // element can have only one visual parent.
                LivePreviewFullScreenViewbox.Child = null;
                LivePreviewThumbnailViewbox.Child = LivePreview;

                // The timer is stopped only on exit; entering full screen again creates a new
                // timer and new handlers.
                viewUpdatedTimer.Stop();
            }

            // The snapshot is placed before the preview is moved out, so the thumbnail area is
            // never left empty.
            InjectViewboxImage();

            LivePreview.BrowserSizeUpdated += BrowserSizeUpdatedHandler;
            LivePreview.PageLoaded += PageLoadedHandler;
            LivePreview.ImageBufferUpdated += ImageBufferUpdatedHandler;

            // Thumbnail refreshes are throttled to one every 250 ms however often the image buffer
            // updates.
            viewUpdatedTimer = Dispatcher.CreateTimer(250, UpdateThumbnail, true);

            // Reparenting the preview into the full-screen viewbox shows the same browser instance
            // rather than a second one.
            LivePreviewFullScreenViewbox.Child = LivePreview;

            LivePreviewFullScreen.Visibility = Visibility.Visible;
            // A new command is assigned on each entry so the close button calls the exit function
            // of the current session.
            LivePreviewFullScreen.CloseButtonCommand = new DelegateCommand(ExitFullScreen);
        }

        /// <summary>
        /// injects a copy of the thumbnail image to placeholder
        /// viewbox. This will make it so that the image remains
        /// on the screen while the live preview is shown in
        /// full screen mode
        /// </summary>
        private void InjectViewboxImage()
        {
            // Kept so its bitmap can be released once replaced; the child may still be the live
            // preview, not an Image.
            Image regularImage = LivePreviewThumbnailViewbox.Child as Image;
            Image newImage = new Image()
                                 {
                                     Source = LivePreview.ImageBuffer.Source?.Clone()
                                 };
            RenderOptions.SetBitmapScalingMode(newImage, BitmapScalingMode.HighQuality);

            LivePreviewThumbnailViewbox.Child = newImage;

            // Dropping the old source lets the bitmap of a replaced snapshot be freed.
            if (regularImage != null)
                regularImage.Source = null;
        }

        /// <summary>
        /// executes when developer tools button is clicked
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnDeveloperToolsClick(object o, RoutedEventArgs e)
        {
            LivePreview.ShowDeveloperTools();
        }

        /// <summary>
        /// executes when tab selection changes
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnTabSelectionChanged(object o, SelectionChangedEventArgs e)
        {
            if (BehaviorListTab.IsSelected)
            {
                // NaN means auto height, letting the behaviour and tag tabs size to their content
                // instead of the fixed preview height.
                PreviewBehaviorTabControl.Height = Double.NaN;

                viewManager.UnselectAllNodes();
                // Unselecting nodes can move the selection elsewhere, so the tab is reselected
                // after this handler finishes.
                Dispatcher.QueueAction(() => { BehaviorListTab.IsSelected = true; });
            }
            else if (TagsTab.IsSelected)
            {
                ViewModel.NavigateToTagView();

                PreviewBehaviorTabControl.Height = Double.NaN;

                viewManager.UnselectAllNodes();
                Dispatcher.QueueAction(() => { TagsTab.IsSelected = true; });
            }

            else
            {
                // The preview tab uses a fixed height of 380.
                PreviewBehaviorTabControl.Height = 380;
            }
        }

        /// <summary>
        /// executes when mouse is pressed down on editor area
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnEditAreaMouseDown(object o, MouseButtonEventArgs e)
        {
            viewManager.HandleNonHandleNoContextSwitchMouseDownEvent(o, e);
        }

        /// <summary>
        /// executes when control is loaded
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnLoaded(object o, RoutedEventArgs e)
        {
            // Unsubscribed at once so reloading the control does not run setup again; the flag
            // below also guards against a repeat.
            Loaded -= OnLoaded;

            if (!isInitialized)
            {
                // The manager type follows the view model: view editors get a view editor manager,
                // all others a pack editor manager.
                if (ViewModel is IViewEditorViewModel)
                    viewManager = new ViewEditorViewManager(this);
                else
                    viewManager = new ViewElementPackEditorViewManager(this);
                viewManager.Initialize();

                // Copy, cut and paste are bound only after the manager exists, because those
                // handlers work on its selected nodes.
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnCopy));
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, OnCut));
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPaste));

                // if existing definition exists then initialize
                // designer with it
                if (ViewModel.ExistingModelDefinition != null && !ViewModel.HasInitialPreviewLoaded)
                    ViewModel.RefreshPreview();

                // The manager is passed to the view model only after initialization from an
                // existing definition has run.
                ViewModel.ViewManager = viewManager;

                isInitialized = true;

                // The post-load action runs last, once the view is marked initialized and fully
                // wired.
                var action = ViewModel.PostLoadViewAction;
                if (action != null)
                    action();
            }
        }

        /// <summary>
        /// executes when mouse is pressed on live preview thumbnail
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnLivePreviewMouseDown(object o, MouseButtonEventArgs e)
        {
            // Full screen opens only on a left-button double click; single clicks go to the
            // preview.
            if (e.ClickCount >= 2 && e.LeftButton == MouseButtonState.Pressed)
                SetUpPreviewFullScreen();
        }

        /// <summary>
        /// executes when preview loaded
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnPreviewControlLoaded(object o, RoutedEventArgs e)
        {
            PreviewPlaceholderTextBlock.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// executes when copy is activated
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnCopy(object o, ExecutedRoutedEventArgs e)
        {
            ViewModel.CopySelectedNodes();
        }

        /// <summary>
        /// executes when cut is activated
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnCut(object o, ExecutedRoutedEventArgs e)
        {
            ViewModel.CutSelectedNodes();
        }

        /// <summary>
        /// executes when paste is activated
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnPaste(object o, ExecutedRoutedEventArgs e)
        {
            ViewModel.PerformPaste();
        }
    }
}
