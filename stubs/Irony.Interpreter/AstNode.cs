// Stands in for Irony.Interpreter's AstNode (Irony.Interpreter.Ast), which the served Irony 1.5.3 package does not ship:
// the base of the grammars' syntax nodes, with the members they call. Irony's AstBuilder builds a node's children
// first, then creates the node and calls Init on it (IAstNodeInit); IBrowsableAstNode lets Irony walk the tree.
using System.Collections;
using System.Collections.Generic;

using Irony.Ast;
using Irony.Parsing;

namespace Irony.Interpreter.Ast
{
    public class AstNode : IAstNodeInit, IBrowsableAstNode
    {
        public readonly List<AstNode> ChildNodes = new List<AstNode>();

        public SourceSpan Span { get; private set; }

        public string AsString { get; protected set; }

        public int Position => Span.Location.Position;

        public virtual void Init(AstContext context, ParseTreeNode treeNode)
        {
            Span = treeNode.Span;
            treeNode.AstNode = this;
            AsString = treeNode.Term.Name;
        }

        /// <summary>
        /// Adopts the node already built for the child parse node; null where that child has none.
        /// </summary>
        protected AstNode AddChild(string role, ParseTreeNode childParseNode)
        {
            var child = childParseNode.AstNode as AstNode;
            if (child != null) ChildNodes.Add(child);
            return child;
        }

        public IEnumerable GetChildNodes() => ChildNodes;

        public override string ToString() => AsString;
    }
}
