using Prism.Regions;

namespace Renravel.Infrastructure.Behavior
{
    public class WindowDialogActivationBehavior : DialogActivationBehavior
    {
        /// <summary>
        /// (Overrides DialogActivationBehavior.CreateWindow) 
        /// Create an IWindow instance.
        /// </summary>
        protected override IWindow CreateWindow()
        {
            // A new wrapper, and with it a new Window, is returned on every call.
            return new WindowWrapper();
        }
    }
}
