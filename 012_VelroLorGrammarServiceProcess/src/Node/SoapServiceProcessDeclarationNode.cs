/*
 * Abstract SOAP declaration node: base Init reads the qualified name from parse child 1, and this
 * Init then adds child 2 as the SOAP body. The typed ServiceProcessBodyNode hides the base
 * property, and its setter writes both, so code that holds a ServiceProcessDeclarationNodeBase
 * sees the same body.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class SoapServiceProcessDeclarationNode : ServiceProcessDeclarationNodeBase
{
    private SoapServiceProcessBodyNode _serviceProcessBodyNode;

    public SoapServiceProcessBodyNode ServiceProcessBodyNode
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

        ServiceProcessBodyNode = (SoapServiceProcessBodyNode)AddChild("Soap Service Process Body", treeNode.ChildNodes[2]);
    }
}
