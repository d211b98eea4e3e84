/*
 * Turns a parsed two-operand boolean expression into three text forms: a C# comparison for
 * generated code, a readable form that keeps the operator name and escapes quotes, and a C#
 * string.Format call that rebuilds that readable form at run time. Each method asks both operand
 * nodes for their source and then combines the two texts. Only GenerateSource maps operator names
 * to C# symbols; the other two methods write BooleanOperator verbatim.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class BooleanExpressionNode : global::VelroLor.Grammar.Process.Node.BooleanExpressionNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            String FirstOperand = FirstBooleanExpressionOperandNode.GenerateSource(sourceCodeContext);
            String SecondOperand = SecondBooleanExpressionOperandNode.GenerateSource(sourceCodeContext);

            // Only one side is rewritten. When the first operand carries a type, the second
            // operand's text is reparsed as a QualifiedName and replaced by its
            // ModelSpecificQualifiedName. The first side is rewritten only when the first operand
            // has no type and the second does.
            if (FirstBooleanExpressionOperandNode.TypeOfNode != null)
            {
                var secondOperandName = new global::VelroLor.Grammar.Common.QualifiedName(SecondOperand);
                SecondOperand = secondOperandName.ModelSpecificQualifiedName;
            }
            else if (SecondBooleanExpressionOperandNode.TypeOfNode != null)
            {
                var firstOperandName = new global::VelroLor.Grammar.Common.QualifiedName(FirstOperand);
                FirstOperand = firstOperandName.ModelSpecificQualifiedName;
            }

            switch (BooleanOperator)
            {
                // Each Text variant emits the same operator as its plain form, so IsGreaterThan
                // with operands a and 5 gives "a > 5".
                case "IsEqualTo":
                case "TextIsEqualTo":
                    return String.Format("{0} == {1}", FirstOperand, SecondOperand);
                case "IsNotEqualTo":
                case "TextIsNotEqualTo":
                    return String.Format("{0} != {1}", FirstOperand, SecondOperand);
                case "IsGreaterThan":
                case "TextIsGreaterThan":
                    return String.Format("{0} > {1}", FirstOperand, SecondOperand);
                case "IsLessThan":
                case "TextIsLessThan":
                    return String.Format("{0} < {1}", FirstOperand, SecondOperand);
                case "IsGreaterThanOrEqualTo":
                case "TextIsGreaterThanOrEqualTo":
                    return String.Format("{0} >= {1}", FirstOperand, SecondOperand);
                case "IsLessThanOrEqualTo":
                case "TextIsLessThanOrEqualTo":
                    return String.Format("{0} <= {1}", FirstOperand, SecondOperand);
                // These text matches lower-case both sides before testing. Only NullSafeContains
                // also turns a null first operand into string.Empty.
                case "Contains":
                    return String.Format("{0}.ToLower().Contains( {1}.ToLower() )", FirstOperand, SecondOperand);
                case "NullSafeContains":
                    return String.Format("( {0} ?? string.Empty ).ToLower().Contains( {1}.ToLower() )", FirstOperand, SecondOperand);
                case "StartsWith":
                    return String.Format("{0}.ToLower().StartsWith( {1}.ToLower() )", FirstOperand, SecondOperand);
                case "EndsWith":
                    return String.Format("{0}.ToLower().EndsWith( {1}.ToLower() )", FirstOperand, SecondOperand);
                // An operator name not listed above stops generation with an ApplicationException
                // instead of emitting partial code.
                default:
                    throw new ApplicationException("Unknown Boolean Operator.");
            }
        }

        public override string RetreiveIl(SourceCodeContext sourceCodeContext)
        {
            // Double quotes in each operand are escaped as \" so the result can sit inside a
            // string literal, and the operator stays as its name, for example Name IsEqualTo
            // \"Bob\".
            return String.Format("{0} {1} {2}", FirstBooleanExpressionOperandNode.GenerateSource(sourceCodeContext).Replace("\"", "\\\""), BooleanOperator, SecondBooleanExpressionOperandNode.GenerateSource(sourceCodeContext).Replace("\"", "\\\""));
        }

        public override string GenerateSourceStringValue(SourceCodeContext sourceCodeContext)
        {
            var argumentList = new StringWriter();
            int argument = 0;
            string FirstOperand;
            string SecondOperand;

            // A literal operand is written into the format text directly after RemoveQuotes. Any
            // other operand becomes a numbered placeholder, and its source is appended to
            // argumentList with a leading comma.
            if (FirstBooleanExpressionOperandNode.IsLiteral)
            {
                FirstOperand = FirstBooleanExpressionOperandNode.GenerateSource(sourceCodeContext).RemoveQuotes();
            }
            else
            {
                FirstOperand = String.Format("{{{0}}}", argument++);
                argumentList.Write(", {0}", FirstBooleanExpressionOperandNode.GenerateSource(sourceCodeContext));
            }

            if (SecondBooleanExpressionOperandNode.IsLiteral)
            {
                SecondOperand = SecondBooleanExpressionOperandNode.GenerateSource(sourceCodeContext).RemoveQuotes();
            }
            else
            {
                // There is no increment here because this is the last placeholder. Two
                // non-literals give {0} and {1}, while a literal first operand leaves argument at
                // 0, so the second operand gets {0}.
                SecondOperand = String.Format("{{{0}}}", argument);
                argumentList.Write(", {0}", SecondBooleanExpressionOperandNode.GenerateSource(sourceCodeContext));
            }

            // For a non-literal x, IsLessThan and a non-literal y, this yields string.Format( "{0}
            // IsLessThan {1}", x, y ).
            return String.Format("string.Format( \"{0} {1} {2}\"{3} )", FirstOperand, BooleanOperator, SecondOperand, argumentList);
        }
    }
}
