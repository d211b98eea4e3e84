/*
 * Reads an app-setting lookup whose key is given either as a literal or as a qualified name.
 * Exactly one of Literal and QualifiedNameNode is set, and the method token text from child 1 is
 * kept in RetrieveAppSettingMethod.
 */
using System;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RetrieveAppSettingMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string Literal { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public string RetrieveAppSettingMethod { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            RetrieveAppSettingMethod = treeNode.ChildNodes[1].FindTokenAndGetText();
            var parameterNodeName = treeNode.ChildNodes[2].Term.Name;
            // The term name of child 2 chooses the form; any other term stops AST building with an
            // exception that names that term.
            switch (parameterNodeName)
            {
                case "literal":
                    Literal = treeNode.ChildNodes[2].FindTokenAndGetText();
                    break;
                case "qualified_name":
                    QualifiedNameNode = AddChild("Qualified Name", treeNode.ChildNodes[2]) as QualifiedNameNode;
                    break;
                default:
                    throw new Exception($"Unknown retrieve app setting parameter: {parameterNodeName}");
            }
            AsString = "Retrieve App Setting Method Call";
        }
    }
}
