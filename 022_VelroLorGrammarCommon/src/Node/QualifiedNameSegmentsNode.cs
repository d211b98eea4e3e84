/*
 * Collects the segment nodes that follow the leading name of a qualified name and rebuilds their
 * text. Init turns every parse child into a segment AST node in source order.
 * ReconstituteQualifiedName then prefixes each segment with a dot, so children "Order" and "Line"
 * give ".Order.Line".
 */
using System.Collections.Generic;
using System.IO;

using VelroLor.Grammar.Common.CodeContext;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Common.Node
{
    public abstract class QualifiedNameSegmentsNode<TSourceCodeContext> : AstNodeBase<TSourceCodeContext> where TSourceCodeContext : SourceCodeContextBase
    {
        /// <summary>
        /// The list is created here so Init can append to it, and a name with no segments
        /// reconstitutes to an empty string.
        /// </summary>
        protected QualifiedNameSegmentsNode()
        {
            QualifiedNameSegmentNodes = new List<QualifiedNameSegmentNode<TSourceCodeContext>>();
        }

        public List<QualifiedNameSegmentNode<TSourceCodeContext>> QualifiedNameSegmentNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            foreach (var childNode in treeNode.ChildNodes)
            {
                QualifiedNameSegmentNodes.Add((QualifiedNameSegmentNode<TSourceCodeContext>)(object)AddChild("Qualified Name Segment", childNode));
            }

            AsString = "Qualified Name Segments";
        }

        public string ReconstituteQualifiedName()
        {
            var stringWriter = new StringWriter();
            foreach (var node in QualifiedNameSegmentNodes)
            {
                // Each segment is written as a dot followed by its text, so the leading name needs
                // no separator of its own.
                stringWriter.Write(".{0}", node.ReconstituteQualifiedName());
            }

            return stringWriter.ToString();
        }
    }
}
