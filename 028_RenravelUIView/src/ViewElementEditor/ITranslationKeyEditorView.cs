using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the TranslationKeyEditorViewModel view model.
    /// </summary>
    public interface ITranslationKeyEditorView : IView
    {
    }
}
