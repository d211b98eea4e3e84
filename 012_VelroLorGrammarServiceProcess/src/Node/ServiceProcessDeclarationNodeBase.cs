/*
 * Abstract base for declarations that reads the qualified name from parse child 1.
 * ServiceProcessBodyNode is not set here; each subclass sets it through its typed body setter.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class ServiceProcessDeclarationNodeBase : AstNodeBase<SourceCodeContext>
{
    public QualifiedNameNode QualifiedNameNode { get; set; }
    public ServiceProcessBodyNodeBase ServiceProcessBodyNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);

        this.AsString = "Service Process Declaration";
    }
}
