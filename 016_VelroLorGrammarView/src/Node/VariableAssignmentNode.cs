/*
 * Models one variable assignment. The name comes from the first child, and the value is an
 * InitializerValueNode built from the second. That value's dependencies are copied into this
 * node's own list.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableName { get; set; }
        public InitializerValueNode InitializerValueNode { get; set; }
        public List<string> Dependencies { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            Dependencies = new List<string>();
            VariableName = treeNode.ChildNodes[0].FindTokenAndGetText();
            InitializerValueNode = (InitializerValueNode)AddChild("Variable Value", treeNode.ChildNodes[1]);
            // AddRange copies the entries, so strings added to the initializer's list afterwards
            // do not show up in this one.
            Dependencies.AddRange(InitializerValueNode.Dependencies);
            AsString = "Variable Assignment";
        }
    }
}
