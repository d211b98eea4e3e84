/*
 * Abstract Renravel REST definition that is parsed entirely by
 * RestServiceProcessDefinitionNodeBase.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RenravelRestServiceProcessDefinitionNode : RestServiceProcessDefinitionNodeBase
{
}
