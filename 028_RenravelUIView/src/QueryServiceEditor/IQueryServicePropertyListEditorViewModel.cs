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
    /// Defines the view model for the query service property list editor
    /// </summary>
    public interface IQueryServicePropertyListEditorViewModel : IPropertyListEditorViewModel<IQueryServiceDefinition>
    {

    }
}
