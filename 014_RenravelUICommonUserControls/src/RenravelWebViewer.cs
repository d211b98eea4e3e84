using Renravel.Common.Extension;
using Renravel.Common.Utility;
using MiriRa.View;
using MiriRa.View.Preview;
using Renravel.UI.Common.UserControls.WebViewer;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.Common.UserControls
{
	/// <summary>
	/// The RenravelWebViewer web browser widget, utilized to render Renravel preview content.
	/// </summary>
	[TemplatePart(Name = "PreviewWebView", Type = typeof(WebViewer.WebViewer))]
	public partial class RenravelWebViewer : Control, IDisposable
	{
		#region Event Declarations

		/// <summary>
		/// Event: A routed event that is raised when the image buffer is updated.
		/// </summary>
		public static readonly RoutedEvent ImageBufferUpdatedEvent = EventManager.RegisterRoutedEvent("ImageBufferUpdated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenravelWebViewer));
		public event RoutedEventHandler ImageBufferUpdated
		{
			add { AddHandler(ImageBufferUpdatedEvent, value); }
			remove { RemoveHandler(ImageBufferUpdatedEvent, value); }
		}

		/// <summary>
		/// Event: A routed event that is raised when the browser size is updated.
		/// </summary>
		public static readonly RoutedEvent BrowserSizeUpdatedEvent = EventManager.RegisterRoutedEvent("BrowserSizeUpdated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenravelWebViewer));
		public event RoutedEventHandler BrowserSizeUpdated
		{
			add { AddHandler(BrowserSizeUpdatedEvent, value); }
			remove { RemoveHandler(BrowserSizeUpdatedEvent, value); }
		}

		/// <summary>
		/// Event: A routed event that is raised when the browser finishes loading a page.
		/// </summary>
		public static readonly RoutedEvent PageLoadedEvent = EventManager.RegisterRoutedEvent("PageLoaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RenravelWebViewer));
		public event RoutedEventHandler PageLoaded
		{
			add { AddHandler(PageLoadedEvent, value); }
			remove { RemoveHandler(PageLoadedEvent, value); }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Starts signaled so the first load proceeds; each load waits on it and
		/// WebView_OnPageLoaded sets it again, so only one navigation is in flight at a time.
		/// </summary>
		private readonly AutoResetEvent ResetEvent = new AutoResetEvent(true);
		/// <summary>
		/// Stays false until a page has finished loading, so the first preview has no earlier frame
		/// to copy into the thumbnail.
		/// </summary>
		private bool _pageLoaded = false;

		//Backing fields for named template parts, see OnApplyTemplate
		private WebViewer.WebViewer _previewWebView;
		private Image _thumbnailImage;

		//A queue of pending actions to execute upon the future completion of navigation
		private List<Action> PendingActions { get; set; } = new List<Action>();

		#endregion

		#region Properties

		/// <summary>
		/// A direct delegate to WebViewer.ElementLocatorCallbackAction. 
		/// See WebViewer.
		/// </summary>
		public Action<string> ElementLocatorCallbackAction
		{
			// These delegates read the template part directly, so they fail before OnApplyTemplate
			// has run.
			get => _previewWebView.ElementLocatorCallbackAction;
			set => _previewWebView.ElementLocatorCallbackAction = value;
		}

		/// <summary>
		/// A direct delegate to WebViewer.ElementLocatorScriptGenerator. 
		/// See WebViewer.
		/// </summary>
		public Func<Point, string> ElementLocatorScriptGenerator
		{
			get => _previewWebView.ElementLocatorScriptGenerator;
			set => _previewWebView.ElementLocatorScriptGenerator = value;
		}

		/// <summary>
		/// A direct delegate to WebViewer.RequestHandler. 
		/// See WebViewer.
		/// </summary>
		public static readonly DependencyProperty RequestHandlerProperty = DependencyProperty.Register("RequestHandler", typeof(ICefRequestHandler), typeof(RenravelWebViewer),
			new PropertyMetadata(null, delegate (DependencyObject o, DependencyPropertyChangedEventArgs e)
			   {
					RenravelWebViewer webViewer = (RenravelWebViewer)o;

					// Before the template is applied the handler is only stored; OnApplyTemplate
					// copies it across later.
					if (webViewer._previewWebView != null)
					{
						webViewer._previewWebView.RequestHandler = (ICefRequestHandler)e.NewValue;
					}
				}));
		public ICefRequestHandler RequestHandler
		{
			get { return (ICefRequestHandler)GetValue(RequestHandlerProperty); }
			set { SetValue(RequestHandlerProperty, value); }
		}

		/// <summary>
		/// A direct reference to the web viewer's image buffer.
		/// </summary>
		public Image ImageBuffer => (Image)_previewWebView?.Content;

		#endregion

		#region Constructors
		/// <summary>
		/// Create an instance of a RenravelWebViewer.
		/// </summary>
		public RenravelWebViewer()
			: base()
		{
		}
		#endregion

		#region Method Overrides

		/// <summary>
		/// Subscribe to the current web viewer encapsulated by the control, when template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			//Find named template parts in the style template using the appropriate keys.
			_previewWebView = (WebViewer.WebViewer)GetTemplateChild("PreviewWebView");
			_thumbnailImage = (Image)GetTemplateChild("PreviewThumbnailImage");

			if (_previewWebView != null)
			{
				//Assign backing properties to the internal control
				if (RequestHandler != null)
				{
					_previewWebView.RequestHandler = RequestHandler;
				}

				// The browser starts hidden so no blank frame shows before the first render.
				_previewWebView.Opacity = 0;

				_previewWebView.ImageBufferUpdated += WebView_OnImageBufferUpdated;
				_previewWebView.BrowserSizeUpdated += WebView_OnBrowserSizeUpdated;
				// Page completion drives PendingActions and releases ResetEvent; without this
				// handler every later load would block on WaitOne.
				_previewWebView.LoadCompleted += WebView_OnPageLoaded;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Load a preview content item into the encapsulated WebViewer.
		/// </summary>
		public void LoadPreviewContent(PreviewContent previewContent, string contentTheme, string contentLocale, int desiredHeight, int desiredWidth)
		{
			// Calls made while the browser is uninitialized or still loading are dropped, not
			// queued.
			if (!_previewWebView.IsBrowserInitialized || _previewWebView.IsLoading)
			{
				return;
			}

			// Blocks the calling thread until the previous navigation completes; ResetEvent is
			// released only by WebView_OnPageLoaded.
			ResetEvent.WaitOne();

			//We set the backing image to the thumbnail image, so we can refresh the preview without showing a white frame
			if (ImageBuffer.Source != null && _pageLoaded)
			{
				// Copies the current frame into the thumbnail so the old render stays visible
				// while the new page loads, instead of a white frame.
				_thumbnailImage.Source = ImageBuffer.Source.CloneCurrentValue();
				_thumbnailImage.Visibility = Visibility.Visible;
			}

			// An unset or non-convertible size counts as 0, so any positive desired size triggers
			// a resize.
			if (!ValueTypeUtil.TryConvert(GetValue(HeightProperty), out int actualHeight))
			{
				actualHeight = 0;
			}

			if (!ValueTypeUtil.TryConvert(GetValue(WidthProperty), out int actualWidth))
			{
				actualWidth = 0;
			}

			// Resizing only when the size differs avoids raising BrowserSizeUpdated and hiding the
			// browser on every refresh.
			if (actualHeight != desiredHeight || actualWidth != desiredWidth)
			{
				SetCurrentValue(HeightProperty, Convert.ToDouble(desiredHeight));
				SetCurrentValue(WidthProperty, Convert.ToDouble(desiredWidth));

				RaiseEvent(new RoutedEventArgs(BrowserSizeUpdatedEvent, this));

				// Hides the browser after a resize so the stretched or blank frame is not shown
				// until the page renders.
				_previewWebView.Opacity = 0;
			}

			// The action must be queued before Navigate so it is present when the load-completed
			// handler drains the list.
			PendingActions.Add(WebBrowserPageLoadCompleted);
			_previewWebView.Navigate($"renravel:///{previewContent.ContentUrl}");
		}

		/// <summary>
		/// Load an arbitrary file into the encapsulated WebViewer.
		/// </summary>
		public void LoadFile(string filePath)
		{
			if (!_previewWebView.IsBrowserInitialized || _previewWebView.IsLoading)
			{
				return;
			}

			ResetEvent.WaitOne();

			PendingActions.Add(FileLoadCompleted);
			// Files are shown straight away, without the thumbnail cover used for preview content.
			_previewWebView.Opacity = 1;
			_previewWebView.Navigate($"renravel:///{filePath}");
		}

		public void ShowDeveloperTools()
		{
			_previewWebView.ShowDevTools();
		}

		public void RestartBrowser()
		{
			_previewWebView.Restart();
		}


		/// <summary>
		/// Execute javascript on the current page.
		/// </summary>
		/// <param name="script">The javascript to execute.</param>
		public void ExecuteJavaScript(string script)
		{
			_previewWebView.ExecuteJavaScript(script);
		}

		/// <summary>
		/// Execute javascript on the current page.
		/// </summary>
		/// <param name="script">The javascript to execute.</param>
		/// <param name="callback">The callback to handle results of the script, if we expect them.</param>
		public void ExecuteJavaScript(string script, Action<string> callback)
		{
			_previewWebView.ExecuteJavaScript(script, callback);
		}

		/// <summary>
		/// Free the encapsulated web browser and unsubscribe from events.
		/// </summary>
		public void Dispose()
		{
			//Unsubscribe from chromium web browser events
			_previewWebView.ImageBufferUpdated -= WebView_OnImageBufferUpdated;
			// LoadCompleted is left subscribed; only these two handlers are removed here.
			_previewWebView.BrowserSizeUpdated -= WebView_OnBrowserSizeUpdated;

			_previewWebView.Dispose();
		}

		#endregion

		#region Event Delegates

		/// <summary>
		/// Raise the ImageBufferUpdated routed event, to relay the message that an image buffer update has occurred.
		/// </summary>
		private void WebView_OnImageBufferUpdated(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ImageBufferUpdatedEvent, this));
		}

		private void WebView_OnBrowserSizeUpdated(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(BrowserSizeUpdatedEvent, this));
		}

		#endregion

		#region Navigation Callback Delegates

		/// <summary>
		/// Dispatch PendingActions upon the completion of a navigation event.
		/// </summary>
		private void WebView_OnPageLoaded(object sender, RoutedEventArgs e)
		{
			//Dispatch all pending actions
			foreach (var action in PendingActions)
			{
				// Each action is queued on the dispatcher rather than run inline, so it runs after
				// this handler returns.
				Dispatcher.QueueAction(action);
			}

			// Clearing after dispatch means each queued action runs once per navigation.
			PendingActions.Clear();
			// Signals the next LoadPreviewContent or LoadFile call that it may proceed.
			ResetEvent.Set();
		}

		/// <summary>
		/// Hide the thumbnail upon successful rendering of a content view, this prevents the user from seeing a white box when refreshing.
		/// </summary>
		private void WebBrowserPageLoadCompleted()
		{
			_pageLoaded = true;
			// Starts fading out the thumbnail now that the new content has rendered.
			Dispatcher.ExecAction(ThumbnailHideAnimationInit);
			RaiseEvent(new RoutedEventArgs(PageLoadedEvent, this));
		}

		/// <summary>
		/// Raise the PageLoaded event upon load of a page other than content webserver content.
		/// </summary>
		private void FileLoadCompleted()
		{
			_pageLoaded = true;
			RaiseEvent(new RoutedEventArgs(PageLoadedEvent, this));
		}

		/// <summary>
		/// Fades the preview in and the thumbnail out; each animation's Completed handler sets the final state.
		/// </summary>
		private void ThumbnailHideAnimationInit()
		{
			var duration = new Duration(TimeSpan.FromMilliseconds(300));
			if (_previewWebView != null)
			{
				var previewShow = new System.Windows.Media.Animation.DoubleAnimation(0, 1, duration) { FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop };
				previewShow.Completed += PreviewShowAnimationCompleted;
				_previewWebView.BeginAnimation(OpacityProperty, previewShow);
			}
			if (_thumbnailImage != null)
			{
				var thumbnailHide = new System.Windows.Media.Animation.DoubleAnimation(1, 0, duration) { FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop };
				thumbnailHide.Completed += ThumbnailHideAnimationCompleted;
				_thumbnailImage.BeginAnimation(OpacityProperty, thumbnailHide);
			}
		}

		private void ThumbnailHideAnimationCompleted(object sender, EventArgs e)
		{
			// Resets opacity after collapsing so the thumbnail is fully opaque the next time it is
			// shown.
			_thumbnailImage.Visibility = Visibility.Collapsed;
			_thumbnailImage.Opacity = 1;
		}

		private void PreviewShowAnimationCompleted(object sender, EventArgs e)
		{
			_previewWebView.Opacity = 1;
		}

		#endregion
	}

}
