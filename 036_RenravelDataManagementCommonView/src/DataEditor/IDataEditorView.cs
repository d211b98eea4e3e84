/*
 * Marker contract for the data editor view; adds nothing to IView.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.DataManagement.Common.View.DataEditor
{
    public interface IDataEditorView : IView
    {
    }
}
