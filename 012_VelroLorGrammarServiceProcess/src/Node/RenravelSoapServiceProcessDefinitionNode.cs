/*
 * Abstract Renravel SOAP definition that is parsed entirely by
 * SoapServiceProcessDefinitionNodeBase.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RenravelSoapServiceProcessDefinitionNode : SoapServiceProcessDefinitionNodeBase
{
}
