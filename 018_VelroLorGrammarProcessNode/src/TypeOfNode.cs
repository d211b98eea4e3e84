using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a type of expression
    /// </summary>
    public abstract class TypeOfNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the qualified name node.
        /// </summary>
        public QualifiedNameNode QualifiedNameNode { get; set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            
            // Child 0 is the typeof keyword, so the name is taken from child 1.
            QualifiedNameNode = (QualifiedNameNode) AddChild("Qualified Name", treeNode.ChildNodes[1]);
            
            AsString = "Type Of";
        }

        #endregion
    }
}
