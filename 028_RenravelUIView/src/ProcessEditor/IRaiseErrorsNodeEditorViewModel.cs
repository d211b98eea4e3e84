namespace Renravel.UI.View.ProcessEditor
{
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Prism.Commands;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="RaiseErrorsNodeEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IRaiseErrorsNodeEditorViewModel : IProcessNodeViewModel
    {

    }
}
