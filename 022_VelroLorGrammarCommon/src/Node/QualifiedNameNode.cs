/*
 * Builds the AST node for a full qualified name from its parse node. The first parse child gives
 * the leading segment, and the second becomes a segments node that holds the dotted remainder.
 * Init then rebuilds the whole name, wraps it in a QualifiedName and uses its full name as the
 * node's display string.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;

using Irony.Ast;
using Irony.Interpreter.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Common.Node
{
    public abstract class QualifiedNameNode<TSourceCodeContext> : QualifiedNameNodeBase<TSourceCodeContext> where TSourceCodeContext : SourceCodeContextBase
    {
        public string SegmentName { get; set; }
        public QualifiedNameSegmentsNode<TSourceCodeContext> QualifiedNameSegmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            SegmentName = treeNode.ChildNodes[0].FindTokenAndGetText();
            QualifiedNameSegmentsNode = (QualifiedNameSegmentsNode<TSourceCodeContext>)(object)AddChild("Qualified Name Segments", treeNode.ChildNodes[1]);
            // Must follow both assignments above, since ReconstituteQualifiedName reads them; e.g.
            // "Sales" plus segments "Order" and "Line" gives "Sales.Order.Line", and a trailing
            // "?" is then handled by the QualifiedName constructor.
            QualifiedName = new QualifiedName(ReconstituteQualifiedName());
            AsString = FullyQualifiedName;
        }

        public string ReconstituteQualifiedName()
        {
            var stringWriter = new StringWriter();
            stringWriter.Write(SegmentName);
            stringWriter.Write(QualifiedNameSegmentsNode.ReconstituteQualifiedName());
            return stringWriter.ToString();
        }
    }
}
