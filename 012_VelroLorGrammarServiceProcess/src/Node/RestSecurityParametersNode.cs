/*
 * Abstract node for the REST security section: parse child 1 becomes the API-key parameters and
 * child 2 the basic parameters, while child 0 is not turned into an AST child. Both positions must
 * exist on every parse node, or the indexing throws, so neither section can be left out here.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RestSecurityParametersNode : AstNodeBase<SourceCodeContext>
{
    public ApiKeySecurityParametersNode ApiKeySecurityParametersNode { get; set; }
    public BasicSecurityParametersNode BasicSecurityParametersNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.ApiKeySecurityParametersNode = (ApiKeySecurityParametersNode)AddChild("Api Key Security Parameters", treeNode.ChildNodes[1]);
        this.BasicSecurityParametersNode = (BasicSecurityParametersNode)AddChild("Basic Security Parameters", treeNode.ChildNodes[2]);

        this.AsString = "Rest Security Parameters";
    }
}
