/*
 * Builds the element type name for a generic list declaration from the second parse child, records
 * whether it is nullable and applies keyword replacements. Init runs this before setting the
 * display text to that type name.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
   public abstract class GenericListDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public string ListType { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public bool IsNullableType { get; set; }

        public override void Init( AstContext context, ParseTreeNode treeNode )
        {
            base.Init( context, treeNode );

            ProcessListType( treeNode );

            AsString = ListType;
        }

        private void ProcessListType( ParseTreeNode treeNode )
        {
            // The second child is either a qualified_name, which becomes a child AST node whose
            // model-specific name is used, or a token whose text is taken directly.
            if (treeNode.ChildNodes[1].Term.Name == "qualified_name")
            {
                QualifiedNameNode = (QualifiedNameNode)AddChild("Second Parameter", treeNode.ChildNodes[1]);
                ListType = QualifiedNameNode.ModelSpecificQualifiedName;
            }
            else
            {
                ListType = treeNode.ChildNodes[1].FindTokenAndGetText();
            }

            // For example, a type written as "int?" sets this flag to true.
            IsNullableType = ListType.EndsWith("?");

            ListType.Remove("?");

            ListType = SyntaxReplacer.PerformKeywordReplacements( ListType );
        }
    }
}
