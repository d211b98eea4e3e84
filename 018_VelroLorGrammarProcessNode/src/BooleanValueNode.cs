/*
 * Wraps one boolean value and dispatches on the grammar term name of its first child to one of
 * four node kinds: boolean expression, test method call, boolean method call or qualified name.
 * Exactly one of the four properties is set, and subclasses produce output text through the two
 * abstract methods.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class BooleanValueNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public abstract string RetreiveIl(SourceCodeContext sourceCodeContext);
        public abstract string GenerateSourceStringValue(SourceCodeContext sourceCodeContext);

        public BooleanExpressionNode BooleanExpressionNode { get; set; }
        public TestMethodCallNode TestMethodCallNode { get; set; }
        public BooleanMethodCallNode BooleanMethodCallNode { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }

        #endregion Public Properties
        
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Unlike the operand nodes, this switch uses Term.Name rather than ToString. An
            // unrecognised name throws an ApplicationException carrying that name instead of
            // leaving every property null.
            string childNodeName = treeNode.ChildNodes[0].Term.Name;
            switch (childNodeName)
            {
                case "boolean_expression":
                    BooleanExpressionNode = (BooleanExpressionNode)AddChild("Boolean Expression", treeNode.ChildNodes[0]);
                    break;

                case "test_method_call":
                    TestMethodCallNode = (TestMethodCallNode)AddChild("Test Method Call", treeNode.ChildNodes[0]);
                    break;

                case "boolean_method_call":
                    BooleanMethodCallNode = (BooleanMethodCallNode)AddChild("Boolean Method Call", treeNode.ChildNodes[0]);
                    break;

                case "qualified_name":
                    QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[0]);
                    break;

                default:
                    throw new ApplicationException("Unknown tree node type: " + childNodeName);
            }

            AsString = "Boolean Value";
        }
    }
}
