/*
 * Abstract node for one REST security variable that takes its name from the token text of parse
 * child 1.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RestSecurityVariableDeclarationNode : AstNodeBase<SourceCodeContext>
{
    public string Name { get; set; }

    public string ParameterLocation { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);
        this.Name = treeNode.ChildNodes[1].FindTokenAndGetText();
        // A parameter location is read from child 3 only when there are exactly four children;
        // with three children, for example, ParameterLocation stays null.
        if (treeNode.ChildNodes.Count == 4)  
        { 
            ParameterLocation = treeNode.ChildNodes[3].FindTokenAndGetText();
        }
        this.AsString = Name;
    }
}
