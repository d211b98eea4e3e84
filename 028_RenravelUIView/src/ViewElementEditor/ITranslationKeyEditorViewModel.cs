/*
 * Declares a data editor for a single translation key string, paired with a settable view element
 * definition.
 */
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface ITranslationKeyEditorViewModel : IDataEditorViewModel
    {
        IViewElementDefinition ViewElementDefinition { get; set; }
        string TranslationKey { get; set; }
    }
}
