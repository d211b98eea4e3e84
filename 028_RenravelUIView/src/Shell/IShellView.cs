using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Shell
{
    /// <summary>
    /// The studio's main window; it holds the primary workspace, dialog, message and hidden regions.
    /// </summary>
    public interface IShellView : IView
    {
    }
}
