/*
 * Collects the Script blocks of a Scripts body into ScriptBlockNodes in source order. The list is
 * created in the constructor, so a body with no Script blocks gives an empty list, not null.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class ScriptsBodyNode : AstNodeBase<SourceCodeContext>
    {
        public List<ScriptBlockNode> ScriptBlockNodes { get; set; }

        protected ScriptsBodyNode()
        {
            ScriptBlockNodes = new List<ScriptBlockNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Every child of the body parse node is cast to ScriptBlockNode, since the star rule
            // yields only ScriptBlock children.
            foreach (var parseTreeNode in treeNode.ChildNodes)
            {
                var scriptPropertiesNode = (ScriptBlockNode)AddChild("Script Block", parseTreeNode);
                ScriptBlockNodes.Add(scriptPropertiesNode);
            }

            AsString = "Scripts Body";
        }
    }
}
