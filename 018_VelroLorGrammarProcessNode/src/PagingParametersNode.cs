/*
 * Builds the AST node for paging parameters, holding the page number and the page size as simple
 * parameter values.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class PagingParametersNode : AstNodeBase<SourceCodeContext>
    {
        public SimpleParameterValueNode PageNumberParameterValueNode { get; set; }

        public SimpleParameterValueNode PageSizeParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Both values are set together or not at all, and an empty parse node leaves both
            // null. Children 1 and 3 are read while 0 and 2 are skipped, so a filled node needs at
            // least four children.
            if (treeNode.ChildNodes.Count > 0)
            {
                //- PageNumber
                PageNumberParameterValueNode = (SimpleParameterValueNode)AddChild("Simple Parameter Value", treeNode.ChildNodes[1]);

                //- PageSize
                PageSizeParameterValueNode = (SimpleParameterValueNode)AddChild("Simple Parameter Value", treeNode.ChildNodes[3]);
            }

            this.AsString = "Paging Parameters";
        }
    }
}
