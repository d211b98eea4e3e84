using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// Maps a base process name to a process and its root process.
    /// </summary>
    public abstract class ProcessMapNode : AstNodeBase<SourceCodeContext>
    {
        public string BaseProcessName { get; set; }

        public QualifiedNameNode ProcessQualifiedNameNode { get; set; }

        public QualifiedNameNode RootProcessQualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Child 2 is the ToProcess keyword; RootProcess is punctuation, so the root name is
            // child 4.
            BaseProcessName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[3]);
            RootProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[4]);
            AsString = $"{BaseProcessName} => {ProcessQualifiedNameNode.ProcessSpecificName}";
        }
    }
}
