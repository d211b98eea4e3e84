/*
 * Sorts the children of a view block body by grammar term into typed lists, and along the way
 * tallies the type names they depend on and whether any of them needs security. One child can land
 * in several lists at once, because each list feeds a different abstract writer: declarations,
 * initializers, a populate-elements method and security code. Terms the switch does not match are
 * skipped without error. All lists keep source order.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.Collections.Generic;
using System.IO;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewBlockBodyNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// These writers take only the context and an output writer, so everything they emit has to
        /// come from the lists filled in Init.
        /// </summary>
        public abstract void WriteVariableDeclarations(SourceCodeContext sourceCodeContext, TextWriter textWriter);
        public abstract void WriteVariableInitializers(SourceCodeContext sourceCodeContext, TextWriter textWriter);
        public abstract void WritePopulateViewElementsMethod(SourceCodeContext sourceCodeContext, TextWriter textWriter);
        public abstract void WriteApplySecurity(SourceCodeContext sourceCodeContext, TextWriter textWriter, string groupBaseClassName);

        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }
        /// <summary>
        /// Receives every declaring child except variable assignments: container, group, single,
        /// single container, element list, view variable declaration, element pack and change type.
        /// </summary>
        public List<VariableDeclarationAstNode> VariableDeclarationAstNodes { get; set; }
        /// <summary>
        /// Receives container, group, single and single-container segments. Element lists go to
        /// ViewSegmentAstNodes but not to this list.
        /// </summary>
        public List<ViewSegmentAstNode> ViewClassNodes { get; set; }
        public List<ViewSegmentAstNode> ViewSegmentAstNodes { get; set; }
        /// <summary>
        /// Filled only by container segments, view variable declarations and element pack
        /// declarations.
        /// </summary>
        public List<VariableDeclarationAstNode> PopulateViewElementsVariableDeclarationAstNodes { get; set; }
        public List<ViewContainerSegmentNode> ViewContainerSegmentNodes { get; set; }
        public List<ViewElementListSegmentNode> ViewElementListSegmentNodes { get; set; }
        /// <summary>
        /// Starts false and can only become true during Init; no case sets it back to false.
        /// </summary>
        public bool ContainsSecureItems { get; set; }
        /// <summary>
        /// Type names in the order they are met, with duplicates kept.
        /// </summary>
        public List<string> Dependencies { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            VariableAssignmentNodes = new List<VariableAssignmentNode>();
            VariableDeclarationAstNodes = new List<VariableDeclarationAstNode>();
            ViewClassNodes = new List<ViewSegmentAstNode>();
            ViewSegmentAstNodes = new List<ViewSegmentAstNode>();
            PopulateViewElementsVariableDeclarationAstNodes = new List<VariableDeclarationAstNode>();
            ViewContainerSegmentNodes = new List<ViewContainerSegmentNode>();
            ViewElementListSegmentNodes = new List<ViewElementListSegmentNode>();

            Dependencies = new List<string>();
            foreach (var childNode in treeNode.ChildNodes)
            {
                string name = childNode.Term.Name;
                // Each case adds the child to its own set of lists. For example, a
                // view_container_segment enters five lists and marks the body secure, while a
                // change_type_variable_declaration enters only VariableDeclarationAstNodes and
                // Dependencies.
                switch (name)
                {
                    case "variable_assignment":
                        var variableAssignmentNode = (VariableAssignmentNode)AddChild("Variable Assignment", childNode);
                        VariableAssignmentNodes.Add(variableAssignmentNode);
                        // Variable assignments pass on their dependencies but never affect
                        // ContainsSecureItems.
                        Dependencies.AddRange(variableAssignmentNode.Dependencies);
                        break;
                    case "view_container_segment":
                        var viewContainerSegmentNode = (ViewContainerSegmentNode)AddChild("Container", childNode);
                        PopulateViewElementsVariableDeclarationAstNodes.Add(viewContainerSegmentNode);
                        VariableDeclarationAstNodes.Add(viewContainerSegmentNode);
                        ViewClassNodes.Add(viewContainerSegmentNode);
                        ViewSegmentAstNodes.Add(viewContainerSegmentNode);
                        ViewContainerSegmentNodes.Add(viewContainerSegmentNode);
                        // Container, single, single-container, view variable and element pack
                        // declarations make the body secure regardless of their contents.
                        ContainsSecureItems = true;
                        break;
                    case "view_group_segment":
                        var viewGroupSegmentNode = (ViewGroupSegmentNode)AddChild("Group", childNode);
                        VariableDeclarationAstNodes.Add(viewGroupSegmentNode);
                        ViewClassNodes.Add(viewGroupSegmentNode);
                        ViewSegmentAstNodes.Add(viewGroupSegmentNode);
                        // Groups and element lists pass on only their own flag, ORed so that an
                        // earlier true is kept. For example, a single segment followed by a group
                        // whose flag is false leaves the body true.
                        ContainsSecureItems = ContainsSecureItems || viewGroupSegmentNode.ContainsSecureItems;
                        break;
                    case "view_single_segment":
                        var viewSingleSegmentNode = (ViewSingleSegmentNode)AddChild("Single", childNode);
                        VariableDeclarationAstNodes.Add(viewSingleSegmentNode);
                        ViewClassNodes.Add(viewSingleSegmentNode);
                        ViewSegmentAstNodes.Add(viewSingleSegmentNode);
                        ContainsSecureItems = true;
                        break;
                    case "view_single_container_segment":
                        var viewSingleContainerSegmentNode = (ViewSingleContainerSegmentNode)AddChild("Single Container", childNode);
                        VariableDeclarationAstNodes.Add(viewSingleContainerSegmentNode);
                        ViewClassNodes.Add(viewSingleContainerSegmentNode);
                        ViewSegmentAstNodes.Add(viewSingleContainerSegmentNode);
                        ContainsSecureItems = true;
                        break;
                    case "view_element_list_segment":
                        var viewElementListSegmentNode = (ViewElementListSegmentNode)AddChild("Element List", childNode);
                        VariableDeclarationAstNodes.Add(viewElementListSegmentNode);
                        ViewElementListSegmentNodes.Add(viewElementListSegmentNode);
                        ViewSegmentAstNodes.Add(viewElementListSegmentNode);
                        // Only the list segment's VariableType is recorded here; the dependencies
                        // inside its own body stay on that node.
                        Dependencies.Add(viewElementListSegmentNode.VariableType);
                        ContainsSecureItems = ContainsSecureItems || viewElementListSegmentNode.ContainsSecureItems;
                        break;
                    case "view_variable_declaration":
                        var viewVariableDeclarationNode = (ViewVariableDeclarationNode)AddChild("Variable Declaration", childNode);
                        PopulateViewElementsVariableDeclarationAstNodes.Add(viewVariableDeclarationNode);
                        VariableDeclarationAstNodes.Add(viewVariableDeclarationNode);
                        // A list declaration contributes its ListType instead of VariableType,
                        // followed by the declaration's own dependencies. For example, IsList true
                        // with ListType "T" and dependencies [U] appends "T", then "U".
                        Dependencies.Add(viewVariableDeclarationNode.IsList ? viewVariableDeclarationNode.ListType : viewVariableDeclarationNode.VariableType);
                        Dependencies.AddRange(viewVariableDeclarationNode.Dependencies);
                        ContainsSecureItems = true;
                        break;
                    case "view_element_pack_declaration":
                        var viewElementPackDeclarationNode = (ViewElementPackDeclarationNode)AddChild("Element Pack Declaration", childNode);
                        PopulateViewElementsVariableDeclarationAstNodes.Add(viewElementPackDeclarationNode);
                        VariableDeclarationAstNodes.Add(viewElementPackDeclarationNode);
                        Dependencies.Add(viewElementPackDeclarationNode.VariableType);
                        ContainsSecureItems = true;
                        break;
                    case "change_type_variable_declaration":
                        var changeTypeVariableDeclarationNode = (ChangeTypeVariableDeclarationNode)AddChild("Change Type", childNode);
                        VariableDeclarationAstNodes.Add(changeTypeVariableDeclarationNode);
                        // Change-type declarations add a dependency but leave ContainsSecureItems
                        // unchanged.
                        Dependencies.Add(changeTypeVariableDeclarationNode.VariableType);
                        break;
                }
            }

            AsString = "View Block Body";
        }


    }
}
