/*
 * Infers the result data type of expression nodes: operators, functions, member accesses and
 * enumeration literals each map to an ITypeDefinition, and InvalidTypeDefinition marks a failed
 * check. Arithmetic operators accept integer, decimal, currency, date and timespan operands,
 * looking through nullable wrappers, and return either the widest numeric kind or a date or
 * timespan. Comparison and text operators yield boolean when their operands are acceptable. A
 * rejected operand gets an ErrorMessage set on the expression, which is also appended to a list
 * the instance keeps across calls, and the public methods log any exception with context and
 * rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Object = System.Object;

namespace MiriRa.Expression
{
    public class ExpressionDataTypeAggregator
    {
        /// <summary>
        /// Collects messages from every check made by this instance; nothing in this class clears
        /// it, so a fresh instance is needed for a clean list.
        /// </summary>
        private readonly List<string> _errorMessages;

        private readonly ITypeDefinitionService _typeDefinitionService;

        /// <summary>
        /// Returns the same list instance, so callers see messages as they are added and can also
        /// change it.
        /// </summary>
        public List<string> ErrorMessages => _errorMessages;

        public ExpressionDataTypeAggregator(ITypeDefinitionService typeDefinitionService)
        {
            // initialize member variable(s)
            _errorMessages = new List<string>();

            // set function parameter(s) as member variable(s)
            _typeDefinitionService = typeDefinitionService;
        }

        /// <summary>
        /// Delegates to GlobalFunctionDefinition; any failure there is logged with the function
        /// name and rethrown with its original stack trace by the bare throw.
        /// </summary>
        public ITypeDefinition DetermineDataTypeForFunction(string functionName)
        {
            try
            {
                return GlobalFunctionDefinition.GetDataType(functionName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining data type for function [{0}]", functionName);
                throw;
            }
        }

        /// <summary>
        /// Sends arithmetic operators, including unary negation, and comparison or text operators
        /// to their helpers. Any other operator type gives InvalidTypeDefinition without recording
        /// a message.
        /// </summary>
        public ITypeDefinition DetermineDataTypeForOperator(OperatorType operatorType, List<IExpression> expressions,
            IOperatingContext operatingContext)
        {
            try
            {
                switch (operatorType)
                {
                    case OperatorType.Addition:
                    case OperatorType.Subtraction:
                    case OperatorType.Multiplication:
                    case OperatorType.Division:
                    case OperatorType.Negation:
                        return ArithmeticExpressionDataType(operatorType, expressions);
                    case OperatorType.Equality:
                    case OperatorType.Inequality:
                    case OperatorType.LessThan:
                    case OperatorType.LessThanOrEqualTo:
                    case OperatorType.GreaterThan:
                    case OperatorType.GreaterThanOrEqualTo:
                    case OperatorType.StartsWith:
                    case OperatorType.EndsWith:
                    case OperatorType.Contains:
                        return LogicalExpressionDataType(operatorType, expressions, operatingContext);
                    default:
                        return new InvalidTypeDefinition();
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining data type for operator type [{0}]", operatorType);
                throw;
            }
        }

        /// <summary>
        /// Returns the type's FriendlyName; a null dataType throws, and that exception is logged
        /// and rethrown.
        /// </summary>
        public string TranslateTypeDescription(ITypeDefinition dataType)
        {
            try
            {
                return dataType.FriendlyName;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "translating type [{0}]", dataType);
                throw;
            }
        }

        public ITypeDefinition DetermineDataTypeForMember(ITypeMemberContainer ownerDataType, string memberName)
        {
            try
            {
                // Matches any member whose MemberName equals the name exactly; with duplicate
                // names the first wins, and no match gives InvalidTypeDefinition with no error
                // message.
                var foundMember = ownerDataType.Members.FirstOrDefault(method => method.MemberName == memberName);
                return foundMember == null
                    ? new InvalidTypeDefinition()
                    : foundMember.DataType;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining type of member [{0}] on type [{1}]", memberName,
                    ownerDataType);
                throw;
            }
        }

        public ITypeDefinition DetermineDataTypeForEnumeration(IEnumerationExpression expression,
            IOperatingContext operatingContext)
        {
            try
            {
                // Looks up the enum type by FriendlyName among the types the service returns for
                // this operating context.
                var foundType =
                    _typeDefinitionService.RetrieveEnumTypes(operatingContext).FirstOrDefault(type =>
                        type.FriendlyName == expression.EnumerationName);
                // A missing type, a type that is not a member container, or a known enum lacking
                // the requested value all fall through to the error path.
                if (foundType is ITypeMemberContainer ownerEnum)
                {
                    var foundValue =
                        ownerEnum.Members.FirstOrDefault(member => member.MemberName == expression.EnumerationValue);
                    if (foundValue != null)
                    {
                        return foundValue.DataType;
                    }
                }

                // The message names the enumeration, not the value, even when only the value was
                // missing; it is stored on the expression but not added to ErrorMessages.
                var sBuilder = new StringBuilder();
                sBuilder.AppendFormat("{0} not found", expression.EnumerationName);
                expression.ErrorMessage = Convert.ToString(sBuilder);
                return new InvalidTypeDefinition();
            }
            catch (Exception exception)
            {
                // Converts the expression to text through ExceptionLogger.Try so that the log
                // entry can describe it.
                var expressionText = ExceptionLogger.Try(() => Convert.ToString(expression));
                ExceptionLogger.LogException(exception, "determining data type for enumeration expression [{0}]",
                    expressionText);
                throw;
            }
        }

        /// <summary>
        /// Strips one level of nullable wrapper so that a nullable integer is checked as an
        /// integer; other types pass through unchanged.
        /// </summary>
        private static ITypeDefinition LiftTypeFromNullableWrapperIfNecessary(ITypeDefinition o)
        {
            if (o.IsNullableWrapper())
            {
                return o.InnerTypeDefinition;
            }

            return o;
        }

        /// <summary>
        /// An expression without both a start and an end offset gets no message, though the caller
        /// still treats it as invalid.
        /// </summary>
        private void CaptureErrorMessage(IExpression o)
        {
            if (o.StartOffset == null)
            {
                return;
            }

            if (o.EndOffset == null)
            {
                return;
            }

            {
                var sBuilder = new StringBuilder();
                sBuilder.AppendFormat("'{0}' of type '{1}' is invalid in the current expression",
                    o, TranslateTypeDescription(o.DataType));
                o.ErrorMessage = Convert.ToString(sBuilder);
                _errorMessages.Add(o.ErrorMessage);
            }
        }

        /// <summary>
        /// Example: integer + decimal passes the first check, holds no dates and returns
        /// DecimalTypeDefinition; an empty list passes every filter and ends at
        /// InvalidTypeDefinition.
        /// </summary>
        private ITypeDefinition ArithmeticExpressionDataType(OperatorType operatorType, List<IExpression> expressions)
        {
            // Any operand outside the five accepted kinds makes the whole operation invalid, and
            // each such operand gets its own message.
            var invalids = expressions.FindAll(expr =>
                LiftTypeFromNullableWrapperIfNecessary(expr.DataType).IsNotInstanceOf<IntegerTypeDefinition>() &&
                LiftTypeFromNullableWrapperIfNecessary(expr.DataType).IsNotInstanceOf<DecimalTypeDefinition>() &&
                LiftTypeFromNullableWrapperIfNecessary(expr.DataType).IsNotInstanceOf<CurrencyTypeDefinition>() &&
                LiftTypeFromNullableWrapperIfNecessary(expr.DataType).IsNotInstanceOf<DateTypeDefinition>() &&
                LiftTypeFromNullableWrapperIfNecessary(expr.DataType).IsNotInstanceOf<TimespanTypeDefinition>());
            if (invalids.Count > 0)
            {
                foreach (var expr in invalids)
                {
                    CaptureErrorMessage(expr);
                }

                return new InvalidTypeDefinition();
            }


            // Dates and timespans may only be combined with each other, and only by addition or
            // subtraction, so date + integer or a negated timespan marks every date-like operand
            // invalid.
            var dates = expressions.FindAll(expr =>
                LiftTypeFromNullableWrapperIfNecessary(expr.DataType) is DateTypeDefinition ||
                LiftTypeFromNullableWrapperIfNecessary(expr.DataType) is TimespanTypeDefinition);
            var dateNum = dates.Count;
            if (dateNum > 0)
            {
                if (expressions.Count != dateNum || (operatorType != OperatorType.Addition && operatorType != OperatorType.Subtraction))
                {
                    foreach (var expr in dates)
                    {
                        CaptureErrorMessage(expr);
                    }

                    return new InvalidTypeDefinition();
                }

                // Always true at this point, since the check above has already returned for mixed
                // lists. Date - date and timespan +/- timespan give a timespan; otherwise a date.
                if (dateNum == expressions.Count)
                {
                    var realDateNum = dates.Count(expr =>
                        LiftTypeFromNullableWrapperIfNecessary(expr.DataType) is DateTypeDefinition);
                    // Examples: timespan + timespan has no real dates and gives a timespan; date -
                    // date has two dates under subtraction and gives a timespan; date - timespan
                    // has one date and gives a date.
                    if (realDateNum == 0 || (operatorType == OperatorType.Subtraction && realDateNum == 2))
                    {
                        return new TimespanTypeDefinition();
                    }

                    return new DateTypeDefinition();
                }
            }


            // Numeric promotion: currency outranks decimal, which outranks integer, so integer *
            // currency gives currency.
            if (expressions.Any(expr => LiftTypeFromNullableWrapperIfNecessary(expr.DataType) is CurrencyTypeDefinition))
            {
                return new CurrencyTypeDefinition();
            }

            if (expressions.Any(expr => LiftTypeFromNullableWrapperIfNecessary(expr.DataType) is DecimalTypeDefinition))
            {
                return new DecimalTypeDefinition();
            }

            if (expressions.Any(expr => LiftTypeFromNullableWrapperIfNecessary(expr.DataType) is IntegerTypeDefinition))
            {
                return new IntegerTypeDefinition();
            }

            return new InvalidTypeDefinition();
        }

        /// <summary>
        /// Returns BooleanTypeDefinition unless an operand is rejected; then each rejected operand
        /// carries a message and the result is InvalidTypeDefinition.
        /// </summary>
        private ITypeDefinition LogicalExpressionDataType(OperatorType operatorType, List<IExpression> expressions,
            IOperatingContext operatingContext)
        {
            var isInvalid = false;
            switch (operatorType)
            {
                case OperatorType.StartsWith:
                case OperatorType.EndsWith:
                case OperatorType.Contains:
                    // Text operators accept only text or enumeration-indicator operands, compared
                    // by Equals against new instances, so this relies on value equality of those
                    // definitions; nullable wrappers are not unwrapped here.
                    var invalids = expressions.FindAll(expr =>
                        !expr.DataType.Equals(new TextTypeDefinition()) &&
                        !expr.DataType.Equals(new EnumerationIndicatorTypeDefinition()));
                    foreach (var expr in invalids)
                    {
                        CaptureErrorMessage(expr);
                        isInvalid = true;
                    }

                    break;
                default:
                    // Comparisons use the first operand's type as the reference; an empty list
                    // throws here, and the caller logs and rethrows that exception.
                    var dataType = expressions[0].DataType;

                    // Only operands that the type service finds incompatible with the reference
                    // type are examined further.
                    foreach (var expr in expressions.FindAll(expr =>
                        !TypeDefinitionService.Current.AreDataTypesCompatible(expr.DataType, dataType, operatingContext,
                            ProcessClassificationType.Unknown)))
                    {
                        dataType = dataType.InnerTypeDefinition;

                        var exprDataType = expr.DataType.IsNullableWrapper()
                            ? expr.DataType.InnerTypeDefinition
                            : expr.DataType;
                        // An incompatible pair is still accepted when both the reference and the
                        // unwrapped operand type are integer, decimal or currency.
                        if (dataType is IntegerTypeDefinition || dataType is DecimalTypeDefinition ||
                            dataType is CurrencyTypeDefinition)
                        {
                            if (exprDataType is IntegerTypeDefinition || exprDataType is DecimalTypeDefinition ||
                                exprDataType is CurrencyTypeDefinition)
                            {
                                continue;
                            }

                            {
                                // The message shows the operand's unwrapped type but the first
                                // operand's own qualified type name.
                                var message = string.Format(
                                    "'{0}' of type '{1}' is not compatible with '{2}' of type '{3}'",
                                    expr, exprDataType.QualifiedName,
                                    expressions[0],
                                    expressions[0].DataType.QualifiedName);
                                expr.ErrorMessage = message;
                                ErrorMessages.Add(message);
                                isInvalid = true;
                            }
                        }
                        else
                        {
                            var message = string.Format(
                                "'{0}' of type '{1}' is not compatible with '{2}' of type '{3}'",
                                expr, exprDataType.QualifiedName,
                                expressions[0],
                                expressions[0].DataType.QualifiedName);
                            expr.ErrorMessage = message;
                            ErrorMessages.Add(message);
                            isInvalid = true;
                        }
                    }

                    break;
            }

            return isInvalid ? new InvalidTypeDefinition() : new BooleanTypeDefinition();
        }
    }
}
