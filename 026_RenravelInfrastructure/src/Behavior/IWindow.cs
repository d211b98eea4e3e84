using System;
using System.Windows;

namespace Renravel.Infrastructure.Behavior
{
    /// <summary>
    /// Interface for dialog windows used by the WindowDialogActivationBehavior
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Gets or sets the content of the wrapped object
        /// </summary>
        object Content { get; set; }

        /// <summary>
        /// Gets or sets the owner of the wrapped object
        /// </summary>
        object Owner { get; set; }

        /// <summary>
        /// Gets or sets the style used when rendering the wrapped object.
        /// </summary>
        Style Style { get; set; }

        /// <summary>
        /// Close the underlying window object
        /// </summary>
        void Close();

        /// <summary>
        /// Show the underlying window object
        /// </summary>
        void Show();

        /// <summary>
        /// Represents the method that handles the System.Windows.Window.Closed     event of a     System.Windows.Window.
        /// </summary>
        /// <returns>
        /// The Closed method handler.
        ///            </returns>
        event EventHandler Closed;
    }
}
