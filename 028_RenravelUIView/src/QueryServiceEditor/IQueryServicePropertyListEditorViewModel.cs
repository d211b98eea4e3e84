namespace Renravel.UI.View.QueryServiceEditor
{
    using System.Collections.ObjectModel;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.Region;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.QueryService;
    using Renravel.UI.View.EntityEditor;
    using Renravel.UI.View.QueryServiceEditor.PropertyEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="QueryServicePropertyListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IQueryServicePropertyListEditorViewModel : IPropertyListEditorViewModel<IQueryServiceDefinition>
    {

    }
}
