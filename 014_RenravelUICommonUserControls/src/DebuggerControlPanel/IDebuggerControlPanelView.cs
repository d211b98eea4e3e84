/*
 * View contract for the debugger control panel, adding no members to IView.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.DebuggerControlPanel
{
    public interface IDebuggerControlPanelView : IView
    {
    }
}
