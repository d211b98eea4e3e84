/*
 * Abstract AST node for API-key security parameters, with all parsing inherited from
 * SecurityParametersBaseNode.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class ApiKeySecurityParametersNode : SecurityParametersBaseNode
{
}
