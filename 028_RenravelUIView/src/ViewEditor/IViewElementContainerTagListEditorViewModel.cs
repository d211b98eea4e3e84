namespace Renravel.UI.View.ViewEditor
{
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using JetBrains.Annotations;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="ViewElementContainerTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IViewElementContainerTagListEditorViewModel : EntityEditor.ITagListEditorViewModel<MiriRa.View.IViewElementContainerDefinition>
    {

    }
}
