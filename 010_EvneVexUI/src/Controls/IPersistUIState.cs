/*
 * Lets a view model hand out an opaque state object and later take one back.
 */
namespace EvneVex.UI.Controls
{
    public interface IPersistUIState
    {
        bool LoadUIStateEnabled { get; set; }
        object SaveUIState();
        void LoadUIState(object state);
    }
}
