/*
 * Declares no members of its own, so all behaviour comes from ProcessDefinitionNodeBase.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExternalDataTransferProcessDefinitionNode : ProcessDefinitionNodeBase
    {
    }
}
