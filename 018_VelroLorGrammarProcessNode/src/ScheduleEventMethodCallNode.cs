/*
 * Reads a schedule-event call whose child layout depends on the method token in child 1. The
 * Schedule form and the ScheduleOnEntity form each fill their own subset of the properties, and
 * properties the chosen form does not use stay null. Any other token stops AST building with an
 * ApplicationException.
 */
using System;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ScheduleEventMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string ScheduleEventMethodType { get; set; }
        public QualifiedNameNode EntityQualifiedNameNode { get; set; }
        public QualifiedNameNode UserQualifiedNameNode { get; set; }
        public InitializerValueNode EffectiveDateValueNode { get; set; }
        public QualifiedNameNode EventQualifiedNameNode { get; set; }
        public QualifiedNameNode BusinessProcessQualifiedNameNode { get; set; }
        public InputAssignmentsNode InputAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ScheduleEventMethodType = treeNode.ChildNodes[1].FindTokenAndGetText();
            // The match is an exact, case-sensitive comparison on the token text.
            switch (ScheduleEventMethodType)
            {
                case "Schedule":
                    PopulateScheduleChildNodes(treeNode);
                    break;
                case "ScheduleOnEntity":
                    PopulateScheduleOnEntityChildNodes(treeNode);
                    break;
                default:
                    throw new ApplicationException(string.Format("Unknown Event execution method ({0})", ScheduleEventMethodType));
            }

            AsString = "Schedule Event";
        }

        private void PopulateScheduleChildNodes(ParseTreeNode treeNode)
        {
            EntityQualifiedNameNode = AddChild("Entity Qualified Name", treeNode.ChildNodes[2]) as QualifiedNameNode;
            EffectiveDateValueNode = AddChild("EffectiveDate Value", treeNode.ChildNodes[3]) as InitializerValueNode;
            BusinessProcessQualifiedNameNode = AddChild("Business Process Name", treeNode.ChildNodes[4]) as QualifiedNameNode;

            // Process inputs are optional: with exactly six children, child 5 supplies them, and
            // with five, InputAssignmentsNode stays null. This form never sets
            // UserQualifiedNameNode or EventQualifiedNameNode.
            if (treeNode.ChildNodes.Count == 6)
            {
                InputAssignmentsNode = AddChild("Process Inputs", treeNode.ChildNodes[5]) as InputAssignmentsNode;
            }
        }

        /// <summary>
        /// Needs seven children: entity at 2, user at 3, effective date at 4, event registration at
        /// 5 and business process at 6. This form has no input assignments.
        /// </summary>
        private void PopulateScheduleOnEntityChildNodes(ParseTreeNode treeNode)
        {
            EntityQualifiedNameNode = AddChild("Entity Qualified Name", treeNode.ChildNodes[2]) as QualifiedNameNode;
            UserQualifiedNameNode = AddChild("User variable", treeNode.ChildNodes[3]) as QualifiedNameNode;
            EffectiveDateValueNode = AddChild("EffectiveDate Value", treeNode.ChildNodes[4]) as InitializerValueNode;
            EventQualifiedNameNode = AddChild("Event Registration", treeNode.ChildNodes[5]) as QualifiedNameNode;
            BusinessProcessQualifiedNameNode = AddChild("Business Process Name", treeNode.ChildNodes[6]) as QualifiedNameNode;
        }
    }
}
