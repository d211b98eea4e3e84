/*
 * Declares a data editor for one script, holding its text and group beside a settable view element
 * definition.
 */
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IScriptEditorViewModel : IDataEditorViewModel
    {
        IViewElementDefinition ViewElementDefinition { get; set; }
        string Group { get; set; }
        string Script { get; set; }
    }
}
