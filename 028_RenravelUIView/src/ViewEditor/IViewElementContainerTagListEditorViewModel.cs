namespace Renravel.UI.View.ViewEditor
{
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using JetBrains.Annotations;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the view element container tag list editor
    /// </summary>
    public interface IViewElementContainerTagListEditorViewModel : EntityEditor.ITagListEditorViewModel<MiriRa.View.IViewElementContainerDefinition>
    {

    }
}
