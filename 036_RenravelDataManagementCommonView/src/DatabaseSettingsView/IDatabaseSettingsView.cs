/*
 * Marker contract for the database settings view; adds nothing to IView.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.DataManagement.Common.View.DatabaseSettingsView
{
    public interface IDatabaseSettingsView : IView
    {
    }
}
