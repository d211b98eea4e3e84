using System;

using VelroLor.Grammar.Common.Node;

using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// Represents a simple parameter value
    /// </summary>
    public abstract class SimpleParameterValueNode : AstNodeBase<SourceCodeContext>
    {

        #region Public Properties

        /// <summary>
        /// Gets or sets whether the value is a literal. e.g., "blah".
        /// </summary>
        public bool IsLiteral { get; set; }

        /// <summary>
        /// Gets or sets the string value of literal. Only applicable if literal is true.
        /// </summary>
        public string StringValue { get; set; }

        /// <summary>
        /// Gets or sets the qualified name node. Only applicable if literal is false.
        /// </summary>
        public QualifiedNameNode QualifiedNameNode { get; set; }

        /// <summary>
        /// Gets or sets the type of node.
        /// </summary>
        public TypeOfNode TypeOfNode { get; set; }

        /// <summary>
        /// Gets or sets the text method call node. Only applicable if literal is false.
        /// </summary>
        public TextMethodCallNode TextMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the datetime method call node. Only applicable if literal is false.
        /// </summary>
        public DateMethodCallNode DateMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets the convert method call node. Only applicable if literal is false.
        /// </summary>
        public ConvertMethodCallNode ConvertMethodCallNode { get; set; }

        /// <summary>
        /// Gets or sets whether or not the parameters is wrapped by ConvertToIdString
        /// </summary>
        public bool IsConvertToIdString { get; set; }

        /// <summary>
        /// Gets or sets the random number method call node. Only applicable if literal is false.
        /// </summary>
        public RandomMethodCallNode RandomMethodCallNode { get; set; }
        
        #endregion


        #region Public Methods

        /// <summary>
        /// Generates the ast node
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="treeNode">The tree node.</param>
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The node's kind is chosen by the term name of its single first child.
            var termName = treeNode.ChildNodes[0].Term.Name;
            switch (termName)
            {
                case "literal":
                    IsLiteral = true;
                    // The literal text is kept as the token text, without quote removal.
                    StringValue = treeNode.ChildNodes[0].FindTokenAndGetText();
                    break;
                case "qualified_name":
                    var node = treeNode.ChildNodes[0];
                    // The qualified name is taken from the AST node already built for that child
                    // rather than added through AddChild, so it is not registered as a child of
                    // this node.
                    QualifiedNameNode = (QualifiedNameNode) node.AstNode;
                    break;
                case "text_method_call":
                    TextMethodCallNode = (TextMethodCallNode)AddChild("Text Method Call", treeNode.ChildNodes[0]);
                    // The ConvertToIdString flag is copied up so callers can see it without
                    // inspecting the text method call.
                    IsConvertToIdString = TextMethodCallNode.IsConvertToIdString;
                    break;
                case "date_method_call":
                    DateMethodCallNode = (DateMethodCallNode) AddChild("Date Method Call", treeNode.ChildNodes[0]);
                    break;
                case "convert_method_call":
                    ConvertMethodCallNode = (ConvertMethodCallNode) AddChild("Convert Method Call", treeNode.ChildNodes[0]);
                    break;
                case "type_of":
                    TypeOfNode = (TypeOfNode) AddChild("TypeOf", treeNode.ChildNodes[0]);
                    break;
                case "random_method_call":
                    RandomMethodCallNode = (RandomMethodCallNode) AddChild("Random Method Call", treeNode.ChildNodes[0]);
                    break;
                default:
                    // Any term not listed here stops AST construction, so a new grammar
                    // alternative needs a matching case.
                    throw new ApplicationException("Unknown tree node type: " + termName);
            }

            
            AsString = "Simple Parameter Value";
        }

        #endregion
    }
}
