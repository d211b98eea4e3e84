/*
 * Marks derived external data transfer process definitions; DerivedProcessDefinitionNodeBase does
 * all the parsing.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DerivedExternalDataTransferProcessDefinitionNode : DerivedProcessDefinitionNodeBase
    {
    }
}
