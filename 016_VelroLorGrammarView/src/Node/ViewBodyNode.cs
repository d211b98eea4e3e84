/*
 * Builds a view body from seven children at fixed positions: uses statements, process maps,
 * variable assignments, then the header, region, content and footer blocks. Each child is cast to
 * its node type. A parse node with fewer than seven children throws ArgumentOutOfRangeException,
 * and a child of the wrong kind throws InvalidCastException.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewBodyNode : AstNodeBase<SourceCodeContext>
    {
        public UsesStatementsNode UsesStatementsNode { get; set; }

        public ProcessMapsNode ProcessMapsNode { get; set; }

        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public HeaderBlockNode HeaderBlockNode { get; set; }

        public RegionBlockNode RegionBlockNode { get; set; }

        public ContentBlockNode ContentBlockNode { get; set; }

        public FooterBlockNode FooterBlockNode { get; set; }

        public bool ContainsSecureItems { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            UsesStatementsNode = (UsesStatementsNode)AddChild("Uses Statements", treeNode.ChildNodes[0]);
            ProcessMapsNode = (ProcessMapsNode)AddChild("Process Maps", treeNode.ChildNodes[1]);
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[2]);
            HeaderBlockNode = (HeaderBlockNode)AddChild("Header Block", treeNode.ChildNodes[3]);
            RegionBlockNode = (RegionBlockNode)AddChild("Region Block", treeNode.ChildNodes[4]);
            ContentBlockNode = (ContentBlockNode)AddChild("Content Block", treeNode.ChildNodes[5]);
            FooterBlockNode = (FooterBlockNode)AddChild("Footer Block", treeNode.ChildNodes[6]);
            // Only the four blocks decide security; uses statements, process maps and variable
            // assignments never make the body secure. The blocks must be assigned above before
            // their flags are read here.
            ContainsSecureItems = HeaderBlockNode.ContainsSecureItems ||
                                  RegionBlockNode.ContainsSecureItems ||
                                  ContentBlockNode.ContainsSecureItems ||
                                  FooterBlockNode.ContainsSecureItems;
            AsString = "View Body";
        }
    }
}
