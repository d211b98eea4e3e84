/*
 * Builds the AST node for creating a new instance. It records the type being created, taken either
 * from a generic-list declaration or from the first token of child 0. When three children are
 * present, it also adds the input parameters and input assignments. Whether either of those
 * contains a convert-to-id-string value is copied into two flags on this node, so they can be read
 * here without walking the children.
 */
namespace VelroLor.Grammar.Process.Node
{
    using Irony.Ast;
    using Irony.Parsing;
    using System.Collections.Generic;
    using VelroLor.Grammar.Common.Node;


    public abstract class NewInstanceNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableType { get; set; }

        public GenericListDeclarationNode GenericListDeclarationNode { get; set; }

        public OptionalInputParametersNode OptionalInputParametersNode { get; set; }

        public InputAssignmentsNode InputAssignmentsNode { get; set; }

        /// <summary>
        /// Set only when parameters and assignments are present; otherwise it stays false.
        /// </summary>
        public bool ContainsParameterConvertToIdString { get; set; }

        public bool ContainsAssignmentConvertToIdString { get; set; }

        public bool IsGenericList { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Term.Name is the grammar rule name, and the comparison is exact and case-sensitive.
            if (treeNode.ChildNodes[0].Term.Name == "generic_list")
            {
                IsGenericList = true;

                this.GenericListDeclarationNode = (GenericListDeclarationNode)this.AddChild("Generic List", treeNode.ChildNodes[0]);

                // For a generic list, the type text comes from the declaration node's ListType
                // rather than from a token.
                VariableType = this.GenericListDeclarationNode.ListType;
            }
            else
            {
                // Otherwise the type is the text of the first token found under child 0.
                VariableType = treeNode.ChildNodes[0].FindTokenAndGetText();
            }

            // Parameters and assignments come as a pair. With any other child count, both nodes
            // stay null and both flags stay false.
            if (treeNode.ChildNodes.Count == 3)
            {
                this.OptionalInputParametersNode = (OptionalInputParametersNode)this.AddChild("Optional Input Parameters", treeNode.ChildNodes[1]);
                ContainsParameterConvertToIdString = this.OptionalInputParametersNode.ContainsConvertToIdString;
                this.InputAssignmentsNode = (InputAssignmentsNode)this.AddChild("Input Assignments", treeNode.ChildNodes[2]);
                ContainsAssignmentConvertToIdString = this.InputAssignmentsNode.ContainsConvertToIdString;
            }
            // AsString shows the created type, so a generic list displays its ListType.
            this.AsString = VariableType;
        }
    }
}
