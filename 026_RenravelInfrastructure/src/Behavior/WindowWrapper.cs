using System;
using System.Windows;

namespace Renravel.Infrastructure.Behavior
{
    /// <summary>
    /// Class which accepts an IRegionWindow from the RegionPopupWindowExtensions
    /// and merely passes along those interactions to an actual Window
    /// </summary>
    public class WindowWrapper : IWindow
    {
        /// <summary>
        /// contained Window where requests are merely delegated to
        /// </summary>
        private readonly Window _window;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowWrapper"/> class.
        /// </summary>
        public WindowWrapper()
        {
            // Each wrapper owns exactly one Window. A WPF Window cannot be shown again after
            // Close, so the wrapper cannot be reused once closed.
            _window = new Window();
        }

        /// <summary>
        /// Closes the object being wrapped
        /// </summary>
        public void Close()
        {
            _window.Close();
        }

        /// <summary>
        /// Represents the method that handles the <see cref="E:System.Windows.Window.Closed"/> event of a <see cref="T:System.Windows.Window"/>.
        /// </summary>
        /// <returns>
        /// The Closed method handler.
        ///   </returns>
        public event EventHandler Closed
        {
            // Handlers attach directly to the wrapped Window, so the sender they receive is the
            // Window and not this wrapper.
            add { _window.Closed += value; }
            remove { _window.Closed -= value; }
        }

        /// <summary>
        /// Gets or sets the content of the wrapped object
        /// </summary>
        public object Content
        {
            get { return _window.Content; }
            set { _window.Content = value; }
        }

        /// <summary>
        /// Gets or sets the Window that owns this Window.
        /// </summary>
        /// <returns>
        /// Gets or sets the window that owns this Window. </returns>
        public object Owner
        {
            get { return _window.Owner; }
            // Owner is typed object for the interface. Any value that is not a Window, including
            // null, clears the owner.
            set { _window.Owner = value as Window; }
        }

        /// <summary>
        /// Gets or sets the style used by this Window when it is rendered.
        /// </summary>
        /// <returns>
        /// Gets or sets the style that is used when rendering the window.  This
        /// is a dependency property.
        /// </returns>
        public Style Style
        {
            get { return _window.Style; }
            set { _window.Style = value; }
        }

        /// <summary>
        /// Shows the window
        /// </summary>
        public void Show()
        {
            // Show is modeless and returns at once, without waiting for the window to close.
            _window.Show();
        }

    }
}
