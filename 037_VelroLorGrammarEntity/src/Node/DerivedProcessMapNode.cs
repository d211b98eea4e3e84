/*
 * Abstract node that maps a base process to a derived process. It reads the base process name and
 * three qualified-name nodes from fixed child positions.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class DerivedProcessMapNode : AstNodeBase<SourceCodeContext>
    {
        public string BaseProcessName { get; set; }

        public string ProcessName { get; set; }

        public QualifiedNameNode ProcessQualifiedNameNode { get; set; }

        public QualifiedNameNode DerivedProcessQualifiedNameNode { get; set; }

        public QualifiedNameNode RootProcessQualifiedNameNode { get; set; }

        #region Overrides of AstNodeBase

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Children 2 and 4 are skipped. Child 1 is the base name, and children 3, 5 and 6 are
            // the process, derived process and root process names.
            BaseProcessName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[3]);
            DerivedProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[5]);
            RootProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[6]);
            // Example: base "Approve" with a derived process-specific name "FastApprove" gives
            // "Approve => FastApprove".
            AsString = $"{BaseProcessName} => {DerivedProcessQualifiedNameNode.ProcessSpecificName}";
        }

        #endregion
    }
}
