/*
 * Extends a qualified name segment with an optional collection qualifier, read either as raw
 * string literal text or as a nested qualified name, and appends that qualifier when the name is
 * rebuilt.
 */
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class QualifiedNameSegmentNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentNode<SourceCodeContext>
    {
        public string CollectionNameStringLiteral { get; set; }
        public QualifiedNameNode CollectionQualifiedName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The qualifier is read only when there are exactly two children; otherwise both
            // collection members stay unset and the segment rebuilds as the base text alone.
            if (treeNode.ChildNodes.Count == 2)
            {
                if (treeNode.ChildNodes[1].Term.Name == "StringLiteral")
                {
                    // The literal text is kept as read from the token, with no quote removal.
                    CollectionNameStringLiteral = treeNode.ChildNodes[1].FindTokenAndGetText();
                }
                else
                {
                    CollectionQualifiedName = AddChild("Qualified Name", treeNode.ChildNodes[1]) as QualifiedNameNode;
                }
            }

        }

        public override string ReconstituteQualifiedName()
        {
            var sw = new StringWriter();
            sw.Write(base.ReconstituteQualifiedName());

            if (CollectionNameStringLiteral.IsNotEmpty())
            {
                sw.Write("Collection[{0}]", CollectionNameStringLiteral);
            }

            if (CollectionQualifiedName != null)
            {
                // No separator is written, so a base text of Items and a nested name that rebuilds
                // as Key give ItemsCollection[Key].
                sw.Write("Collection[{0}]", CollectionQualifiedName.ReconstituteQualifiedName());
            }

            return sw.ToString();
        }
    }
}
