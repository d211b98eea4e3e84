/*
 * Declares the properties editor for a view. It reaches the view definition through an
 * IViewDefinitionProvider and holds a ChangeMonitor plus the library and project definitions.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditor
{
    public interface IViewPropertiesEditorViewModel : 
        IDataEditorViewModel
    {
        ChangeMonitor ChangeMonitor { get; set; }
        ILibraryDefinition LibraryDefinition { get; set; }
        IProjectDefinition ProjectDefinition { get; set; }
        IViewDefinitionProvider ViewDefinitionProvider { get; set; }
    }
}
