/*
 * Builds the AST node for a nullable comparison call. Child 0 names the compared type, child 1
 * names the operation, and children 2 and 3 are the two operands. Init maps the operation name to
 * an operator symbol and sets flags that sort the type into entity, primitive or neither. Derived
 * classes supply the text generation through the two abstract methods.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using Irony.Ast;
    using Irony.Parsing;
    using System;
    using VelroLor.Grammar.Common.Node;

    public abstract class NullableCompareMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public ParameterValueNode FirstParameterString { get; set; }
        public ParameterValueNode SecondParameterString { get; set; }
        /// <summary>
        /// Compared type text from child 0. Only "Entity", "Integer", "Decimal" and "Date" set a
        /// flag; any other value leaves both flags false.
        /// </summary>
        public string NullableCompareType { get; set; }
        /// <summary>
        /// Operator symbol derived from NullableCompareOperationIl; for example,
        /// "NullableGreaterThan" becomes "&gt;".
        /// </summary>
        public string NullableCompareOperation { get; set; }
        public string NullableCompareOperationIl { get; set; }
        public string ItemName { get; set; }
        public bool IsEntityCompare { get; set; }
        public bool IsPrimitiveType { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            NullableCompareType = treeNode.ChildNodes[0].FindTokenAndGetText();
            NullableCompareOperationIl = treeNode.ChildNodes[1].FindTokenAndGetText();
            // Must run after NullableCompareOperationIl is assigned, because ParseCompareOperation
            // reads that property. An unknown name throws before either operand is added.
            NullableCompareOperation = ParseCompareOperation();
            FirstParameterString = (ParameterValueNode)AddChild("First Parameter", treeNode.ChildNodes[2]);
            SecondParameterString = (ParameterValueNode)AddChild("Second Parameter", treeNode.ChildNodes[3]);

            // The string comparisons are case-sensitive, so "entity" matches neither branch.
            // IsEntityCompare and IsPrimitiveType are never both set.
            if(NullableCompareType == "Entity")
            {
                IsEntityCompare = true;
            }
            else if(NullableCompareType == "Integer" || NullableCompareType == "Decimal" || NullableCompareType == "Date")
            {
                IsPrimitiveType = true;
            }

            this.AsString = "Nullable Compare";
        }

        /// <summary>
        /// Maps each of the six operation names to one operator symbol. Any other value throws
        /// ApplicationException, and the message includes that value.
        /// </summary>
        private string ParseCompareOperation()
        {
            switch (NullableCompareOperationIl)
            {
                case "NullableEquals":
                    return "==";
                case "NullableGreaterThan":
                    return ">";
                case "NullableGreaterThanOrEqualTo":
                    return ">=";
                case "NullableLessThan":
                    return "<";
                case "NullableLessThanOrEqualTo":
                    return "<=";
                case "NullableNotEquals":
                    return "!=";
                default:
                    throw new ApplicationException($"Unknown nullable compare operation {NullableCompareOperationIl}.");
            }
        }

        /// <summary>
        /// Text generation is left to derived classes, which receive the shared SourceCodeContext.
        /// </summary>
        public abstract string RetreiveIl(SourceCodeContext sourceCodeContext);

        public abstract string GenerateSourceStringValue(SourceCodeContext sourceCodeContext);
    }
}
