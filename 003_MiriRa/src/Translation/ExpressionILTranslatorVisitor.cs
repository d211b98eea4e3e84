/*
 * Translates a parsed expression tree into IL text by walking it with the visitor pattern and
 * recording one IL string for each visited node in a dictionary keyed by the expression objects.
 * Each Visit overload first makes its children accept the visitor, then builds its own text from
 * the children's stored strings, so entries fill from the leaves up to the root. Binary operators
 * are routed to timespan arithmetic, case-insensitive calls, nullable-guarded helper calls or
 * plain infix text. Special functions such as Sum, DaysBetween and GetEnumProperty get dedicated
 * helpers. The lookup-criteria properties change how filter operands are suffixed and whether
 * identifiers receive an originator prefix, so they must be set before the root is visited and
 * RetrieveGeneratedIl is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.BoundedContext;

namespace MiriRa.Translation
{
    /// <summary>
    /// Flattens an expression's parse tree to generate IL
    /// </summary>
    public class ExpressionILTranslatorVisitor : IExpressionVisitor
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ExpressionILTranslatorVisitor()
        {
            // The map starts empty and is only ever added to or overwritten, so one visitor can
            // translate several roots in turn and each root's IL stays retrievable afterwards.
            m_GeneratedIl = new Dictionary< IExpression, string >();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Visits a binary operator expression
        /// </summary>
        /// <param name="expression"> the binary operator expression to visit </param>
        public void Visit(IBinaryOperatorExpression expression)
        {
            // Every Visit overload logs the failing node through ExceptionLogger and rethrows, so
            // an error deep in the tree is logged once at each enclosing level as the exception
            // unwinds.
            try
            {
                // Both operands are translated before anything else because the filter
                // post-processing and the final operator text read their entries from
                // m_GeneratedIl.
                expression.LeftExpression.Accept(this);
                expression.RightExpression.Accept(this);
                if (IsLookupCriteria)
                {
                    postProcessFilterExpression(expression.LeftExpression, true, expression.OperatorType);
                    postProcessFilterExpression(expression.RightExpression, false, expression.OperatorType);
                }
                // The left operand is post-processed with isLeftSide true, so only the right
                // operand gets nullable unwrapping, while both sides can receive the .Id suffix.
                m_GeneratedIl[expression] = processBinaryOperatorExpression(expression);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting binary operator expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits an enumeration expression
        /// </summary>
        /// <param name="expression"> the enumeration expression to visit </param>
        public void Visit( IEnumerationExpression expression )
        {
            try
            {
                // For example, an enumeration type whose normalized name is Status and whose value
                // is Open becomes the text Status.Open.
                m_GeneratedIl[ expression ] = String.Format( "{0}.{1}", expression.DataType.NormalizedName(), expression.EnumerationValue );
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting enumeration expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits a unary operator expression
        /// </summary>
        /// <param name="expression"> the unary operator expression to visit </param>
        public void Visit(IUnaryOperatorExpression expression)
        {
            try
            {
                // The operand is translated first; processUnaryOperatorExpression then prepends
                // the negation text to the operand's stored IL.
                expression.Expression.Accept(this);
                m_GeneratedIl[expression] = processUnaryOperatorExpression(expression);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting unary operator expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits a timespan expression
        /// </summary>
        /// <param name="expression"> the timespan expression to visit </param>
        public void Visit(ITimespanExpression expression)
        {
            try
            {
                expression.Expression.Accept(this);
                // The unit name is appended after a single space, so a value 5 in days becomes "5
                // Days"; processTimeComparisonOperatorStatement later cuts at the last space to
                // recover "5". An unknown unit yields null, leaving "5 " with a trailing space,
                // which the same cut also reduces to "5".
                m_GeneratedIl[expression] = m_GeneratedIl[expression.Expression] + " " + convertTimespanTypeToIl(expression.TimespanType);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting timespan expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits a member access expression
        /// </summary>
        /// <param name="expression"> the member access expression to visit </param>
        public void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // Owner and member are both translated up front, so a member that is itself a
                // member access already carries its own brackets and closing characters when this
                // node concatenates it.
                expression.Owner.Accept(this);
                expression.Member.Accept(this);
                var il = new StringBuilder();
                var ownerWrapperCharacter = string.Empty;
                LookupListTypeDefinition parentLookupListTypeDefinition;
                if (expression.ParentExpression != null)
                {
                    parentLookupListTypeDefinition = expression.ParentExpression.DataType as LookupListTypeDefinition;
                    bool requireQuotes;
                    if (parentLookupListTypeDefinition != null &&
                        tryGetLookupListIndexValue(parentLookupListTypeDefinition, expression.Owner, out requireQuotes))
                    {
                        // Identifier keys are quoted, so the suffix is "\"]"; a lookup call key is
                        // not quoted, so the suffix is just "]".
                        ownerWrapperCharacter = (requireQuotes ? "\"" : string.Empty)+"]";
                    }
                }
                // For Date.DifferenceInDays, DifferenceInMonths and DifferenceInYears the owner
                // text is replaced by Calendar, keeping any closing suffix computed above.
                if (isSpecialFunctionHelper(expression))
                { // Functions with attached properties need to be treated specially
                    il.AppendFormat("Calendar{0}", ownerWrapperCharacter);
                }
                else
                {
                    il.AppendFormat("{0}{1}", m_GeneratedIl[expression.Owner], ownerWrapperCharacter);
                }

                var processed = false;
                // The variable is reused: this time it is the owner's own type that decides
                // whether the member is written as an indexer instead of a dotted property.
                parentLookupListTypeDefinition = expression.Owner.DataType as LookupListTypeDefinition;
                bool requireMemberQuotes;
                if (parentLookupListTypeDefinition != null &&
                    tryGetLookupListIndexValue(parentLookupListTypeDefinition, expression.Member, out requireMemberQuotes))
                {
                    var memberWrapperCharacter = requireMemberQuotes ? "\"" : string.Empty;
                    // For example, owner Customers with identifier member Name gives
                    // Customers["Name"]. A Lookup call member instead contributes its key
                    // argument's IL, because tryGetLookupListIndexValue overwrote the call's
                    // entry, giving Customers[key] with no quotes.
                    il.AppendFormat("[{0}{1}", memberWrapperCharacter, m_GeneratedIl[expression.Member]);
                    processed = true;
                    if (!(expression.Member is IMemberAccessExpression))
                    {
                        il.AppendFormat("{0}]", memberWrapperCharacter);
                    }
                }
                if (!processed)
                {
                    // Members that are not lookup-list indexes fall back to plain dotted access,
                    // e.g. Order plus Total gives Order.Total.
                    il.AppendFormat(".{0}", m_GeneratedIl[expression.Member]);
                }

                m_GeneratedIl[expression] = Convert.ToString(il);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting member access expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits a system defined enumeration expression
        /// </summary>
        /// <param name="expression"> the system defined enumeration expression to visit </param>
        public void Visit(ISystemEnumerationExpression expression)
        {
            try
            {
                // il stays null when the enumeration type is not handled below or when the
                // expected type definition cast fails, and that null is stored as the node's IL.
                string il = null;

                switch (expression.EnumerationType)
                {
                    case SystemEnumerationType.Views:
                        var viewEnumerationTypeDefinition = expression.PropertyChain.DataType as ViewEnumerationEntryTypeDefinition;
                        if (viewEnumerationTypeDefinition != null)
                        {
                            // The view's URL is emitted as a quoted string literal in place of the
                            // enumeration entry.
                            il = String.Format("\"{0}\"", viewEnumerationTypeDefinition.ViewDefinition.ViewUrl);
                        }
                        break;

                    case SystemEnumerationType.TranslationKeys:
                        // The property chain's own text, wrapped in double quotes, serves as the
                        // translation key.
                        il = String.Format("\"{0}\"", expression.PropertyChain);
                        break;

                    case SystemEnumerationType.Resources:

                        var resourceTypeDefinition = expression.PropertyChain.DataType as ImageResourceEnumEntryTypeDefinition;
                        if (resourceTypeDefinition != null)
                        {
                            // Resources from the common theme are tagged Common and all others
                            // Theme, so the literal takes the form "Group:Common:Name.Extension"
                            // using the project group, the resource name and its extension.
                            var themeName = (resourceTypeDefinition.ThemeResource.ThemeName == Settings.Current.CommonThemeName ? "Common" : "Theme");
                            il = String.Format("\"{0}:{1}:{2}.{3}\"", ProjectDefinition.Current.Group, themeName, resourceTypeDefinition.ThemeResource.Name, resourceTypeDefinition.ThemeResource.Extension);
                        }

                        break;

                    case SystemEnumerationType.ValidationResult:
                        // Comparison is by text: the property chain's string form is matched
                        // against the name of BooleanOperatorType.ErrorsExist, and any other value
                        // yields the no-error check.
                        if (Convert.ToString(expression.PropertyChain) == Convert.ToString(BooleanOperatorType.ErrorsExist))
                        {
                            il = String.Format("Validation.ContainsError( Outputs.Validations )");
                        }
                        else
                        {
                            il = String.Format("Validation.ContainsNoError( Outputs.Validations )");
                        }

                        break;
                }

                m_GeneratedIl[expression] = il;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting system enumeration expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits a literal expression
        /// </summary>
        /// <param name="expression"> the literal expression to visit </param>
        public void Visit(ILiteralExpression expression)
        {
            try
            {
                var result = expression.StringValue;
                // Decimal literals get the C# m suffix, so 2.5 becomes 2.5m; all other literals
                // pass through unchanged.
                if (expression.DataType is DecimalTypeDefinition)
                {
                    result = expression.StringValue + "m";
                }

                m_GeneratedIl[expression] = result;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting literal expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits an identifier expression
        /// </summary>
        /// <param name="expression"> the identifier expression to visit </param>
        public void Visit(IIdentifierExpression expression)
        {
            try
            {
                // The qualifier is applied only to identifiers that are not children, so in a
                // chain such as a.b only the leading a is passed through IdentifierQualifier.
                if (IdentifierQualifier != null && !expression.IsChild)
                {
                    m_GeneratedIl[expression] = IdentifierQualifier(expression.StringValue);
                }
                else
                {
                    m_GeneratedIl[expression] = expression.StringValue;
                }

                // The originator entity's normalized name is concatenated directly in front of the
                // identifier text with no separator added here; when FindOriginatorEntity returns
                // null the text is left as it is.
                if (shouldPrefixProcessOriginToIdentifier(expression))
                {
                    var processOrigin = TranslationModelManagementService.Current.FindOriginatorEntity(expression.VariableDefinition, OperatingContext);
                    if (processOrigin != null)
                    {
                        m_GeneratedIl[expression] = processOrigin.NormalizedName() + m_GeneratedIl[expression];
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting identifier expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits a parenthesized expression
        /// </summary>
        /// <param name="expression"> the parenthesized expression to visit </param>
        public void Visit(IParenthesizedExpression expression)
        {
            try
            {
                expression.ChildExpression.Accept(this);
                // The child's IL is simply wrapped, so a child rendered as a Plus b becomes (a
                // Plus b), preserving the grouping from the source expression.
                m_GeneratedIl[expression] = "(" + m_GeneratedIl[expression.ChildExpression] + ")";
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting parenthesized expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits a function call expression
        /// </summary>
        /// <param name="expression"> the function call expression to visit </param>
        public void Visit(IFunctionCallExpression expression)
        {
            try
            {
                // Function names are matched against keyword constants in order; only names that
                // match none of them fall through to the generic Name( args ) form below.
                if (expression.Name == ProcessIlKeywordProviderService.Sum)
                {
                    visitSumFunctionHelper(expression);
                }
                else if (expression.Name == ProcessIlKeywordProviderService.DaysBetween)
                {
                    visitDaysBetweenHelper(expression);
                }
                else if (expression.Name == ProcessIlKeywordProviderService.DayOfWeek)
                {
                    visitDayOfWeekHelper(expression);
                }
                else if (expression.Name == ProcessIlKeywordProviderService.GetEnumDescription)
                {
                    visitTextGetEnumDescriptionHelper(expression);
                }
                else if (expression.Name == ProcessIlKeywordProviderService.GetEnumProperty)
                {
                    visitTextGetEnumPropertyHelper(expression);
                }
                else if (expression.Name == ProcessIlKeywordProviderService.GetPropertyChanges)
                {
                    visitEntityGetPropertyChangesHelper(expression);
                }
                else
                {
                    var il = new StringBuilder();
                    var isFirstArgument = true;
                    // The generic form is Name( a, b ) with a space inside each parenthesis; a
                    // call with no arguments yields Name(  ) with two spaces.
                    il.AppendFormat("{0}( ", expression.Name);
                    foreach (var argument in expression.Arguments)
                    {
                        if (!isFirstArgument)
                        {
                            il.Append(", ");
                        }
                        // Each argument is visited just before its text is appended, so arguments
                        // are translated strictly left to right.
                        argument.Accept(this);
                        il.Append(m_GeneratedIl[argument]);
                        isFirstArgument = false;
                    }
                    il.Append(" )");

                    m_GeneratedIl[expression] = Convert.ToString(il);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting function call expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the generated IL 
        /// </summary>
        /// <param name="rootExpression">the root of the expression ie container for the other expressions that we wish to retrieve</param>
        /// <returns>The il used to represent the given expression</returns>
        public string RetrieveGeneratedIl(IExpression rootExpression)
        {
            try
            {
                // The dictionary indexer throws KeyNotFoundException if the root has not accepted
                // this visitor yet, so call rootExpression.Accept(visitor) first; the exception is
                // logged and rethrown.
                return m_GeneratedIl[rootExpression];
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving generated IL");
                throw;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the function to use to qualify identifiers by appending type parameters
        /// </summary>
        public Func<string, string> IdentifierQualifier { get; set; }

        /// <summary>
        /// Gets or sets the variable definition context
        /// </summary>
        public IVariableDefinitionCollection VariableContext { get; set; }

        /// <summary>
        /// Gets or sets the operating context within which we are evaluating the lookup criteria
        /// </summary>
        public IOperatingContext OperatingContext { get; set; }

        /// <summary>
        /// Gets or sets the process classification type currently being processed
        /// </summary>
        public ProcessClassificationType ProcessClassificationType { get; set; }

        /// <summary>
        /// Gets or sets if the parse is for a lookup list criteria
        /// </summary>
        public bool IsLookupCriteria { get; set; }

        /// <summary>
        /// Gets or sets the complex lookup root expression, denotes the part of the input expression that is an input to the lookup method
        /// </summary>
        public IExpression ComplexLookupRootExpression { get; set; }

        /// <summary>
        /// Gets or sets a lookup criterion expression, represents the portion of the input expression to the lookup method which is used as criterion
        /// </summary>
        public IExpression LookupComponentExpression { get; set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// Holds the IL of every node visited so far, keyed by the expression object; parents read
        /// their children's entries from it, and lookup post-processing and the Lookup index
        /// handling overwrite entries in place.
        /// </summary>
        private readonly Dictionary<IExpression, string> m_GeneratedIl;

        /// <summary>
        /// Returns true for the six plain and six optional relational and equality operators;
        /// arithmetic and text operators such as StartsWith return false.
        /// </summary>
        private static bool isComparisonOperator(OperatorType type)
        {
            switch (type)
            {
                case OperatorType.Equality:
                case OperatorType.OptionalEquality:
                case OperatorType.Inequality:
                case OperatorType.OptionalInequality:
                case OperatorType.LessThan:
                case OperatorType.OptionalLessThan:
                case OperatorType.LessThanOrEqualTo:
                case OperatorType.OptionalLessThanOrEqualTo:
                case OperatorType.GreaterThan:
                case OperatorType.OptionalGreaterThan:
                case OperatorType.GreaterThanOrEqualTo:
                case OperatorType.OptionalGreaterThanOrEqualTo:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does this function require special attached processing?
        /// </summary>
        /// <param name="expression">the expression to check</param>
        /// <returns>whether or not the expression is a special function / helper </returns>
        private bool isSpecialFunctionHelper(IMemberAccessExpression expression)
        {
            // The check compares the owner's generated text, not its type, against the Date
            // keyword, so it works only after the owner has been visited.
            if (m_GeneratedIl[expression.Owner] == ProcessIlKeywordProviderService.Date &&
                expression.Member is IFunctionCallExpression)
            {
                var functionCall = expression.Member as IFunctionCallExpression;
                if (functionCall.Name == ProcessIlKeywordProviderService.DifferenceInDays ||
                    functionCall.Name == ProcessIlKeywordProviderService.DifferenceInMonths ||
                    functionCall.Name == ProcessIlKeywordProviderService.DifferenceInYears)
                {
                    return true;
                }
            }

            return false;
        }

        private bool shouldPrefixProcessOriginToIdentifier(IIdentifierExpression expression)
        {
            // Outside lookup criteria every identifier is a candidate for the originator prefix;
            // inside, identifiers belonging to the lookup's own input are excluded.
            var result = true;
            if (IsLookupCriteria)
            {
                // These criteria are called outside the process so we have to prefix it with the correct context

                if (ComplexLookupRootExpression != null)
                {
                    // When both properties are set, only ComplexLookupRootExpression is consulted
                    // because of the else-if.
                    result = !isComplexLookupRootExpression(expression);
                }
                else if (LookupComponentExpression != null)
                {
                    result = !isLookupComponentExpression(expression);
                }
            }

            return result;
        }

        private bool isComplexLookupRootExpression(IIdentifierExpression expression)
        {
            var result = false;
            if (ComplexLookupRootExpression != null)
            {
                // Only identifiers that also implement IMemberAccessComponent can match; the
                // comparison uses the ToString text of the root expressions, not object identity.
                var expressionAsIMemberAccessComponent = expression as IMemberAccessComponent;
                if (expressionAsIMemberAccessComponent != null)
                {
                    var expressionRootExpression = expressionAsIMemberAccessComponent.RootExpression;
                    if (expressionRootExpression != null &&
                        expressionRootExpression.ToString().Equals(ComplexLookupRootExpression.ToString()))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        private bool isLookupComponentExpression(IIdentifierExpression expression)
        {
            var result = false;
            if (LookupComponentExpression != null)
            {
                var expressionText = new StringBuilder();
                // Walks up the ParentExpression chain, inserting each node's text at the front and
                // separating with dots, so a node A under parent B yields B.A; the walk stops at
                // the first parent that is not an IMemberAccessComponent.
                IMemberAccessComponent iterator = expression;
                while (iterator != null)
                {
                    if (expressionText.Length > 0)
                    {
                        expressionText.Insert(0, ".");
                    }
                    expressionText.Insert(0, iterator.ToString());
                    iterator = iterator.ParentExpression as IMemberAccessComponent;
                }

                var completeExpressionAsString = expressionText.ToString();
                var lookupComponentExpressionAsString = LookupComponentExpression.ToString();
                // An ordinal, case-sensitive text comparison against the lookup component
                // expression decides the match.
                if (String.Equals(completeExpressionAsString, lookupComponentExpressionAsString))
                {
                    result = true;
                }
            }

            return result;
        }

        private void postProcessFilterExpression(IExpression expression, bool isLeftSide, OperatorType operatorType)
        {
            // We assume any filter expression ("<owner path> <comparator> <value>" where <comparator> in [eq, ne, ge, le, lt, gt], and <owner path> as referring to an entity type) 
            // is such that the ultimate leaf of <owner path> is a yea or nay pertaining to the binding on entity references as literals and entity references as entity references.  
            //
            // Similarly E.<collection>.Any(...) can take either a fully qualified list containing all entities
            // OR, a list of entity Id's as strings

            if (!isLeftSide)
            {
                // Optional operators keep the nullable wrapper so the nullable helper calls can
                // compare it; any other operator gets the raw value with a default. For example, a
                // nullable date on the right of an Equality becomes
                // value.RawDate.GetValueOrDefault.
                if (expression.DataType.IsNullableWrapper() && !isGuardedNullableOperator(operatorType))
                {
                    var innerDataType = expression.DataType.InnerTypeDefinition;
                    if (innerDataType is DateTypeDefinition)
                    {
                        m_GeneratedIl[expression] += ".RawDate.GetValueOrDefault";
                    }
                    else if (innerDataType is DecimalTypeDefinition || innerDataType is CurrencyTypeDefinition)
                    {
                        m_GeneratedIl[expression] += ".RawDecimal.GetValueOrDefault";
                    }
                    else if (innerDataType is IntegerTypeDefinition)
                    {
                        m_GeneratedIl[expression] += ".RawInteger.GetValueOrDefault";
                    }
                }
                else if (expression.DataType is CurrencyTypeDefinition)
                {
                    // Non-nullable currency values are compared through their raw decimal.
                    m_GeneratedIl[expression] += ".RawDecimal";
                }

                // This check is separate from the chain above, so a sequence operand on the right
                // gets .SequenceValue regardless of the nullable handling.
                if (expression.DataType is SequenceTypeDefinition)
                {
                    m_GeneratedIl[expression] += ".SequenceValue";
                }
            }

            // Both sides reach this step: an entity, query-service or event-detail operand is
            // compared by its Id, so Customer becomes Customer.Id.
            if (expression.DataType.Classification.HasAnyFlag(TypeDefinitionClassification.Entity, TypeDefinitionClassification.QueryService) ||
                expression.DataType is EventDetailTypeDefinition)
            {
                m_GeneratedIl[expression] += ".Id";
            }
        }

        /// <summary>
        /// Process the Sum function
        /// </summary>
        /// <param name="expression">the expression to process</param>
        private void visitSumFunctionHelper(IFunctionCallExpression expression)
        {
            // The arguments are copied to a list so they can be indexed; the first is expected to
            // be the list and the second the member to total.
            var arguments = expression.Arguments.ToList();
            Guard.State(arguments.Count != 2, "Invalid number of arguments in list sum");

            var il = new StringBuilder();
            il.AppendFormat("{0}( ", expression.Name);

            // 1st argument

            var firstArgument = arguments[0];
            // The list argument is translated with this visitor, so it gets the usual qualifier
            // and originator prefix.
            firstArgument.Accept(this);
            il.Append(m_GeneratedIl[firstArgument]);

            il.Append(", ");

            // 2nd argument - The sum member - require specialized processing

            var secondArgument = arguments[1];
            string sumMember;
            // A member path cannot be translated in this visitor's context because it refers to
            // the list item, so it is handed to processAggregationMemberAccessExpression; any
            // other second argument is translated normally.
            if (secondArgument is IMemberAccessExpression)
            {
                sumMember = processAggregationMemberAccessExpression(firstArgument, secondArgument);
            }
            else
            {
                secondArgument.Accept(this);
                sumMember = m_GeneratedIl[secondArgument];
            }

            il.Append(sumMember);

            il.Append(" )");

            // The result has the form Sum( list, member ), using the function name exactly as it
            // appeared in the call.
            m_GeneratedIl[expression] = Convert.ToString(il);
        }

        /// <summary>
        /// Process the Date.DaysBetween function
        /// </summary>
        /// <param name="expression">the expression to process</param>
        private void visitDaysBetweenHelper(IFunctionCallExpression expression)
        {
            Guard.State(expression.Arguments.Count != 2, "Invalid number of arguments in Date.DaysBetween");

            // Both dates are translated through prepareDateArgs, so nullable wrappers are
            // unwrapped to their raw date value before being passed.
            var leftILProcessed = prepareDateArgs(expression.Arguments[0]);
            var rightILProcessed = prepareDateArgs(expression.Arguments[1]);
            var info = string.Format("{0}( {1}, {2} )", expression.Name, leftILProcessed, rightILProcessed);

            m_GeneratedIl[expression] = info;
        }

        /// <summary>
        /// Process the Date.DayOfWeek function
        /// </summary>
        /// <param name="expression">the expression to process</param>
        private void visitDayOfWeekHelper(IFunctionCallExpression expression)
        {
            Guard.State(expression.Arguments.Count != 1, "Invalid number of arguments in Date.DayOfWeek");

            var firstArgProcessed = prepareDateArgs(expression.Arguments[0]);
            // The single argument is unwrapped in the same way as the DaysBetween arguments.
            var info = string.Format("{0}( {1} )", expression.Name, firstArgProcessed);

            m_GeneratedIl[expression] = info;
        }

        /// <summary>
        /// Process the Text.GetEnumDescription function
        /// </summary>
        /// <param name="expression">the expression to process</param>
        private void visitTextGetEnumDescriptionHelper(IFunctionCallExpression expression)
        {
            var arguments = expression.Arguments.ToList();
            Guard.State(arguments.Count != 1, "Invalid number of arguments in Text.GetEnumDescription");

            var il = new StringBuilder();
            // The call is rewritten to the ConvertToUiString keyword rather than
            // GetEnumDescription, wrapping the argument's IL unchanged.
            il.AppendFormat("{0}( ", ProcessIlKeywordProviderService.ConvertToUiString);

            // 1st argument

            var firstArgument = arguments[0];
            firstArgument.Accept(this);
            il.Append(m_GeneratedIl[firstArgument]);
            il.Append(" )");

            m_GeneratedIl[expression] = Convert.ToString(il);
        }

        /// <summary>
        /// Process the Text.GetEnumProperty function
        /// </summary>
        /// <param name="expression">the expression to process</param>
        private void visitTextGetEnumPropertyHelper(IFunctionCallExpression expression)
        {
            var arguments = expression.Arguments.ToList();
            Guard.State(arguments.Count != 1, "Invalid number of arguments in Text.GetEnumProperty");

            var il = new StringBuilder();

            il.AppendFormat("{0}( ", ProcessIlKeywordProviderService.ConvertToUiString);

            // 1st argument

            var firstArgument = arguments[0];
            firstArgument.Accept(this);
            var firstArgumentProcessed = m_GeneratedIl[firstArgument];

            // Splits the translated argument at its last period, so Status.Open becomes the owner
            // Status and the quoted property name "Open". An argument whose IL has no period makes
            // LastIndexOf return -1, and Substring then throws, which the caller logs and
            // rethrows.
            var lastPeriod = firstArgumentProcessed.LastIndexOf('.');
            il.Append(firstArgumentProcessed.Substring(0, lastPeriod));
            il.AppendFormat(", \"{0}\" )", firstArgumentProcessed.Substring(lastPeriod + 1));

            m_GeneratedIl[expression] = Convert.ToString(il);
        }

        /// <summary>
        /// Processes Entity.GetPropertyChanges
        /// </summary>
        /// <param name="expression">the expression to process</param>
        private void visitEntityGetPropertyChangesHelper(IFunctionCallExpression expression)
        {
            var arguments = expression.Arguments.ToList();
            Guard.State(arguments.Count != 1, "Invalid number of arguments in Entity.GetPropertyChanges");

            var il = new StringBuilder();
            il.AppendFormat("{0}( ", ProcessIlKeywordProviderService.GetPropertyChanges);

            // 1st argument - required entity property

            var arg = arguments[0];
            // The argument is checked to be a member access and not to have a list type before it
            // is translated.
            Guard.State(!(arg is IMemberAccessExpression), "Entity.GetPropertyChanges expects an entity property expression");
            Guard.State(arg.DataType.IsList(), "Entity.GetPropertyChanges has an invalid argument");

            arg.Accept(this);
            var argProcessed = m_GeneratedIl[arg];
            
            // As with GetEnumProperty, the text before the last period is the owning object and
            // the text after it the property name; IL without a period makes Substring throw.
            var lastPeriod = argProcessed.LastIndexOf('.');
            il.Append(argProcessed.Substring(0, lastPeriod));
            var propertyName = argProcessed.Substring(lastPeriod + 1);

            var appendEntityId = string.Empty;
            // Entity-typed properties have the Id keyword appended to the quoted name, so
            // Order.Customer becomes GetPropertyChanges( Order, "Customer" plus Id keyword ).
            if (arg.DataType.IsEntity())
            {
                appendEntityId = ProcessIlKeywordProviderService.Id;
            }

            il.AppendFormat(", \"{0}{1}\" )", propertyName, appendEntityId);

            m_GeneratedIl[expression] = Convert.ToString(il);
        }

        private string prepareDateArgs(IExpression arg)
        {
            arg.Accept(this);
            var ret = m_GeneratedIl[arg];
            // Nullable dates gain the RawDate and Value keywords as dotted members; plain dates
            // are used as translated.
            if (arg.DataType.IsNullableWrapper())
            {
                ret += string.Format(".{0}.{1}", ProcessIlKeywordProviderService.RawDate, ProcessIlKeywordProviderService.Value);
            }
            return ret;
        }

        /// <summary>
        /// Translates a member access expression
        /// </summary>
        /// <param name="owner"> the owning expression </param>
        /// <param name="member"> the owned expression </param>
        private string processAggregationMemberAccessExpression(IExpression owner, IExpression member)
        {
            // We don't want to pollute the variable context with the Sum member variables, lets create a new variable context
            // and just set the this and process token variables

            var variableContext = (VariableDefinitionCollection)VariableContext.Clone();
            // The cast assumes the owner is a list; the item type becomes the type of the
            // temporary variable, so member paths resolve against a single list item.
            var listDataType = ((ListTypeDefinition)owner.DataType).ListItemTypeDefinition;

            const string variableName = "ZZZListSumMemberVariableZZZ";
            // Defining the variable on the clone keeps it out of VariableContext, so later
            // expressions cannot see or collide with it.
            variableContext.DefineVariable(variableName, listDataType, VariableType.Local);

            // The member is re-parsed from its ToString text, so the original member node is never
            // visited by this visitor and gets no entry in m_GeneratedIl.
            var sumMemberString = String.Format("{0}.{1}", variableName, member);
            var sumMemberExpression = ExpressionParser.Current.Parse(sumMemberString, variableContext, OperatingContext);
            
            // The nested visitor copies only the variable, operating and process classification
            // contexts; IdentifierQualifier, IsLookupCriteria and the lookup expressions stay
            // unset, so no qualifier or lookup handling applies there.
            var visitor = new ExpressionILTranslatorVisitor();
            visitor.VariableContext = variableContext;
            visitor.OperatingContext = OperatingContext;
            visitor.ProcessClassificationType = ProcessClassificationType;
            
            sumMemberExpression.Accept(visitor);

            // The temporary variable and its dot are removed from the result, so a member Amount
            // parsed as the variable followed by .Amount comes back as plain Amount.
            return visitor.RetrieveGeneratedIl(sumMemberExpression).RemoveAll(variableName + ".");
        }

        private bool tryGetLookupListIndexValue(LookupListTypeDefinition parent, IExpression child, out bool requireMemberQuotes)
        {
            var isIndexableMemberAccess = false;
            requireMemberQuotes = false;
            
            // A member access child is reduced to its left-most owner, so for a.b.c only a decides
            // whether the child acts as an index.
            if ( child is IMemberAccessExpression )
            {
                child = getFirstExpressionInMemberAccessExpression(child as IMemberAccessExpression);
            }

            if (child is IIdentifierExpression)
            {
                // Identifier keys are treated as named string indexes, hence the quotes.
                isIndexableMemberAccess = true;
                requireMemberQuotes = true;
            }
            else if (child is IFunctionCallExpression)
            {
                var functionCall = child as IFunctionCallExpression;
                // Only a call to the list's own lookup method makes the child an index; any other
                // function call, or any other kind of child, leaves both outputs false.
                if (parent.LookupMethodName == functionCall.Name)
                {
                    // This is a call to Lookup
                    isIndexableMemberAccess = true;

                    // n.b. As of 7.0 Lookup can only have one argument, the key
                    // The new argument object type coming from the lookup component has no children.
                    var firstArgument = functionCall.Arguments.FirstOrDefault();
                    if (firstArgument != null)
                    {
                        // The call's entry is overwritten with its key argument's IL, so the
                        // member access that reads m_GeneratedIl for this node emits the key
                        // instead of the call. A call with no arguments keeps its existing entry.
                        firstArgument.Accept(this);
                        m_GeneratedIl[child] = m_GeneratedIl[firstArgument];
                    }
                }
            }
            return isIndexableMemberAccess;
        }

        private IExpression getFirstExpressionInMemberAccessExpression(IMemberAccessExpression expression)
        {
            // Recurses down the Owner side only; for ((a.b).c) it returns a, the first
            // non-member-access owner it finds.
            var leftMostExpression = expression.Owner as IMemberAccessExpression;
            if (leftMostExpression != null)
            {
                return getFirstExpressionInMemberAccessExpression(leftMostExpression);
            }

            return expression.Owner;
        }

        private string getOptionalBinaryOperatorStatement(IBinaryOperatorExpression expression)
        {
            // Note: We work around the IL limitation of ?(x == 5) not working in lookups by translating it into the unary case equals(x,5) otherwise we just construct a simple 
            //             comparison expression, arguably this approach is the most flexible and one I believe we could use instead of reducing it to syntax specific IL which is
            //             harder to modify post-generation.
            //
            var ownerClassName = expression.LeftExpression.DataType.IsEntity() ? ProcessIlKeywordProviderService.Entity : expression.LeftExpression.DataType.InnerTypeDefinition.Name;
            
            // Produces a helper call of the form ClassName.Keyword( left, right ) instead of an
            // infix operator; the keyword comes from getOptionalIlKeyword.
            var result = string.Format("{0}.{1}( {2}, {3} )", ownerClassName, getOptionalIlKeyword(expression.OperatorType), m_GeneratedIl[expression.LeftExpression], m_GeneratedIl[expression.RightExpression]);
            return result;
        }

        private string getOptionalIlKeyword(OperatorType operatorType)
        {
            // n.b. While mapping to an IL keyword that does not correspond to operator type is gross, in this case I
            //      am willing to do it to prevent a long single-function accessor instead of the more verbose 2 function call
            //      escalation
            //
            switch (operatorType)
            {
                // Each optional relational operator maps to its Nullable helper keyword; any other
                // operator returns null, which would print as an empty method name.
                case OperatorType.OptionalEquality:
                    return ProcessIlKeywordProviderService.NullableEquals;

                case OperatorType.OptionalInequality:
                    return ProcessIlKeywordProviderService.NullableNotEquals;

                case OperatorType.OptionalGreaterThan:
                    return ProcessIlKeywordProviderService.NullableGreaterThan;

                case OperatorType.OptionalGreaterThanOrEqualTo:
                    return ProcessIlKeywordProviderService.NullableGreaterThanOrEqualTo;

                case OperatorType.OptionalLessThan:
                    return ProcessIlKeywordProviderService.NullableLessThan;

                case OperatorType.OptionalLessThanOrEqualTo:
                    return ProcessIlKeywordProviderService.NullableLessThanOrEqualTo;
            }
            return null;
        }

        private string getCaseInsensitiveBinaryOperatorStatement(IBinaryOperatorExpression expression)
        {
            string keyword;
            switch (expression.OperatorType)
            {
                case OperatorType.Equality:
                case OperatorType.OptionalEquality:
                    keyword = "Equals";
                    break;

                case OperatorType.Inequality:
                case OperatorType.OptionalInequality:
                    keyword = "NotEquals";
                    break;

                case OperatorType.StartsWith:
                case OperatorType.OptionalStartsWith:
                    keyword = "StartsWith";
                    break;

                case OperatorType.EndsWith:
                case OperatorType.OptionalEndsWith:
                    keyword = "EndsWith";
                    break;

                case OperatorType.Contains:
                case OperatorType.OptionalContains:
                    keyword = "Contains";
                    break;

                default:
                    // Operators without a text-specific name fall back to the standard keyword,
                    // requested with false as its second argument.
                    keyword = ProcessIlKeywordProviderService.GetOperatorKeyword(expression.OperatorType, false);
                    break;
            }

            // Only the optional text operators use the nullable case-insensitive prefix, so
            // OptionalEquality yields Text, the NullableCaseInsensitive keyword and Equals joined
            // together, followed by ( left, right ).
            var ilKeyword = isGuardedNullableComparisonOperator(expression.OperatorType) ? ProcessIlKeywordProviderService.NullableCaseInsensitive : ProcessIlKeywordProviderService.CaseInsensitive;

            var result = string.Format("{0}.{1}{2}( {3}, {4} )", ProcessIlKeywordProviderService.Text, ilKeyword, keyword, m_GeneratedIl[expression.LeftExpression], m_GeneratedIl[expression.RightExpression]);

            return result;
        }

        private bool isGuardedNullableComparisonOperator(OperatorType type)
        {
            // Covers the optional equality, inequality and three text operators, but not the
            // optional relational operators.
            switch (type)
            {
                case OperatorType.OptionalEquality:
                case OperatorType.OptionalInequality:
                case OperatorType.OptionalStartsWith:
                case OperatorType.OptionalEndsWith:
                case OperatorType.OptionalContains:
                    return true;
            }
            return false;
        }

        private bool isGuardedNullableOperator(OperatorType type)
        {
            // Covers the six optional equality and relational operators; the optional text
            // operators are not included, so they are not treated as guarded here.
            switch (type)
            {
                case OperatorType.OptionalEquality:
                case OperatorType.OptionalInequality:
                case OperatorType.OptionalGreaterThan:
                case OperatorType.OptionalGreaterThanOrEqualTo:
                case OperatorType.OptionalLessThan:
                case OperatorType.OptionalLessThanOrEqualTo:
                    return true;
            }
            return false;
        }

        private string processTextComparisonOperatorStatement(IBinaryOperatorExpression expression)
        {
            // Case insensitivity is checked first, so a case-insensitive optional equality goes to
            // the Text helper, not the nullable helper.
            if (expression.IsCaseInsensitive)
            {
                return getCaseInsensitiveBinaryOperatorStatement(expression);
            }
            if (isGuardedNullableOperator(expression.OperatorType))
            {
                return getOptionalBinaryOperatorStatement(expression);
            }

            var il = new StringBuilder();
            il.Append(m_GeneratedIl[expression.LeftExpression]);

            // For arithmetic operators the result type word is appended after the left operand
            // with a leading space and no trailing one; the keyword then follows directly, forming
            // one token such as IntegerMultipliedBy, the form also used for negation.
            if (!isComparisonOperator(expression.OperatorType))
            {
                if (expression.DataType is IntegerTypeDefinition)
                {
                    il.AppendFormat(" {0}", ProcessIlKeywordProviderService.Integer);
                }

                // Currency shares the Decimal type word with decimal results.
                if (expression.DataType is DecimalTypeDefinition || expression.DataType is CurrencyTypeDefinition)
                {
                    il.AppendFormat(" {0}", ProcessIlKeywordProviderService.Decimal);
                }

                if (expression.DataType is DateTypeDefinition)
                {
                    il.AppendFormat(" {0}", ProcessIlKeywordProviderService.DateTime);
                }
            }

            // The keyword lookup is told whether the left operand is text, compared with Equals
            // against a fresh TextTypeDefinition.
            var keyword = ProcessIlKeywordProviderService.GetOperatorKeyword(expression.OperatorType, expression.LeftExpression.DataType.Equals(new TextTypeDefinition()));
            switch (expression.OperatorType)
            {
                case OperatorType.Addition:
                case OperatorType.Subtraction:
                case OperatorType.Multiplication:
                case OperatorType.Division:
                    il.AppendFormat("{0} ", keyword);
                    break;

                case OperatorType.Equality:
                case OperatorType.OptionalEquality:
                case OperatorType.Inequality:
                case OperatorType.OptionalInequality:
                case OperatorType.LessThan:
                case OperatorType.OptionalLessThan:
                case OperatorType.LessThanOrEqualTo:
                case OperatorType.OptionalLessThanOrEqualTo:
                case OperatorType.GreaterThan:
                case OperatorType.OptionalGreaterThan:
                case OperatorType.GreaterThanOrEqualTo:
                case OperatorType.OptionalGreaterThanOrEqualTo:
                    // In lookup criteria, comparisons against a date or text right operand use the
                    // Text keyword fused with the operator keyword, e.g. left, then Text plus
                    // keyword, then right.
                    if (inLookupCriteriaTextComparisonOfValueTypeHelper(expression))
                    {
                        il.AppendFormat(" {0}{1} ", ProcessIlKeywordProviderService.Text, keyword);
                    }
                    else
                    {
                        il.AppendFormat(" {0} ", keyword);
                    }
                    break;

                case OperatorType.StartsWith:
                case OperatorType.EndsWith:
                case OperatorType.Contains:
                    il.AppendFormat(" {0} ", keyword);
                    break;
            }

            // The right operand is appended last; for arithmetic the keyword's trailing space
            // separates it, e.g. a Integer plus keyword, then b.
            il.Append(m_GeneratedIl[expression.RightExpression]);

            return Convert.ToString(il);
        }

        private bool inLookupCriteriaTextComparisonOfValueTypeHelper(IBinaryOperatorExpression o)
        {
            // Applies only inside lookup criteria; the right operand's inner type is compared by
            // Equals against new date and text type definitions.
            if (IsLookupCriteria && o.RightExpression != null)
            {
                var rightExpressionInnerDataType = o.RightExpression.DataType.InnerTypeDefinition;
                if (Equals(rightExpressionInnerDataType, new DateTypeDefinition()) || Equals(rightExpressionInnerDataType, new TextTypeDefinition()))
                {                    
                    return true;
                }
            }

            return false;
        }

        private string processTimeComparisonOperatorStatement(IBinaryOperatorExpression expression)
        {
            var il = new StringBuilder();
            il.Append(m_GeneratedIl[expression.LeftExpression]);

            // Only Addition and Subtraction write a verb; other operators leave the unit name
            // attached directly after the left operand.
            switch (expression.OperatorType)
            {
                case OperatorType.Addition:
                    il.Append(" Add");
                    break;

                case OperatorType.Subtraction:
                    il.Append(" Subtract");
                    break;
            }

            // This method is reached only when the right operand is a timespan expression, as
            // checked in processBinaryOperatorExpression, so the cast does not yield null here.
            var rightExpression = expression.RightExpression as ITimespanExpression;
            switch (rightExpression.TimespanType)
            {
                case TimespanType.Years:
                    il.Append("Years ");
                    break;

                case TimespanType.Months:
                    il.Append("Months ");
                    break;

                case TimespanType.Days:
                    il.Append("Days ");
                    break;

                case TimespanType.Hours:
                    il.Append("Hours ");
                    break;

                case TimespanType.Minutes:
                    il.Append("Minutes ");
                    break;

                case TimespanType.Seconds:
                    il.Append("Seconds ");
                    break;

                case TimespanType.Milliseconds:
                    il.Append("Milliseconds ");
                    break;
            }

            // trim off everything after the last space, which holds the timespan type
            var timespanIl = m_GeneratedIl[expression.RightExpression];
            // Tracing Start plus 5 days: the builder holds Start AddDays with a trailing space,
            // the timespan IL "5 Days" is cut to "5", and the result is Start AddDays 5.
            timespanIl = timespanIl.Substring(0, timespanIl.LastIndexOf(' '));

            il.Append(timespanIl);

            return Convert.ToString(il);
        }

        private string processBinaryOperatorExpression(IBinaryOperatorExpression expression)
        {
            // Timespan right operands take priority over every other binary form, including
            // case-insensitive and optional handling.
            if (expression.RightExpression is ITimespanExpression)
            {
                return processTimeComparisonOperatorStatement(expression);
            }

            return processTextComparisonOperatorStatement(expression);
        }

        private string processUnaryOperatorExpression(IUnaryOperatorExpression expression)
        {
            var il = new StringBuilder();

            if (expression.OperatorType == OperatorType.Negation)
            {
                // A negated literal becomes a direct minus sign, so 5 becomes -5; non-literal
                // integers and decimals are multiplied by minus one instead.
                if (expression.Expression is ILiteralExpression)
                {
                    il.Append("-");
                }
                else if (expression.DataType is IntegerTypeDefinition)
                {
                    il.Append("-1 IntegerMultipliedBy ");
                }
                else if (expression.DataType is DecimalTypeDefinition || expression.DataType is CurrencyTypeDefinition)
                {
                    // The decimal form uses a decimal literal so the multiplication stays decimal,
                    // e.g. -1.0m DecimalMultipliedBy Price.
                    il.Append("-1.0m DecimalMultipliedBy ");
                }

                // A negation of a non-literal of any other type falls through with no prefix,
                // emitting the operand's IL as it is.
                il.Append(m_GeneratedIl[expression.Expression]);
            }

            // Operators other than Negation leave the builder empty, so the node's IL is an empty
            // string.
            return Convert.ToString(il);
        }

        private string convertTimespanTypeToIl(TimespanType timespanType)
        {
            switch (timespanType)
            {
                case TimespanType.Years:
                    return "Years";
                case TimespanType.Months:
                    return "Months";
                case TimespanType.Days:
                    return "Days";
                case TimespanType.Hours:
                    return "Hours";
                case TimespanType.Minutes:
                    return "Minutes";
                case TimespanType.Seconds:
                    return "Seconds";
                case TimespanType.Milliseconds:
                    return "Milliseconds";
                default:
                    return null;
            }
        }
        #endregion
    }
}
