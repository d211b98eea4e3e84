/*
 * Builds the AST node for one parameter value, which may be a qualified name, one of several
 * method calls, a literal, or empty. Init checks the grammar term of the first parse child and
 * fills the one matching property, leaving the others null. A consumer therefore tells the kind of
 * value by which property is set, or by the IsLiteral and IsEmptyParameter flags.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;
    using System.Collections.Generic;

    public abstract class ParameterValueNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Token text of a literal, set only when IsLiteral is true.
        /// </summary>
        public string StringValue { get; set; }

        public QualifiedNameNode QualifiedNameNode { get; set; }

        public DateMethodCallNode DateMethodCallNode { get; set; }

        public DateMathMethodCallNode DateMathMethodCallNode { get; set; }

        public DecimalMethodCallNode DecimalMethodCallNode { get; set; }

        public IntegerMethodCallNode IntegerMethodCallNode { get; set; }

        public ListMethodCallNode ListMethodCallNode { get; set; }

        public TextMethodCallNode TextMethodCallNode { get; set; }

        public ConvertMethodCallNode ConvertMethodCallNode { get; set; }

        public CalendarMathMethodCallNode CalendarMathMethodCallNode { get; set; }

        public bool IsLiteral { get; set; }

        /// <summary>
        /// Only the text-method-call case sets this, by copying that call's own flag.
        /// </summary>
        public bool IsConvertToIdString { get; set; }

        /// <summary>
        /// True when the parse node has no children, in which case no other property is set.
        /// </summary>
        public bool IsEmptyParameter { get; set; }

        public RandomMethodCallNode RandomMethodCallNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            if (treeNode.ChildNodes.Count > 0)
            {
                // Dispatches on the grammar rule name with exact, case-sensitive matching, so a
                // renamed rule falls through to the literal case.
                switch (treeNode.ChildNodes[0].Term.Name)
                {
                    case "qualified_name":
                        this.QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[0]);
                        break;
                    case "calendar_math_method_call":
                        this.CalendarMathMethodCallNode = (CalendarMathMethodCallNode)AddChild("Calendar Math Method Call", treeNode.ChildNodes[0]);
                        break;
                    case "date_method_call":
                        this.DateMethodCallNode = (DateMethodCallNode)AddChild("Date Method Call", treeNode.ChildNodes[0]);
                        break;
                    case "date_math_method_call":
                        this.DateMathMethodCallNode = (DateMathMethodCallNode)AddChild("Date Math Method Call", treeNode.ChildNodes[0]);
                        break;
                    case "decimal_method_call":
                        this.DecimalMethodCallNode = (DecimalMethodCallNode)AddChild("Decimal Method Call", treeNode.ChildNodes[0]);
                        break;
                    case "integer_method_call":
                        this.IntegerMethodCallNode = (IntegerMethodCallNode)AddChild("Integer Method Call", treeNode.ChildNodes[0]);
                        break;
                    case "list_method_call":
                        this.ListMethodCallNode = (ListMethodCallNode)AddChild("List Method Call", treeNode.ChildNodes[0]);
                        break;
                    case "text_method_call":
                        this.TextMethodCallNode = (TextMethodCallNode)AddChild("Text Method Call", treeNode.ChildNodes[0]);
                        // Copying the flag here lets it be read on the parameter value itself,
                        // without looking inside the text call.
                        this.IsConvertToIdString = this.TextMethodCallNode.IsConvertToIdString;
                        break;
                    case "convert_method_call":
                        this.ConvertMethodCallNode = (ConvertMethodCallNode)AddChild("Convert Method Call", treeNode.ChildNodes[0]);
                        break;
                    case "random_method_call":
                        this.RandomMethodCallNode = (RandomMethodCallNode)AddChild("Random Method Call", treeNode.ChildNodes[0]);
                        break;
                    // Any term not listed above is treated as a literal. The text of its first
                    // token is kept in StringValue, and no child AST node is added for it.
                    default:
                        StringValue = treeNode.ChildNodes[0].FindTokenAndGetText();
                        IsLiteral = true;
                        break;
                }
            }
            else
            {
                // The empty case leaves StringValue null and IsLiteral false.
                IsEmptyParameter = true;
            }
            // AsString is the same for every kind of value, so it cannot be used to tell kinds
            // apart.
            this.AsString = "Parameter Value";
        }
    }
}
