/*
 * Builds the AST node for an optional parameter list. The first parameter sits directly under the
 * single options node, and each further one sits under an item of that node's second child. Every
 * parameter becomes a SimpleParameterValueNode in source order. ContainsConvertToIdString becomes
 * true if any one of them is a convert-to-id-string value.
 */
namespace VelroLor.Grammar.Process.Node
{
    using Irony.Ast;
    using Irony.Parsing;
    using System.Collections.Generic;
    using VelroLor.Grammar.Common.Node;

    public abstract class OptionalInputParametersNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Null when the parse node has no children; otherwise it holds at least the first
        /// parameter.
        /// </summary>
        public List<SimpleParameterValueNode> SimpleParameterValueNodes { get; set; }

        public bool ContainsConvertToIdString { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // An empty parse node means no parameters were written, so the list stays null and the
            // flag stays false.
            if (treeNode.ChildNodes.Count > 0)
            {
                var onlyOptionsNode = treeNode.ChildNodes[0];

                var firstParameterNode = (SimpleParameterValueNode)AddChild("Simple Parameter Value", onlyOptionsNode.ChildNodes[0]);

                if (firstParameterNode.IsConvertToIdString)
                {
                    ContainsConvertToIdString = true;
                }

                // The first parameter is placed at index 0 before any additional ones, which keeps
                // the list in source order.
                SimpleParameterValueNodes = new List<SimpleParameterValueNode> { firstParameterNode };

                if(onlyOptionsNode.ChildNodes.Count > 1)
                {
                    // Each item here wraps one parameter at its child 0. For example, three
                    // parameters give two items here, and the list ends with three entries.
                    var remainingParameters = onlyOptionsNode.ChildNodes[1];

                    foreach(var additionalParameter in remainingParameters.ChildNodes)
                    {
                        var simpleParameterValueNode = (SimpleParameterValueNode)AddChild("Simple Parameter Value", additionalParameter.ChildNodes[0]);

                        if (simpleParameterValueNode.IsConvertToIdString)
                        {
                            ContainsConvertToIdString = true;
                        }

                        SimpleParameterValueNodes.Add(simpleParameterValueNode);
                    }
                }
            }

            this.AsString = "Input Parameters";
        }
    }
}
