/*
 * Abstract gRPC body node. After the base Init has built the uses statements and variable
 * assignments, this Init looks up three named assignments and copies their values into
 * ServiceMethod, ServiceNamespace and GrpcServiceName.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class GrpcServiceProcessBodyNode : ServiceProcessBodyNodeBase
{
    public string ServiceNamespace { get; set; }

    public string GrpcServiceName { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        // This must come after base.Init, because base.Init is what sets VariableAssignmentsNode.
        PopulateServiceVariables(VariableAssignmentsNode);
    }

    private void PopulateServiceVariables(VariableAssignmentsNode variableAssignmentsNode)
    {
        // gRPC reads the method from "Method", and each name that is not assigned leaves its
        // property as string.Empty.
        this.ServiceMethod = PopulateServiceVariable(variableAssignmentsNode, "Method");
        ServiceNamespace = PopulateServiceVariable(variableAssignmentsNode, "ServiceNamespace");
        GrpcServiceName = PopulateServiceVariable(variableAssignmentsNode, "GrpcServiceName");
    }
}
