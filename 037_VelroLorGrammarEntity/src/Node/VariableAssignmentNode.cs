/*
 * Reads the initializer value at child 1 and rewrites its literal text into pieces of a quoted
 * string joined across lines.
 */
using System.Linq;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public InitializerValueNode InitializerValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            InitializerValueNode = (InitializerValueNode)AddChild("Initializer Value", treeNode.ChildNodes[1]);

            FormatQueryString();

            AsString = "Variable Assignment";
        }

        private void FormatQueryString()
        {
            // Single quotes become double quotes, carriage returns and tabs are removed, and the
            // text is split on line feeds.
            var lines = InitializerValueNode.LiteralValue.Replace("'", "\"").Replace("\r", string.Empty).Replace("\t", string.Empty).Split('\n');
            var finalQueryString = string.Empty;

            foreach (var line in lines)
            {
                finalQueryString += line.Trim();
                // The separator is added after a line unless its text equals the last line's text;
                // for "a\n  b" the result is a" +\r\n "b.
                if (line != lines.Last())
                {
                    finalQueryString += "\" +\r\n \"";
                }
            }

            InitializerValueNode.LiteralValue = finalQueryString;
        }
    }
}
