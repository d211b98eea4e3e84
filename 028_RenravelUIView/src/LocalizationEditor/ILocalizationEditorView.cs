using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.LocalizationEditor
{
    /// <summary>
    /// The view of the LocalizationEditorViewModel view model.
    /// </summary>
    public interface ILocalizationEditorView : IView
    {
    }
}
