/*
 * Hosts a software-rendered CEF browser inside a WPF content control and shows the browser's page
 * image as the control's Content. The inner browser's load, size and image events are raised again
 * as bubbling routed events through the Dispatcher. The constructor creates the inner browser and
 * hooks its handlers. ArrangeOverride passes each positive layout size to the browser and keeps
 * calling CreateSoftwareRendered until it succeeds. Restart shows a frozen copy of the last frame,
 * rebuilds the inner browser with the old size and request handler, and brings the live image back
 * once a real page has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Renravel.Common.Extension;

namespace Renravel.UI.Common.UserControls.WebViewer {

#region Imports

#endregion

	public class WebViewer : ContentControl, IDisposable {
#region Enums

#endregion

#region Variables

#region Public
	
		public static readonly RoutedEvent ImageBufferUpdatedEvent = EventManager.RegisterRoutedEvent("ImageBufferUpdated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WebViewer));

		public static readonly RoutedEvent BrowserSizeUpdatedEvent = EventManager.RegisterRoutedEvent("BrowserSizeUpdated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WebViewer));

		public static readonly RoutedEvent LoadCompletedEvent = EventManager.RegisterRoutedEvent("LoadCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WebViewer));
		
		public static readonly RoutedEvent LoadStartedEvent = EventManager.RegisterRoutedEvent("LoadStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WebViewer));

		/// <summary>
		/// The change callback pushes each new value onto the current inner browser, and Restart
		/// copies the value onto the replacement browser.
		/// </summary>
		public static readonly DependencyProperty RequestHandlerProperty = DependencyProperty.Register("RequestHandler", typeof(ICefRequestHandler), typeof(WebViewer), new PropertyMetadata(null, RequestHandlerPropertyChanged));
#endregion

#region Protected

#endregion

#region Private

	private WpfCefBrowser webBrowser;
	/// <summary>
	/// True once CreateSoftwareRendered has returned true for the current inner browser; until
	/// then, each arrange with a usable size tries again.
	/// </summary>
	private bool _isRendering;

#endregion

#endregion

#region Events
		/// <summary>
		/// Occurs when the browser view image is updated.
		/// </summary>
		public event RoutedEventHandler ImageBufferUpdated {
			add { AddHandler(ImageBufferUpdatedEvent, value); }
			remove { RemoveHandler(ImageBufferUpdatedEvent, value); }
		}

		/// <summary>
		/// Occurs when the browser runtime size has been updated.
		/// </summary>
		public event RoutedEventHandler BrowserSizeUpdated {
			add { AddHandler(BrowserSizeUpdatedEvent, value); }
			remove { RemoveHandler(BrowserSizeUpdatedEvent, value); }
		}

		/// <summary>
		/// Occurs when the browser has completed loading.
		/// </summary>
		public event RoutedEventHandler LoadCompleted {
			add { AddHandler(LoadCompletedEvent, value); }
			remove { RemoveHandler(LoadCompletedEvent, value); }
		}

		/// <summary>
		/// Occurs when the browser has started loading.
		/// </summary>
		public event RoutedEventHandler LoadStarted {
			add { AddHandler(LoadStartedEvent, value); }
			remove { RemoveHandler(LoadStartedEvent, value); }
		}
#endregion

#region Properties
		
		/// <summary>
		/// This property and ElementLocatorScriptGenerator only forward to the current inner
		/// browser, and Restart copies neither of them to the browser it creates.
		/// </summary>
		public Action<string> ElementLocatorCallbackAction {
			get => webBrowser.ElementLocatorCallbackAction;
			set => webBrowser.ElementLocatorCallbackAction = value;
		}

		public Func<System.Windows.Point, string> ElementLocatorScriptGenerator {
			get => webBrowser.ElementLocatorScriptGenerator;
			set => webBrowser.ElementLocatorScriptGenerator = value;
		}

		public ICefRequestHandler RequestHandler {
			get => ((ICefRequestHandler)GetValue(RequestHandlerProperty));
			set => SetValue(RequestHandlerProperty, value);
		}

		/// <summary>
		/// Gets a value indicating if the browser is initialized.
		/// </summary>
		public bool IsBrowserInitialized {
			get { return webBrowser.IsInitialized; }
		}

		/// <summary>
		/// Gets a value indicating if the browser is loading.
		/// </summary>
		public bool IsLoading {
			get { return webBrowser.IsLoading; }
		}
#endregion

#region Methods

#region Public

		public WebViewer() {
			// Marks the control as taking the Enter key itself instead of leaving it to keyboard
			// navigation.
			KeyboardNavigation.SetAcceptsReturn(this, true);
			
			// The inner browser must exist before any forwarding property is read, because those
			// getters dereference it directly.
			this.InitializeComponents();
		}

		/// <summary>
		/// Releases all resources used by this <see cref="WebViewer"/> object.
		/// </summary>
		public void Dispose() {
			DisposeComponents();
		}

		/// <summary>
		/// Does nothing when there is no inner browser; otherwise it swaps in a new one without
		/// leaving the view blank.
		/// </summary>
		public void Restart() {
			if(webBrowser != null) {
				
				var size = webBrowser.BrowserSize;
				
				// A cloned snapshot of the current frame stays on screen while the old browser is
				// disposed and its replacement starts up.
				Content = new Image() {
					Focusable = false,
					Source = webBrowser.BrowserPageImage.Source.Clone(),
					HorizontalAlignment = HorizontalAlignment.Left,
					VerticalAlignment = VerticalAlignment.Top,
					Stretch = Stretch.None
				};
				
				RenderOptions.SetBitmapScalingMode(((Image) Content), BitmapScalingMode.HighQuality);
				
				DisposeComponents();
				InitializeComponents();
				
				// Rendering starts right away at the previous size rather than waiting for the
				// next arrange, so the new browser matches the snapshot.
				webBrowser.SetSize(size);
				webBrowser.RequestHandler = RequestHandler;
				_isRendering = webBrowser.CreateSoftwareRendered();
				// Subscribed only for this restart; OnRestartLoadEnded removes itself after the
				// first real page load.
				webBrowser.LoadEnd += OnRestartLoadEnded;
			}
		}

		/// <summary>
		/// Displays the DevTools (inspector) window.
		/// </summary>
		public void ShowDevTools() {
			if(webBrowser != null) {
				webBrowser.ShowDevTools();
			}
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			
			// Shows the live page image from the inner browser as the control's content.
			Content = webBrowser.BrowserPageImage;
		}
		
		public void ExecuteJavaScript(string script) {
			if(webBrowser != null) {
				webBrowser.ExecuteJavaScript(script);
			}
		}

		public void ExecuteJavaScript(string script, Action<string> callback) {
			if(webBrowser != null) {
				webBrowser.ExecuteJavaScript(script, callback);
			}
		}

		public void Navigate(string navigateToUrl) {
			// The URL is trimmed, and one that is empty after trimming is ignored.
			if(webBrowser != null && !string.IsNullOrEmpty(navigateToUrl.Trim())) {
				webBrowser.Navigate(navigateToUrl.Trim());
			}
		}

		public void Load(string content) {
			if(webBrowser != null) {
				webBrowser.Load(content);
			}
		}

		/// <summary>
		/// For example, the first arrange at 800x600 calls SetSize and then CreateSoftwareRendered;
		/// once that returns true, later arranges only call SetSize. Zero-width or zero-height
		/// sizes are skipped.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds) {
			var size = base.ArrangeOverride(arrangeBounds);
			
			if(webBrowser.BrowserPageImage != null && size.Width > 0 && size.Height > 0) {
				if(_isRendering == false) {
				
					webBrowser.SetSize(size);
					_isRendering = webBrowser.CreateSoftwareRendered();
				}else {
					webBrowser.SetSize(size);
				}
			}
			
			return size;
		}

		private static void RequestHandlerPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			var br = ((WebViewer) o);
			br.webBrowser.RequestHandler = br.RequestHandler;
		}
		
#endregion

#region Private

	/// <summary>
	/// Unhooks the handlers before disposing, so events raised during or after disposal no longer
	/// reach this control; the field is then overwritten by InitializeComponents or left in place.
	/// </summary>
	private void DisposeComponents() {
		if(webBrowser != null) {
			webBrowser.LoadStart -= OnLoadStarted;
			webBrowser.LoadEnd -= OnLoadEnded;
			webBrowser.ImageBufferUpdated -= OnImageBufferUpdated;
			webBrowser.BrowserSizeUpdated -= OnBrowserSizeUpdated;
			
			webBrowser.Dispose();
		}
	}

	private void InitializeComponents() {
		webBrowser = new WpfCefBrowser(this);
		webBrowser.LoadStart += OnLoadStarted;
		webBrowser.LoadEnd += OnLoadEnded;
		webBrowser.ImageBufferUpdated += OnImageBufferUpdated;
		webBrowser.BrowserSizeUpdated += OnBrowserSizeUpdated;
	}

	#region Events handling

	private void OnRestartLoadEnded(object o, LoadEndEventArgs @as) {
		// The load of about:blank is skipped, so the snapshot stays up until a real page finishes;
		// the handler then unsubscribes so the swap happens once.
		if(@as.Frame.Url != "about:blank") {
			webBrowser.LoadEnd -= OnRestartLoadEnded;
			// The Content change is posted to the Dispatcher because the change to Content is made
			// through the Dispatcher rather than directly in the handler.
			Dispatcher.QueueAction(() => { Content = webBrowser.BrowserPageImage; });
		}
	}

	private void OnImageBufferUpdated(object o, EventArgs @as) {
		// This handler and the three below share one pattern: each browser notification is turned
		// into its matching routed event, raised through the Dispatcher with this control as the
		// source.
		Dispatcher.ExecAction(() => {
			RaiseEvent(new RoutedEventArgs(ImageBufferUpdatedEvent, this));
		});
	}

	private void OnBrowserSizeUpdated(object o, EventArgs @as) {
		Dispatcher.ExecAction(() => { RaiseEvent(new RoutedEventArgs(BrowserSizeUpdatedEvent, this)); });
	}

	private void OnLoadEnded(object o, LoadEndEventArgs @as) {
		Dispatcher.ExecAction(() => { RaiseEvent(new RoutedEventArgs(LoadCompletedEvent, this)); });
	}

	private void OnLoadStarted(object o, LoadStartEventArgs @as) {
		Dispatcher.ExecAction(() => { RaiseEvent(new RoutedEventArgs(LoadStartedEvent, this)); });
	}

	#endregion

#endregion

#endregion
	}
}
