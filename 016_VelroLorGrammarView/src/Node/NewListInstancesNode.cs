/*
 * Collects the items of a list literal. Every child of the parse node becomes an initializer
 * value, kept in source order, and each item's dependencies are appended to one combined list.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class NewListInstancesNode : AstNodeBase<SourceCodeContext>
    {
        public List<InitializerValueNode> InitializerValueNodes { get; set; }
        public List<string> Dependencies { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            InitializerValueNodes = new List<InitializerValueNode>();
            Dependencies = new List<string>();

            // No filtering is done, so every child must have been built as an InitializerValueNode
            // or the cast throws. A parse node with no children leaves both lists empty but
            // non-null.
            foreach (var childNode in treeNode.ChildNodes)
            {
                var initializerValueNode = (InitializerValueNode)AddChild("Initializer Value", childNode);
                InitializerValueNodes.Add(initializerValueNode);
                Dependencies.AddRange(initializerValueNode.Dependencies);
            }

            AsString = "New List Instances";
        }
    }
}
