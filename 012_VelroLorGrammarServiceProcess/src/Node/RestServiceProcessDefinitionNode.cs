/*
 * Abstract REST definition that keeps the three children built by the base and adds security
 * parameters taken from parse child 3. It then replaces the label that the base Init set with its
 * own.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RestServiceProcessDefinitionNode : RestServiceProcessDefinitionNodeBase
{
    public RestSecurityParametersNode RestSecurityParametersNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.RestSecurityParametersNode = (RestSecurityParametersNode)AddChild("Rest Security Parameters", treeNode.ChildNodes[3]);

        this.AsString = "Rest Service Process Definition";
    }
}
