/*
 * Abstract gRPC declaration node: base Init reads the qualified name from parse child 1, and this
 * Init then adds child 2 as the gRPC body. The typed ServiceProcessBodyNode hides the base
 * property, and its setter writes both, so code that holds a ServiceProcessDeclarationNodeBase
 * sees the same body.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class GrpcServiceProcessDeclarationNode : ServiceProcessDeclarationNodeBase
{
    private GrpcServiceProcessBodyNode _serviceProcessBodyNode;

    public GrpcServiceProcessBodyNode ServiceProcessBodyNode
    {
        get => _serviceProcessBodyNode;
        set
        {
            _serviceProcessBodyNode = value;
            base.ServiceProcessBodyNode = _serviceProcessBodyNode;
        }

    }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        ServiceProcessBodyNode = (GrpcServiceProcessBodyNode)AddChild("Grpc Service Process Body", treeNode.ChildNodes[2]);
    }
}
