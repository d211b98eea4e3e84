/*
 * Builds the AST node of a display body from its three parse children in grammar order: the
 * top-level variable assignments, the Styles block and the Scripts block. Once the children are in
 * place, it reads each top-level assignment into a typed property. String settings lose their
 * quotes, and Yes flags become booleans. An identifier outside the known set stops AST building
 * with an exception, so a new setting needs both a case below and a matching property.
 */
using System;
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Extensions;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class DisplayBodyNode : AstNodeBase<SourceCodeContext>
    {
        public string PathPrefix { get; set; }
        public string DefaultLocale { get; set; }
        public string DefaultTheme { get; set; }
        public bool IsPreview { get; set; }
        public bool IsStartDisplay { get; set; }
        public bool IsModal { get; set; }
        public string PrintTheme { get; set; }
        public string ModalSize { get; set; }
        public string ModalHeight { get; set; }
        public string ModalWidth { get; set; }
        public string ViewSize { get; set; }
        public string DefaultSpinner { get; set; }
        
        public StylesBlockNode StylesBlockNode { get; set; }
        public ScriptsBlockNode ScriptsBlockNode { get; set; }
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Indexes 0, 1 and 2 follow the order of the DisplayBody rule; reordering that rule
            // would make these casts fail.
            VariableAssignmentsNode = (VariableAssignmentsNode) AddChild("Variable Assignments", treeNode.ChildNodes[0]);
            StylesBlockNode = (StylesBlockNode) AddChild("Styles Block", treeNode.ChildNodes[1]);
            ScriptsBlockNode = (ScriptsBlockNode) AddChild("Scripts Block", treeNode.ChildNodes[2]);

            // This relies on the assignments child having already filled its
            // VariableAssignmentNodes list in its own Init.
            PopulateProperties(VariableAssignmentsNode.VariableAssignmentNodes);

            AsString = "Display Body";
        }

        /// <summary>
        /// Store all the VariableAssignment property values in the body node here
        /// </summary>
        /// <param name="variableAssignmentNodes"></param>
        private void PopulateProperties(List<VariableAssignmentNode> variableAssignmentNodes)
        {
            // A repeated identifier overwrites the earlier value. An empty list leaves the strings
            // null and the flags false.
            foreach (var variableAssignmentNode in variableAssignmentNodes)
            {
                // Value is the raw token text, quotes included, as the comparisons with the quoted
                // "Yes" below show.
                var variableValue = variableAssignmentNode.Value;
                
                switch(variableAssignmentNode.VariableIdentifier)
                {
                    case "DefaultLocale":
                        // RemoveQuotes is applied because Value keeps the literal's quote
                        // characters.
                        DefaultLocale = variableValue.RemoveQuotes();
                        break;
                    case "DefaultTheme":
                        DefaultTheme = variableValue.RemoveQuotes();
                        break;
                    case "StartDisplay":
                        // Only the exact token text "Yes", quotes included, gives true; for
                        // example StartDisplay = "yes" leaves IsStartDisplay false.
                        IsStartDisplay = variableValue == "\"Yes\"";
                        break;
                    case "PathPrefix":
                        PathPrefix = variableValue.RemoveQuotes();
                        break;
                    case "Preview":
                        // Same exact "Yes" comparison as StartDisplay; any other text turns
                        // Preview off.
                        IsPreview = variableValue == "\"Yes\"";
                        break;
                    case "Modal":
                        IsModal = variableValue == "\"Yes\"";
                        break;
                    case "PrintTheme":
                        PrintTheme = variableValue.RemoveQuotes();
                        break;
                    case "ModalSize":
                        ModalSize = variableValue.RemoveQuotes();
                        break;
                    case "ModalHeight":
                        ModalHeight = variableValue.RemoveQuotes();
                        break;
                    case "ModalWidth":
                        ModalWidth = variableValue.RemoveQuotes();
                        break;
                    case "ViewSize":
                        ViewSize = variableValue.RemoveQuotes();
                        break;
                    case "DefaultSpinner":
                        DefaultSpinner = variableValue.RemoveQuotes();
                        break;
                    default:
                        // The exception stops Init for the whole body; its message names the
                        // identifier but not its position in the source.
                        throw new Exception("Unknown property: " + variableAssignmentNode.VariableIdentifier);
                }
            }
        }
    }
}
