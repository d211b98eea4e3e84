/*
 * Turns a complex data lookup node into C# source text for a ComplexQuery object initializer with
 * a Detail member, a CrossQueryCriteriaExpressions list and optional exist and not-exist query
 * sections. GenerateSource reads the data unit name from the first search criterion. It then
 * either calls GenerateQueryableQuery to build a LINQ from/select expression or emits a QueryAll
 * call on a two-part data group name. Each criterion's operator goes through
 * PerformBooleanOperatorReplacement to become a SQL-style token, and is written either as a string
 * literal or as generated string.Format code that fills in runtime values quoted by EscapeQuotes.
 * Indentation comes from paired IncreaseTab and DecreaseTab calls on the working context, so the
 * closing braces line up only while those calls stay balanced.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class ComplexQueryWriter
    {
        /// <summary>
        /// Returns the initializer text without a trailing newline. The Detail, criteria, exist and
        /// not-exist parts are written in that order, and each part after Detail is preceded by a
        /// comma. The node must have at least one search criterion, because element 0 is read
        /// before any count is checked.
        /// </summary>
        public static string GenerateSource(SourceCodeContext sourceCodeContext, ComplexDataLookupMethodCallNode complexDataLookupMethodCallNode)
        {
            var returnWriter = new StringWriter();
            var context = sourceCodeContext.CreateCopy();

            // The first criterion's value holds the data unit name, with its quotes stripped. A
            // name without a dot is a plain data unit, and a name with one dot is a data group
            // plus a member.
            string dataUnitName = complexDataLookupMethodCallNode.SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes[0].VariableValueNode.GenerateSource(context).RemoveQuotes();
            // The first IncreaseTab indents the "new ComplexQuery {" line. The second indents its
            // members, and it is undone by the DecreaseTab just before the final closing brace.
            context.IncreaseTab();
            returnWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "new ComplexQuery {");
            context.IncreaseTab();

            string queryableQuery;

            if (!dataUnitName.Contains("."))
            {
                returnWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Detail = new ComplexQueryDetail {");
                context.IncreaseTab();
                // Passing true leaves the search criteria out of the LINQ expression, because they
                // are emitted separately below as CrossQueryCriteriaExpressions.
                queryableQuery = GenerateQueryableQuery(context, complexDataLookupMethodCallNode, true);
                returnWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Queryable = {0}", queryableQuery);
                context.DecreaseTab();
                returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "}");
            }
            else
            {
                // Only one or two parts are accepted. For example, "Sales.Orders" splits into
                // ["Sales", "Orders"] and produces "Detail = Sales.QueryAllOrders()", while a
                // three-part name throws.
                string[] complexDataGroupName = dataUnitName.Split(new[] { '.' });
                if (complexDataGroupName.Length > 2)
                {
                    throw new ApplicationException("Exceeded maximum number of levels within the Data Group name.");
                }

                queryableQuery = string.Format("Detail = {0}.QueryAll{1}()", complexDataGroupName[0], complexDataGroupName[1]);
                returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + queryableQuery);
            }

            // Write (not WriteLine) was used for the Detail line, so this comma joins it to the
            // next member.
            if (complexDataLookupMethodCallNode.SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes.Count > 0)
            {
                returnWriter.WriteLine(",");
                returnWriter.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "CrossQueryCriteriaExpressions = {");
                context.IncreaseTab();
                
                // A comma is written before every emitted criterion except the first. Because
                // skipped DataGroup criteria never set this flag, they leave no stray comma.
                var multipleStatements = false;
                foreach (SearchCriteriaExpressionNode searchCriteriaExpressionNode in complexDataLookupMethodCallNode.SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes)
                {
                    // DataGroups are special and always treated as Master Criteria.  This was already handled within the QueryAll() method so we can just exclude it here.
                    if (searchCriteriaExpressionNode.VariableNameNode != null && searchCriteriaExpressionNode.VariableNameNode.GenerateSource(context) == "DataGroup")
                        continue;

                    if (multipleStatements)
                    {
                        returnWriter.WriteLine(",");
                    }
                    else
                    {
                        multipleStatements = true;
                    }

                    string operatorToUse;
                    string leftOperand;
                    string rightOperand;
                    // These flags pick the output template further down. Case-insensitive criteria
                    // quote the value inline. Text criteria emit a null-guarded expression. An
                    // entity comparison guards on the operand's parent object, and a value
                    // comparison reads a Raw accessor named by valueType.
                    var isCaseInsensitiveComparison = false;
                    var isTextComparison = false;
                    var isEntityComparison = false;
                    var isValueComparison = false;
                    string valueType = string.Empty;

                    if (searchCriteriaExpressionNode.BooleanMethodCallNode != null)
                    {
                        if (searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode != null)
                        {
                            isCaseInsensitiveComparison = true;

                            // CaseInsensitiveContains maps to LIKE, while StartsWith and EndsWith
                            // stay as marker tokens that the template switch later turns into LIKE
                            // patterns.
                            operatorToUse = PerformBooleanOperatorReplacement(searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode.TextCompareOperation);
                            leftOperand = searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode.FirstParameterString.GenerateSource(context);
                            rightOperand = searchCriteriaExpressionNode.BooleanMethodCallNode.CaseInsensitiveCompareNode.SecondParameterString.GenerateSource(context);
                            // A dotted operand that does not come from the outer scope gets a
                            // $$Local$$ marker, and the marker is stripped again before the
                            // criterion is written.
                            if (rightOperand.Contains(".") && !rightOperand.StartsWith("$$Outer$$"))
                            {
                                rightOperand = $"$$Local$$.{rightOperand}";
                            }
                        }
                        else if (searchCriteriaExpressionNode.BooleanMethodCallNode.BooleanMethodName == "IsMissing" ||
                                 searchCriteriaExpressionNode.BooleanMethodCallNode.BooleanMethodName == "IsNotMissing")
                        {
                            // IsMissing and IsNotMissing compare the qualified name against null,
                            // so the right operand is left empty and the empty-operand template is
                            // used.
                            operatorToUse = "IS NULL";
                            if (searchCriteriaExpressionNode.BooleanMethodCallNode.BooleanMethodName == "IsNotMissing")
                            {
                                operatorToUse = "IS NOT NULL";
                            }

                            leftOperand = searchCriteriaExpressionNode.BooleanMethodCallNode.QualifiedNameNode.FullyQualifiedName;
                            // Every ".Id" is folded into the preceding segment. For example,
                            // "Order.Customer.Id" becomes "Order.CustomerId".
                            leftOperand = leftOperand.Replace(".Id", "Id");

                            rightOperand = string.Empty;
                        }
                        else if (searchCriteriaExpressionNode.BooleanMethodCallNode.NullableCompareMethodCallNode != null)
                        {
                            if (searchCriteriaExpressionNode.BooleanMethodCallNode.NullableCompareMethodCallNode.IsEntityCompare)
                            {
                                isEntityComparison = true;
                            }
                            else if (searchCriteriaExpressionNode.BooleanMethodCallNode.NullableCompareMethodCallNode.IsPrimitiveType)
                            {
                                isValueComparison = true;
                                valueType = searchCriteriaExpressionNode.BooleanMethodCallNode.NullableCompareMethodCallNode.NullableCompareType;
                            }

                            // Every nullable compare, whether entity, primitive or neither, takes
                            // a text-comparison template. The entity and value flags only choose
                            // among those templates.
                            isTextComparison = true;

                            operatorToUse = PerformBooleanOperatorReplacement(searchCriteriaExpressionNode.BooleanMethodCallNode.NullableCompareMethodCallNode.NullableCompareOperationIl);
                            leftOperand = searchCriteriaExpressionNode.BooleanMethodCallNode.NullableCompareMethodCallNode.FirstParameterString.GenerateSource(context);
                            rightOperand = searchCriteriaExpressionNode.BooleanMethodCallNode.NullableCompareMethodCallNode.SecondParameterString.GenerateSource(context);
                            if (rightOperand.Contains(".") && !rightOperand.StartsWith("$$Outer$$"))
                            {
                                rightOperand = $"$$Local$$.{rightOperand}";
                            }
                        }
                        else if (searchCriteriaExpressionNode.BooleanMethodCallNode.TextNullableCompareMethodCallNode != null)
                        {
                            isTextComparison = true;

                            operatorToUse = PerformBooleanOperatorReplacement(searchCriteriaExpressionNode.BooleanMethodCallNode.TextNullableCompareMethodCallNode.TextCompareOperation);
                            leftOperand = searchCriteriaExpressionNode.BooleanMethodCallNode.TextNullableCompareMethodCallNode.FirstParameterString.GenerateSource(context);
                            rightOperand = searchCriteriaExpressionNode.BooleanMethodCallNode.TextNullableCompareMethodCallNode.SecondParameterString.GenerateSource(context);
                            if (rightOperand.Contains(".") && !rightOperand.StartsWith("$$Outer$$"))
                            {
                                rightOperand = $"$$Local$$.{rightOperand}";
                            }
                        }
                        else
                        {
                            // A boolean method call that matches none of the recognised shapes
                            // stops generation.
                            throw new ApplicationException("Unknown boolean method call.");
                        }
                    }
                    else
                    {
                        // Operators such as "TextIsEqualTo" count as case-insensitive here, so
                        // their value is written inside single quotes. For example, "Name =
                        // '{0}'".
                        isCaseInsensitiveComparison = searchCriteriaExpressionNode.BooleanOperator.StartsWith("Text");

                        operatorToUse = PerformBooleanOperatorReplacement(searchCriteriaExpressionNode.BooleanOperator);
                        leftOperand = searchCriteriaExpressionNode.VariableNameNode.GenerateSource(context);
                        rightOperand = searchCriteriaExpressionNode.VariableValueNode.GenerateSource(context);
                    }

                    // NOTE: Values that start with "Inputs" or "Outputs" are added as parameters of the generated string expression.
                    // NOTE: Values that start with "$$Local$$" have the "$$Local$$." prefix removed before being written.
                    string[] rightOperandList = rightOperand.Split(new[] { '.' });
                    // The ".RawDecimal" suffix is removed from the left operand before the
                    // criterion text is written.
                    leftOperand = leftOperand.Replace(".RawDecimal", string.Empty);
                    // Taken as a whole, this condition is false only when the right operand starts
                    // with "$$Outer$$". Operands starting with Inputs, Outputs or $$Local$$, and
                    // any other operand, take this branch and emit string.Format code. Outer
                    // operands go to the else branch and are written as a plain string literal.
                    if (rightOperand.StartsWith("Inputs") || rightOperand.StartsWith("Outputs") || rightOperand.StartsWith("$$Local$$") || (!rightOperand.StartsWith("Inputs") && !rightOperand.StartsWith("Outputs") && !rightOperand.StartsWith("$$Outer$$") || rightOperandList.Length > 2 && !rightOperand.StartsWith("$$Outer$$")))
                    {
                        leftOperand = RemoveUnnecessaryPeriods(leftOperand);
                        rightOperand = rightOperand.Replace("$$Local$$.", string.Empty);
                        // The right operand is emitted as a C# expression, so a bare
                        // GetValueOrDefault member reference is turned into a method call.
                        rightOperand = rightOperand.Replace("GetValueOrDefault", "GetValueOrDefault()");
                        if (rightOperand.IsEmpty())
                        {
                            // An empty right operand comes from IsMissing or IsNotMissing. For
                            // example, a left operand "CustomerId" emits the literal "CustomerId
                            // IS NULL", and the third argument is unused.
                            returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + " \"{0} {1}\" ", leftOperand, operatorToUse, rightOperand);
                        }
                        else
                        {
                            if (isCaseInsensitiveComparison)
                            {
                                switch (operatorToUse)
                                {
                                    case "LIKE":
                                        // Doubled braces emit a literal {0} into the generated
                                        // code. For example, left "Name" with right "Inputs.Name"
                                        // yields string.Format( "Name LIKE '%{0}%'", <escaped
                                        // Inputs.Name> ), which is filled at run time.
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{0} {1} '%{{0}}%'\", {2} )", leftOperand, operatorToUse, EscapeQuotes(rightOperand));
                                        break;
                                    case "StartsWith":
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{0} LIKE '{{0}}%'\", {1} )", leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    case "EndsWith":
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{0} LIKE '%{{0}}'\", {1} )", leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    default:
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{0} {1} '{{0}}'\", {2} )", leftOperand, operatorToUse, EscapeQuotes(rightOperand));
                                        break;
                                }
                            }
                            else if (isTextComparison && isEntityComparison)
                            {
                                // The null guard tests the object that owns the compared member.
                                // For example, "Inputs.Customer.Id" is guarded on
                                // "Inputs.Customer". The operand must contain a dot, or Substring
                                // receives -1 and throws.
                                var dotIndex = rightOperand.LastIndexOf('.');
                                var rightOperandSubstring = rightOperand.Substring(0, dotIndex);
                                switch (operatorToUse)
                                {
                                    case "LIKE":
                                        // The generated expression yields an empty string when the
                                        // guarded object is null. Otherwise it concatenates the
                                        // LIKE clause around the escaped value.
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} LIKE \" + \"'%\" + {2} + \"%'\" )", rightOperandSubstring, leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    case "StartsWith":
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} LIKE \" + \"'\" + {2} + \"%'\" )", rightOperandSubstring, leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    case "EndsWith":
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} LIKE \" + \"'%\" + {2} + \"'\" )", rightOperandSubstring, leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    default:
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} {2} \" + \"'\" + {3} + \"'\" )", rightOperandSubstring, leftOperand, operatorToUse, EscapeQuotes(rightOperand));
                                        break;
                                }
                            }
                            else if (isTextComparison)
                            {
                                switch (operatorToUse)
                                {
                                    case "LIKE":
                                        // Here the null guard tests the operand itself rather than
                                        // its parent object.
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} LIKE \" + \"'%\" + {2} + \"%'\" )", rightOperand, leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    case "StartsWith":
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} LIKE \" + \"'\" + {2} + \"%'\" )", rightOperand, leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    case "EndsWith":
                                        returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} LIKE \" + \"'%\" + {2} + \"'\" )", rightOperand, leftOperand, EscapeQuotes(rightOperand));
                                        break;
                                    default:
                                        if (isValueComparison)
                                        {
                                            // For example, right operand "Inputs.Amount" with
                                            // valueType "Decimal" produces
                                            // "Inputs.Amount.RawDecimal" as the value to quote.
                                            var doubleAccessor = $"{rightOperand}.Raw{valueType}";
                                            returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} {2} \" + \"'\" + {3} + \"'\" )", rightOperand, leftOperand, operatorToUse, EscapeQuotes(doubleAccessor));
                                        }
                                        else
                                        {
                                            returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{{0}}\", {0} == null ? string.Empty : \"{1} {2} \" + \"'\" + {3} + \"'\" )", rightOperand, leftOperand, operatorToUse, EscapeQuotes(rightOperand));
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // Non-text comparisons insert the runtime value unquoted and
                                // unescaped. For example, "Qty > {0}" filled with Inputs.Qty.
                                returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"{0} {1} {{0}}\", {2} )", leftOperand, operatorToUse, rightOperand);
                            }
                        }
                    }
                    else
                    {
                        // This branch handles only operands starting with "$$Outer$$". The
                        // criterion becomes a fixed string literal with the operand text embedded
                        // as written.
                        leftOperand = RemoveUnnecessaryPeriods(leftOperand);
                        
                        if (searchCriteriaExpressionNode.VariableValueNode != null && searchCriteriaExpressionNode.VariableValueNode.IsLiteral)
                        {
                            // Double quotes in a literal would end the generated C# string, so
                            // they become SQL single quotes. For example, "abc" becomes 'abc'.
                            rightOperand = rightOperand.Replace("\"", "'");
                        }
                        else
                        {
                            rightOperand = RemoveUnnecessaryPeriods(rightOperand);
                        }

                        if (isCaseInsensitiveComparison)
                        {
                            switch (operatorToUse)
                            {
                                case "LIKE":
                                    returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "\"{0} LIKE '%{1}%'\"", leftOperand, rightOperand);
                                    break;
                                case "StartsWith":
                                    returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "\"{0} LIKE '{1}%'\"", leftOperand, rightOperand);
                                    break;
                                case "EndsWith":
                                    returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "\"{0} LIKE '%{1}'\"", leftOperand, rightOperand);
                                    break;
                                default:
                                    returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "\"{0} {1} '{2}'\"", leftOperand, operatorToUse, rightOperand);
                                    break;
                            }
                        }
                        else
                        {
                            returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "\"{0} {1} {2}\"", leftOperand, operatorToUse, rightOperand);
                        }
                    }
                }

                // This ends the last criterion line, and the DecreaseTab that follows lines the
                // closing brace up with the CrossQueryCriteriaExpressions line.
                returnWriter.WriteLine();
                context.DecreaseTab();
                returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "}");
            }
            else
            {
                returnWriter.WriteLine();
            }

            // This separator logic writes a comma before each present section. When both the exist
            // and not-exist lists are empty, it ends the line twice.
            if (complexDataLookupMethodCallNode.ExistQueriesNode.ExistQueryLookupMethodCallNodes.Count > 0)
            {
                returnWriter.WriteLine(",");
                returnWriter.Write(complexDataLookupMethodCallNode.ExistQueriesNode.GenerateSource(context));
            }
            else if (complexDataLookupMethodCallNode.NotExistQueriesNode.NotExistQueryLookupMethodCallNodes.Count == 0)
            {
                returnWriter.WriteLine();
            }

            if (complexDataLookupMethodCallNode.NotExistQueriesNode.NotExistQueryLookupMethodCallNodes.Count > 0)
            {
                returnWriter.WriteLine(",");
                returnWriter.WriteLine(complexDataLookupMethodCallNode.NotExistQueriesNode.GenerateSource(context));
            }
            else
            {
                returnWriter.WriteLine();
            }

            // This undoes the member indentation added after the opening "new ComplexQuery {"
            // line, so the closing brace aligns with it.
            context.DecreaseTab();
            returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "}");

            return returnWriter.ToString();
        }

        /// <summary>
        /// Returns a parenthesised LINQ query expression, "( from x in &lt;unit&gt;.QueryAll() ...
        /// select x )". The range variable x is the camel-cased Name of the data unit's qualified
        /// name. When ignoreSearchCriteria is false, the criteria node's own source is inserted
        /// between the from and select lines.
        /// </summary>
        public static string GenerateQueryableQuery(SourceCodeContext sourceCodeContext, ComplexDataLookupMethodCallNode complexDataLookupMethodCallNode, bool ignoreSearchCriteria)
        {
            var returnWriter = new StringWriter();
            var context = sourceCodeContext.CreateCopy();

            // IsDataLookup is set on the working context, which is then passed to the criteria
            // node's GenerateSource.
            context.IsDataLookup = true;

            string dataUnitName = complexDataLookupMethodCallNode.SearchCriteriaExpressionsNode.SearchCriteriaExpressionNodes[0].VariableValueNode.GenerateSource(context).RemoveQuotes();
            var selectString = new QualifiedName(dataUnitName).Name.ToCamelCase();
            dataUnitName = $"{dataUnitName}.QueryAll()";
            // When the ordering references a complex property, the query runs over a list built
            // with ToList(), and IsDataLookup is cleared before any criteria are generated.
            if (complexDataLookupMethodCallNode.OrderByNode != null && complexDataLookupMethodCallNode.OrderByNode.ContainsComplexPropertyReference)
            {
                dataUnitName = $"{dataUnitName}.ToList()";
                context.IsDataLookup = false;
            }
            
            context.IncreaseTab();
            returnWriter.WriteLine("( from {0} in {1}", selectString, dataUnitName);
            if (!ignoreSearchCriteria)
            {
                returnWriter.Write(complexDataLookupMethodCallNode.SearchCriteriaExpressionsNode.GenerateSource(context));
            }

            returnWriter.Write("".PadLeft(context.CurrentIndentationAmount) + "select {0} )", selectString);

            // This clears the flag on the context the caller passed in, not on the working context
            // used above.
            sourceCodeContext.IsDataLookup = false;
            return returnWriter.ToString();
        }

        /// <summary>
        /// Maps the operator names used in the grammar to comparison tokens. Plain, Text,
        /// CaseInsensitive and Nullable variants of one comparison share a token, for example "="
        /// for IsEqualTo and NullableEquals. StartsWith and EndsWith are returned as marker words
        /// rather than SQL, so GenerateSource has to handle them explicitly. Any other name throws
        /// with the name in the message.
        /// </summary>
        public static string PerformBooleanOperatorReplacement(string ilBooleanOperator)
        {
            switch (ilBooleanOperator)
            {
                case "IsEqualTo":
                case "TextIsEqualTo":
                case "CaseInsensitiveEquals":
                case "NullableEquals":
                case "NullableCaseInsensitiveEquals":
                    return "=";
                case "IsNotEqualTo":
                case "TextIsNotEqualTo":
                case "CaseInsensitiveNotEquals":
                case "NullableNotEquals":
                case "NullableCaseInsensitiveNotEquals":
                    return "<>";
                case "IsGreaterThan":
                case "TextIsGreaterThan":
                case "NullableGreaterThan":
                    return ">";
                case "IsLessThan":
                case "TextIsLessThan":
                case "NullableLessThan":
                    return "<";
                case "IsGreaterThanOrEqualTo":
                case "TextIsGreaterThanOrEqualTo":
                case "NullableGreaterThanOrEqualTo":
                    return ">=";
                case "IsLessThanOrEqualTo":
                case "TextIsLessThanOrEqualTo":
                case "NullableLessThanOrEqualTo":
                    return "<=";
                case "CaseInsensitiveContains":
                case "NullableCaseInsensitiveContains":
                    return "LIKE";
                case "CaseInsensitiveStartsWith":
                case "NullableCaseInsensitiveStartsWith":
                    return "StartsWith";
                case "CaseInsensitiveEndsWith":
                case "NullableCaseInsensitiveEndsWith":
                    return "EndsWith";
                default:
                    throw new ApplicationException("Unknown Boolean Operator (\"" + ilBooleanOperator + "\")");
            }
        }

        /// <summary>
        /// Returns C# source, not a value. For example, operand Inputs.Name is wrapped so that a
        /// runtime value O'Brien renders as O''Brien, and null renders as an empty string through
        /// the ?? fallback.
        /// </summary>
        private static string EscapeQuotes(string operandExpression)
        {
            // Emits an expression that renders the operand as text with single quotes doubled for use inside a SQL string literal.
            return $"(global::System.Convert.ToString((object)({operandExpression})) ?? string.Empty).Replace(\"'\", \"''\")";
        }

        public static string RemoveUnnecessaryPeriods(string currentOperandString)
        {
            // NOTE: When an operand has more than two parts and ends with ".Id", the ".Id" is collapsed into "Id".
            var operandList = currentOperandString.Split(new[] { '.' });
            // For example, "Order.Customer.Id" has three parts and becomes "Order.CustomerId",
            // while "Customer.Id" has two parts and is left unchanged. Replace folds every ".Id"
            // occurrence, not only the last one.
            if (operandList.Length > 2 && currentOperandString.EndsWith(".Id"))
            {
                currentOperandString = currentOperandString.Replace(".Id", "Id");
            }

            return currentOperandString;
        }
    }
}
