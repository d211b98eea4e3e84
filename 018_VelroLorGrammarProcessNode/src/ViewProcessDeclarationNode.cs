/*
 * Builds a view process declaration from a parse node whose children 1 to 4 hold the qualified
 * name, annotations, description and body. It also classifies the process by the prefix of its
 * name.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ViewProcessDeclarationNode : ProcessDeclarationNodeBase
    {
        /// <summary>
        /// These four members are static, so their values are shared by every instance and persist
        /// across parses until something resets them.
        /// </summary>
        public static QualifiedNameNode EventRegistrationUser { get; set; }
        public static bool ContainsSaveEntitiesMethodCallNode { get; set; }
        public static bool ContainsDeleteEntitiesMethodCallNode { get; set; }
        public static int DelayedPropertyAssignmentIndex { get; set; }
        public bool IsViewProcessEntryPoint { get; set; }
        public bool IsViewLoadProcess { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            ProcessQualifiedNameNode = (QualifiedNameNode) AddChild("Qualified Name", treeNode.ChildNodes[1]);
            ProcessAnnotationsNode = (ProcessAnnotationsNode) AddChild("Process Annotations", treeNode.ChildNodes[2]);
            ProcessDescriptionComment = (ProcessDescriptionCommentNode) AddChild("Process Description", treeNode.ChildNodes[3]);
            ProcessBodyNode = (ProcessBodyNode) AddChild("Process Block", treeNode.ChildNodes[4]);

            // Both prefix tests are case-sensitive. OnLoadData sets both flags, OnClick sets only
            // the entry-point flag, and onLoad sets neither.
            IsViewProcessEntryPoint = ProcessQualifiedNameNode.Name.StartsWith("On");
            IsViewLoadProcess = ProcessQualifiedNameNode.Name.StartsWith("OnLoad");
            AsString = ProcessQualifiedNameNode.Name;
        }
    }
}
