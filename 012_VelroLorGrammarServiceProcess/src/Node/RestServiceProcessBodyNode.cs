/*
 * Abstract REST body node. After base Init has built the uses statements and variable assignments,
 * this Init copies the assignments for the method, path, HTTP method and base URL configuration
 * into properties, and each one is string.Empty when it is not assigned.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RestServiceProcessBodyNode : ServiceProcessBodyNodeBase
{
    public string Path { get; set; }

    public string HttpMethod { get; set; }

    public string BaseUrlConfiguration { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        // This must follow base.Init, because base.Init is what sets VariableAssignmentsNode.
        PopulateServiceVariables(VariableAssignmentsNode);
    }

    private void PopulateServiceVariables(VariableAssignmentsNode variableAssignmentsNode)
    {
        // REST reads the method from "MethodName", whereas the gRPC and SOAP bodies read it from
        // "Method".
        this.ServiceMethod = PopulateServiceVariable(variableAssignmentsNode, "MethodName");
        Path = PopulateServiceVariable(variableAssignmentsNode, "Path");
        HttpMethod = PopulateServiceVariable(variableAssignmentsNode, "HttpMethod");
        BaseUrlConfiguration = PopulateServiceVariable(variableAssignmentsNode, "BaseUrlConfiguration");
    }
}
