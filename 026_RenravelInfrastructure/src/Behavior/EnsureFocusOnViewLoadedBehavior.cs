using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

using Renravel.Infrastructure.Composition;

namespace Renravel.Infrastructure.Behavior
{
    /// <summary>
    /// Places keyboard focus on a region view that is deemed active when the
    /// loaded event of the view raises.  Active views are directly loaded
    /// into a framework element (ie, natively loaded) or by way of a region.
    /// https://www.codeproject.com/articles/38066/wpf-mvvm-loading-modules-into-regions
    /// Active views are directly loaded into a framework element (ie, native
    /// loaded) or by way of a region.
    /// Since the mimimum visual unit is a control, just check if UserControl
    /// is active is all that is required.
    /// </summary>
    public class EnsureFocusOnViewLoadedBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// (Overrides Behavior.OnAttached) - Called after the behavior is attached to an 
        /// `AssociatedElement`, sealing the association.  
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Subscribed here rather than in the constructor because AssociatedObject is only set
            // once the behavior is attached.
            AssociatedObject.Loaded += ViewLoadedFocusEventHandler;
        }


        /// <summary>
        /// (Overrides Behavior.OnDetaching) - Called when the behavior is being detached from 
        /// its `AssociatedObject`, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            // Unsubscribed before the base call, while AssociatedObject is still set, so a
            // detached behavior no longer focuses the view.
            AssociatedObject.Loaded -= ViewLoadedFocusEventHandler;

            base.OnDetaching();
        }


        /// <summary>
        /// Eventhandler for the editor view loaded event.
        /// </summary>
        /// <param name="o">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void ViewLoadedFocusEventHandler(object o, RoutedEventArgs e)
        {
            // Elements that do not implement IView are ignored. For an IView, ViewModel must
            // already be set when the view loads.
            var viewInstance = AssociatedObject as IView;
            if (viewInstance != null &&
                viewInstance.ViewModel.IsActive)
            {
                // Keyboard.Focus does nothing on an element that is not focusable, so Focusable is
                // forced on first.
                AssociatedObject.Focusable = true;
                Keyboard.Focus(AssociatedObject);
            }
        }
    }
}
