/*
 * Abstract base for API-key and basic security parameters that builds parse child 1 as the list of
 * REST security variable declarations, so both kinds share this layout and this label.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class SecurityParametersBaseNode : AstNodeBase<SourceCodeContext>
{
    public RestSecurityVariableDeclarationsNode RestSecurityVariableDeclarationsNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.RestSecurityVariableDeclarationsNode = (RestSecurityVariableDeclarationsNode)AddChild("Rest Security Variable Declarations", treeNode.ChildNodes[1]);

        this.AsString = "Security Parameters";
    }
}
