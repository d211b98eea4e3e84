/*
 * Holds one entry of a data binding's variable assignments, which is either a data lookup call or
 * a bare identifier.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DataBindingVariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public string Identifier { get; set; }

        public DataLookupMethodCallNode DataLookupMethodCallNode { get; set; }

        public bool IsSourceVariableAssignment { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Exactly one of the two is set. A data_lookup_method_call child becomes a node, and
            // any other child is kept only as its first token's text in Identifier.
            if (treeNode.ChildNodes[0].Term.Name == "data_lookup_method_call")
            {
                DataLookupMethodCallNode = (DataLookupMethodCallNode)AddChild("Data Lookup Method Call", treeNode.ChildNodes[0]);
            }
            else
            {
                Identifier = treeNode.ChildNodes[0].FindTokenAndGetText();
            }

            AsString = "Data Binding Variable Assignment";
        }
    }
}
