using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// Names a create-instance method and the enumeration entity it returns.
    /// </summary>
    public abstract class EnumerationEntityMapNode : AstNodeBase<SourceCodeContext>
    {
        public string CreateInstanceMethodName { get; set; }

        public QualifiedNameNode QualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Returns is punctuation, so the returned entity's name follows the method name.
            CreateInstanceMethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[2]);
            AsString = $"{CreateInstanceMethodName} Returns {QualifiedNameNode.Name}";
        }
    }
}
