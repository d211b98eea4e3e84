using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents the top level soap data transfer process element.
    /// </summary>
    public abstract class SoapDataTransferProcessDefinitionNode : ProcessDefinitionNodeBase
    {
    }
}
