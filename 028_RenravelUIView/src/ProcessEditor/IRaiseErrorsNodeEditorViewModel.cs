namespace Renravel.UI.View.ProcessEditor
{
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Prism.Commands;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the raise errors node editor
    /// </summary>
    public interface IRaiseErrorsNodeEditorViewModel : IProcessNodeViewModel
    {

    }
}
