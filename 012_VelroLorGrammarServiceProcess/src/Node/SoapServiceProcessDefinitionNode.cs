/*
 * Abstract SOAP service process definition that is parsed entirely by
 * SoapServiceProcessDefinitionNodeBase.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using Irony.Interpreter.Ast;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class SoapServiceProcessDefinitionNode : SoapServiceProcessDefinitionNodeBase
{ 
}
