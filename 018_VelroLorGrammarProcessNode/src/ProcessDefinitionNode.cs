/*
 * Subtype of ProcessDefinitionNodeBase that adds no members, so all building comes from the base
 * Init.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessDefinitionNode : ProcessDefinitionNodeBase
    {
    }
}
