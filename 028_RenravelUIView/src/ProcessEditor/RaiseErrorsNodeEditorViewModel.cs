/*
 * Edits a raise-errors process node whose only editable field is its description: initialization
 * copies the node's description and title into the view model, and UpdateNode writes the
 * description back.
 */
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

using Prism.Commands;



namespace Renravel.UI.View.ProcessEditor
{
    public class RaiseErrorsNodeEditorViewModel
            : ProcessNodeViewModelBase, IRaiseErrorsNodeEditorViewModel
    {
        public RaiseErrorsNodeEditorViewModel (IRaiseErrorsNodeEditorView view)
                : base(view)
        {
        }

        protected override void UpdateNode ()
        {
            SourceNode.Description = Description;
        }

        protected override void InitializeNodeEditorViewModel ()
        {
            Title = "Raise Errors";
            Description = SourceNode.Description;
        }
    }
}
