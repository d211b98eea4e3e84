/*
 * Exposes one settable view definition to whoever holds this provider.
 */
using MiriRa.View;

namespace Renravel.UI.View.ViewEditor
{
    public interface IViewDefinitionProvider
    {
        IViewDefinition ViewDefinition { get; set; }
    }
}
