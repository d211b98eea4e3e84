using System.Collections.Generic;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a method in a text
    /// </summary>
    public abstract class TextMethodCallNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets the simple parameter value nodes.
        /// </summary>
        public List<SimpleParameterValueNode> SimpleParameterValueNodes { get; set; }

        /// <summary>
        /// Gets or sets whether or not the parameters is wrapped by ConvertToIdString
        /// </summary>
        public bool IsConvertToIdString { get; set; }

        /// <summary>
        /// Gets or sets whether or not the node is a type of literal.
        /// </summary>
        public bool IsLiteral { get; set; }

        /// <summary>
        /// Gets or sets the first simple parameter value node.
        /// </summary>
        public SimpleParameterValueNode FirstSimpleParameterValueNode { get; set; }

        /// <summary>
        /// Gets or sets the second simple parameter value node.
        /// </summary>
        public SimpleParameterValueNode SecondSimpleParameterValueNode { get; set; }

        /// <summary>
        /// Gets or sets the third simple parameter value node.
        /// </summary>
        public SimpleParameterValueNode ThirdSimpleParameterValueNode { get; set; }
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

            // The method name at child 1 doubles as this node's display text and selects the
            // branch below.
            AsString = treeNode.ChildNodes[1].FindTokenAndGetText();
            if (AsString == "Concatenate")
            {
                // Concatenate takes a variable-length list instead of the fixed first, second and
                // third slots.
                PopulateConcatenateNodes(treeNode);
            }
            else
            {
                if (AsString == "ConvertToIdString")
                {
                    IsConvertToIdString = true;
                }

                // The parameter slots are filled by position, so a call with fewer arguments
                // leaves the later slots null.
                if (treeNode.ChildNodes.Count >= 3)
                {
                    FirstSimpleParameterValueNode = (SimpleParameterValueNode) AddChild("Simple Parameter Value", treeNode.ChildNodes[2]);

                    // Only for ConvertToUiString does the literal flag follow the first argument.
                    if (AsString == "ConvertToUiString")
                        IsLiteral = FirstSimpleParameterValueNode.IsLiteral;
                }

                if (treeNode.ChildNodes.Count >= 4)
                    SecondSimpleParameterValueNode = (SimpleParameterValueNode) AddChild("Simple Parameter Value", treeNode.ChildNodes[3]);

                if (treeNode.ChildNodes.Count >= 5)
                    ThirdSimpleParameterValueNode = (SimpleParameterValueNode) AddChild("Simple Parameter Value", treeNode.ChildNodes[4]);
            }
        }

        /// <summary>
        /// Populates the concatenate nodes given the tree node.
        /// </summary>
        /// <param name="treeNode">The treenode.</param>
        private void PopulateConcatenateNodes(ParseTreeNode treeNode)
        {
            // Child 2 holds the first value at index 0 and, optionally, a list of further values
            // at index 1.
            var concatenateValueTreeNode = treeNode.ChildNodes[2];
            SimpleParameterValueNodes = new List<SimpleParameterValueNode>
                                            {
                                                (SimpleParameterValueNode) AddChild("Simple Parameter Value",
                                                                                    concatenateValueTreeNode
                                                                                        .ChildNodes[0])
                                            };

            // With a single value there is no second child, so the list keeps exactly one entry.
            if (concatenateValueTreeNode.ChildNodes.Count > 1)
            {
                foreach (
                    var extraConcatendateTreeNode in concatenateValueTreeNode.ChildNodes[1].ChildNodes)
                {
                    // Each extra entry wraps its value at child 0, with any separator in the later
                    // children.
                    SimpleParameterValueNodes.Add(
                        (SimpleParameterValueNode) AddChild("Simple Parameter Value",
                                                            extraConcatendateTreeNode.ChildNodes[0]));
                }
            }
        }

        #endregion
    }
}
