/*
 * Base interface for every instruction node. Each node links to its previous and next nodes and to
 * the root of its children, keeps the process node, path and scope registry it came from, and
 * accepts instruction visitors.
 */
#region

using Renravel.Common.Attribute;
using ActiproSoftware.Text.Parsing;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// UsedImplicitly marks the interface as used even where nothing references it directly.
    /// </summary>
    [UsedImplicitly]
    public interface IInstructionNode
    {
        IInstructionNode ChildInstructionNodeRoot { get; }

        IInstructionNode NextInstructionNode { get; }

        ProcessNodePath NodePath { get; set; }

        IInstructionNode PreviousInstructionNode { get; }

        IProcessNode ProcessNode { get; set; }

        PathScopeRegistry ScopeRegistry { get; set; }

        void Accept(IInstructionNodeVisitor visitor);

        void AppendChildInstruction(IInstructionNode instructionNode, ProcessNodePath processNodePath);

        void AppendImmediateNextInstruction(IInstructionNode instructionNode);

        void AppendNextInstruction(IInstructionNode instructionNode);
    }
}
