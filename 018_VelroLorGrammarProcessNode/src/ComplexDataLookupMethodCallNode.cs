/*
 * Extends the data lookup call with optional paging parameters and with exist and not-exist query
 * blocks. The base Init runs first, and these parts are read from child 5 onward.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ComplexDataLookupMethodCallNode : DataLookupMethodCallNode
    {
        public PagingParametersNode PagingParametersNode { get; set; }
        public ExistQueriesNode ExistQueriesNode { get; set; }
        public NotExistQueriesNode NotExistQueriesNode { get; set; }
        /// <summary>
        /// This is true only when a paging block exists and carries a page number node. The
        /// null-conditional operator makes a missing paging block count as false.
        /// </summary>
        public bool IsPagingLookUp { get { return PagingParametersNode?.PageNumberParameterValueNode != null; } }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Eight children mean paging parameters sit at child 5, which shifts the query blocks
            // to 6 and 7. With any other count the queries are read from 5 and 6, and
            // PagingParametersNode stays null.
            if (treeNode.ChildNodes.Count == 8)
            {
                PagingParametersNode = (PagingParametersNode)AddChild("Paging Parameters", treeNode.ChildNodes[5]);
                ExistQueriesNode = (ExistQueriesNode)AddChild("Exist Queries", treeNode.ChildNodes[6]);
                NotExistQueriesNode = (NotExistQueriesNode)AddChild("Not Exist Queries", treeNode.ChildNodes[7]);
            }
            else
            {
                ExistQueriesNode = (ExistQueriesNode)AddChild("Exist Queries", treeNode.ChildNodes[5]);
                NotExistQueriesNode = (NotExistQueriesNode)AddChild("Not Exist Queries", treeNode.ChildNodes[6]);
            }
        }
    }
}
