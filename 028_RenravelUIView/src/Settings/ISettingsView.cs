using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Settings
{
    /// <summary>
    /// The view of the SettingsViewModel view model.
    /// </summary>
    public interface ISettingsView : IView
    {
    }
}
