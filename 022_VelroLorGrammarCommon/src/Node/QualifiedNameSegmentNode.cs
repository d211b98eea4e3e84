/*
 * AST node for one trailing segment of a qualified name. Init keeps the token text of the first
 * parse child, and ReconstituteQualifiedName returns that text with no dot; the dot is added by
 * the owning segments node.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Common.Node
{
    public abstract class QualifiedNameSegmentNode<TSourceCodeContext> : AstNodeBase<TSourceCodeContext> where TSourceCodeContext : SourceCodeContextBase
    {
        public string SegmentName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            SegmentName = treeNode.ChildNodes[0].FindTokenAndGetText();
            AsString = "Qualified Name Segment";
        }

        public virtual string ReconstituteQualifiedName()
        {
            var stringWriter = new StringWriter();
            stringWriter.Write(SegmentName);
            return stringWriter.ToString();
        }
    }
}
