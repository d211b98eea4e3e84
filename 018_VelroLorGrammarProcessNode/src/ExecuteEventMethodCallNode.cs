/*
 * Builds the AST node for executing an event, where the method name in child 1 decides which of
 * five layouts the remaining parse-tree children follow. Init dispatches on that name to one
 * populate method. Each populate method fills only the properties its layout uses and leaves the
 * rest null. The ProcessOnView and ProcessOnEntity layouts end in optional trailing children,
 * which are recognised by their grammar term name.
 */
using System;
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteEventMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode EntityQualifiedNameNode { get; set; }
        public QualifiedNameNode BusinessProcessQualifiedNameNode { get; set; }
        public InputAssignmentsNode InputAssignmentsNode { get; set; }
        public string EventMethodType { get; set; }
        public InitializerValueNode EffectiveDateNode { get; set; }
        public QualifiedNameNode UserQualifiedNameNode { get; set; }
        public QualifiedNameNode EventQualifiedNameNode { get; set; }
        public QualifiedNameNode ValidationResultsQualifiedNameNode { get; set; }
        public ValidationResultHandlerNode ValidationResultHandlerNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            EventMethodType = treeNode.ChildNodes[1].FindTokenAndGetText();

            // Matching is exact and case-sensitive, and any other method name stops AST
            // construction with an ApplicationException that names it.
            switch (EventMethodType)
            {
                case "UpdateValidationResults":
                    PopulateUpdateValidationResultsChildNodes(treeNode);
                    break;
                case "OverrideValidationResults":
                    OverrideValidationResultsChildNodes(treeNode);
                    break;
                case "ProcessOnView":
                    PopulateProcessOnViewChildNodes(treeNode);
                    break;
                case "ProcessOnEntity":
                    PopulateProcessOnEntityChildNodes(treeNode);
                    break;
                case "ExecuteScheduled":
                    PopulateExecuteScheduledChildNodes(treeNode);
                    break;
                default:
                    throw new ApplicationException($"Unknown Event execution method ({EventMethodType})");
            }

            AsString = "Execute Event";
        }

        /// <summary>
        /// Layout for UpdateValidationResults: child 2 is the only child read, and it gives the
        /// validation results variable.
        /// </summary>
        private void PopulateUpdateValidationResultsChildNodes(ParseTreeNode treeNode)
        {
            ValidationResultsQualifiedNameNode = (QualifiedNameNode)AddChild("ValidationResults variable", treeNode.ChildNodes[2]);
        }

        /// <summary>
        /// Layout for OverrideValidationResults: child 2 is the user, child 3 goes to
        /// EventQualifiedNameNode and child 4 goes to ValidationResultsQualifiedNameNode.
        /// </summary>
        private void OverrideValidationResultsChildNodes(ParseTreeNode treeNode)
        {
            UserQualifiedNameNode = (QualifiedNameNode)AddChild("User variable", treeNode.ChildNodes[2]);
            EventQualifiedNameNode = (QualifiedNameNode)AddChild("ValidationResults variable", treeNode.ChildNodes[3]);
            ValidationResultsQualifiedNameNode = (QualifiedNameNode)AddChild("ValidationResults variable", treeNode.ChildNodes[4]);
        }

        /// <summary>
        /// Layout for ProcessOnView: child 2 is the user and child 3 is the business process name,
        /// with no entity or effective date in this layout.
        /// </summary>
        private void PopulateProcessOnViewChildNodes(ParseTreeNode treeNode)
        {
            UserQualifiedNameNode = (QualifiedNameNode)AddChild("User variable", treeNode.ChildNodes[2]);
            BusinessProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Business Process Name", treeNode.ChildNodes[3]);

            // Children from index 4 onward are optional and may come in any order, but each must
            // be input_assignments or validation_result_handler. If a kind repeats, the property
            // keeps the last one. With only four children the loop runs zero times and both
            // properties stay null.
            for (var i = 4; i < treeNode.ChildNodes.Count; i++)
            {
                var type = treeNode.ChildNodes[i].Term.Name;
                switch (type)
                {
                    case "input_assignments":
                        InputAssignmentsNode = (InputAssignmentsNode)AddChild("Process Inputs", treeNode.ChildNodes[i]);
                        break;
                    case "validation_result_handler":
                        ValidationResultHandlerNode = (ValidationResultHandlerNode)AddChild("Validation Result Handler", treeNode.ChildNodes[i]);
                        break;
                    default:
                        throw new ApplicationException("Incorrect Tree Node Type: " + type);
                }
            }
        }

        /// <summary>
        /// Layout for ProcessOnEntity: children 2 to 6 are fixed and are, in order, the entity,
        /// user, effective date value, event registration and business process name.
        /// </summary>
        private void PopulateProcessOnEntityChildNodes(ParseTreeNode treeNode)
        {
            EntityQualifiedNameNode = (QualifiedNameNode)AddChild("Entity Qualified Name", treeNode.ChildNodes[2]);
            UserQualifiedNameNode = (QualifiedNameNode)AddChild("User variable", treeNode.ChildNodes[3]);

            EffectiveDateNode = (InitializerValueNode)AddChild("EffectiveDate Value Node", treeNode.ChildNodes[4]);

            EventQualifiedNameNode = (QualifiedNameNode)AddChild("Event Registration", treeNode.ChildNodes[5]);
            

            BusinessProcessQualifiedNameNode = (QualifiedNameNode)AddChild("Business Process Name", treeNode.ChildNodes[6]);

            // Handles the optional tail the same way as the view layout, but starts at index 7
            // because five fixed children come first; an unknown term name throws.
            for (int i = 7; i < treeNode.ChildNodes.Count; i++)
            {
                var type = treeNode.ChildNodes[i].Term.Name;
                switch (type)
                {
                    case "input_assignments":
                        InputAssignmentsNode = (InputAssignmentsNode)AddChild("Process Inputs", treeNode.ChildNodes[i]);
                        break;
                    case "validation_result_handler":
                        ValidationResultHandlerNode = (ValidationResultHandlerNode)AddChild("Validation Result Handler", treeNode.ChildNodes[i]);
                        break;
                    default:
                        throw new ApplicationException("Incorrect Tree Node Type: " + type);
                }
            }
        }

        /// <summary>
        /// Layout for ExecuteScheduled: child 2 is the user, child 3 is stored in
        /// EventQualifiedNameNode and child 4 is a required validation result handler.
        /// </summary>
        private void PopulateExecuteScheduledChildNodes(ParseTreeNode treeNode)
        {
            UserQualifiedNameNode = (QualifiedNameNode)AddChild("User variable", treeNode.ChildNodes[2]);
            EventQualifiedNameNode = (QualifiedNameNode)AddChild("Entity Qualified Name", treeNode.ChildNodes[3]);
            ValidationResultHandlerNode = (ValidationResultHandlerNode)AddChild("Validation Result Handler", treeNode.ChildNodes[4]);
        }
    }
}
