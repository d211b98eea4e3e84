/*
 * Adds nothing to ProcessDefinitionNodeBase; its distinct type is what lets ProcessRootNode's cast
 * single it out.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RestDataTransferProcessDefinitionNode : ProcessDefinitionNodeBase
    {
    }
}
