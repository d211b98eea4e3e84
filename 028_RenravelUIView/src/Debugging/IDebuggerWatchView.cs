using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Debugging
{
    /// <summary>
    /// The view of the DebuggerWatchViewModel view model.
    /// </summary>
    public interface IDebuggerWatchView : IView
    {
    }
}
