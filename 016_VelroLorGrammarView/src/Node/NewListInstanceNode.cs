/*
 * Represents a list literal. The first child declares the generic list and its element type, and
 * the second holds the item initializers.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class NewListInstanceNode : AstNodeBase<SourceCodeContext>
    {
        public GenericListNode GenericListNode { get; set; }

        public NewListInstancesNode NewListInstancesNode { get; set; }

        public List<string> Dependencies { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            Dependencies = new List<string>();

            GenericListNode = (GenericListNode)AddChild("Generic List", treeNode.ChildNodes[0]);
            NewListInstancesNode = (NewListInstancesNode)AddChild("New List Instances", treeNode.ChildNodes[1]);

            // The element type goes first, then every dependency of the items. For example, a list
            // of two new instances of one type includes that type three times, plus whatever the
            // item assignments add.
            Dependencies.Add(GenericListNode.ListType);
            Dependencies.AddRange(NewListInstancesNode.Dependencies);
            AsString = "New List Instance";
        }
    }
}
