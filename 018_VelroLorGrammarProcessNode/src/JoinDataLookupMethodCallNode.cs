using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a join_data_lookup_method_call in the grammar.
    /// </summary>
    public abstract class JoinDataLookupMethodCallNode : DataLookupMethodCallNode
    {
        /// <summary>
        /// A counter used by the transpilers to keep track of the queries used in the
        /// join lookups.
        /// </summary>
        public static int Count = 1;

        /// <summary>
        /// The collection of join queries. The transpiler uses this as a convenient method
        /// of exposing the parameter names in the original definition.
        /// </summary>
        public static Dictionary<int, string> QueryParameters = new Dictionary<int, string>();

        /// <summary>
        /// Gets or sets the join queries.
        /// </summary>
        public JoinQueriesNode JoinQueriesNode { get; set; }

        /// <summary>
        /// Gets or sets the ColumnsLookupMethodCallNode.
        /// </summary>
        public ColumnsLookupMethodCallNode ColumnsLookupMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the class name created while transpiling.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Gets or sets the method text used to create the queries while transpiling.
        /// </summary>
        public string CreateMethodText { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // The base lookup Init runs first and reads its own children from the same parse tree
            // node.
            base.Init(context, treeNode);

            // The join queries are at index 6 and the columns lookup at index 7, after the
            // children the base lookup uses.
            JoinQueriesNode = (JoinQueriesNode)AddChild("Join Queries", treeNode.ChildNodes[6]);
            ColumnsLookupMethodCallNode = (ColumnsLookupMethodCallNode)AddChild(
                    "Columns Lookup Method Call", treeNode.ChildNodes[7]);

            AsString = "Join Query Lookup Method Call";
        }
    }
}
