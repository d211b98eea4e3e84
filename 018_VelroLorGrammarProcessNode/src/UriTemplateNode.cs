/*
 * Builds the AST node for a URI template from an Irony parse node. Child 2 becomes the path node
 * and child 3 the query node. Their parameter-name lists are exposed as properties and then merged
 * into one list, path names first.
 */
using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class UriTemplateNode : AstNodeBase<SourceCodeContext>
    {
        public UriPathNode UriPathNode { get; set; }
        public UriQueryNode UriQueryNode { get; set; }
        public List<string> UriParameterNames { get; set; }
        public List<string> QueryParameterNames { get; set; }
        public List<string> PathParameterNames { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Uri template is made up of a relative url and then some uri query parameters
            UriPathNode = (UriPathNode) AddChild("Uri Path", treeNode.ChildNodes[2]);
            PathParameterNames = UriPathNode.PathParameterNames;
            UriQueryNode = (UriQueryNode) AddChild("Uri Query", treeNode.ChildNodes[3]);
            QueryParameterNames = UriQueryNode.QueryParameterNames;

            // The merged list is new, so adding to it leaves the path and query lists unchanged.
            // Duplicates are kept: path [id] and query [id, page] give [id, id, page].
            UriParameterNames = new List<string>();
            UriParameterNames.AddRange(PathParameterNames);
            UriParameterNames.AddRange(QueryParameterNames);

            AsString = "Uri Template";
        }
    }
}
