/*
 * Marks plain derived process definitions; parsing is inherited unchanged from
 * DerivedProcessDefinitionNodeBase.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DerivedProcessDefinitionNode : DerivedProcessDefinitionNodeBase
    {
    }
}
