namespace MiriRa.Process
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using Renravel.Common;
    using Renravel.Common.Collection;
    using Renravel.Common.Utility;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.DataTransfer;
    using MiriRa.Expression;
    using MiriRa.Translation;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;
    using MiriRa.WebService;

    /// <summary>
    /// Specifies an <see cref="ILTextWriter" /> for Process IL.
    /// </summary>
    public class ProcessILTextWriter : ILTextWriter
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of a <see cref="ProcessILTextWriter" />.
        /// </summary>
        /// <param name="innerWriter">The inner writer.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
            : base(innerWriter, operatingContext)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Writes the mapping IL to map the input variables to the output and returns.
        /// </summary>
        /// <param name="inputOutputVariables">The input output variables.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteInputOutputMapping(IEnumerable<IVariableDefinition> inputOutputVariables)
        {
            try
            {
                /// If any input output variables found
                if (inputOutputVariables != null
                    && inputOutputVariables.Any())
                {
                    /// Foreach input output variable
                    foreach (var variableDefinition in inputOutputVariables)
                    {
                        /// Write the mapping il
                        this.WriteLine("{0} {2} = {1}{2}", ProcessIlKeywordProviderService.Var,
                            VariableConstants.InputsPrefix, variableDefinition.MemberName);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing mapping IL between input and output variables");
                throw;
            }
        }

        /// <summary>
        /// Writes the mapping IL to map the local variables to the output.
        /// </summary>
        /// <param name="inputOutputVariables">The input output variables.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLocalVariableToOutputMapping(IEnumerable<IVariableDefinition> inputOutputVariables)
        {
            try
            {
                /// If any input output variables found
                if (inputOutputVariables != null
                    && inputOutputVariables.Any())
                {
                    /// Foreach input output variable
                    foreach (var variableDefinition in inputOutputVariables)
                    {
                        /// Write the mapping il
                        this.WriteLine("{0}{1} = {1}", VariableConstants.OutputsPrefix, variableDefinition.MemberName);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                    "writing mapping IL between local and output variables");
                throw;
            }
        }

        /// <summary>
        /// Writes the process end IL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteProcessEnd(ProcessType processType, IProcessDefinition processDefinition)
        {
            try
            {
                this.WriteLine();
                // The Core type adds no prefix, so a core process ends with just End plus the kind
                // keyword. Other types put their enum name before it, which must match the prefix
                // written by WriteProcessStart.
                var processTypeString = processType == ProcessType.Normal ? string.Empty : Convert.ToString(processType);
                this.WriteEnd(processTypeString + this.GetProcessTypeKeyword(processDefinition));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing process end IL");
                throw;
            }
        }

        /// <summary>
        /// Writes a start of a process section.
        /// </summary>
        /// <param name="processName">The name of the process to write.</param>
        /// <param name="processType">The type of process to write.</param>
        /// <param name="baseProcessName">If the process is a Derived process, this must be a name of having a Core Process.</param>
        /// <param name="generationFlags">The flags passed on in the translation.</param>
        /// <param name="processDefinition">The ProcessDefinition to determine the core process type from.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteProcessStart(string processName, ProcessType processType, string baseProcessName, ModelGenerationFlag generationFlags, IProcessDefinition processDefinition)
        {
            try
            {
                // The name is checked before any use, so an empty name fails before anything is
                // written. For a derived process the base name must also be present.
                Guard.EmptyArgument(processName, "processName");

                if (processType == ProcessType.Derived)
                {
                    Guard.EmptyArgument(baseProcessName, "baseProcessName");
                }

                var processLine = new StringBuilder();
                var typeKeyword = processType == ProcessType.Normal ? string.Empty : Convert.ToString(processType);

                processLine.Append(typeKeyword).Append(this.GetProcessTypeKeyword(processDefinition));

                processLine.Append(" ");

                // Corrective processes are written without a name, and they are preceded by an
                // extra blank line.
                if (!processDefinition.Classification.IsCorrectiveProcess())
                {
                    processLine.Append(processName.RemoveAll(" "));
                }

                /// Conditionally determine if we need to have a process type
                if (processType == ProcessType.Derived)
                {
                    processLine.Append(" : ");
                    processLine.Append(baseProcessName.RemoveAll(" "));
                }

                if (processDefinition.Classification.IsCorrectiveProcess())
                {
                    this.WriteLine();
                }

                /// Write the process start IL
                this.WriteLine(Convert.ToString(processLine));
                this.WriteLine();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing process start IL for process [{0}]", processName);
                throw;
            }
        }

        /// <summary>
        /// Writes the process description to the IL
        /// </summary>
        /// <param name="processDescription">The process description.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteProcessDescription(string processDescription)
        {
            try
            {
                if (processDescription.IsNotEmpty())
                {
                    this.IncreaseIndent();
                    /// Write the process description
                    this.WriteLine("// ProcessDescription: " + "{0}", processDescription);
                    this.DecreaseIndent();
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing process description [{0}]", processDescription);
                throw;
            }
        }

        /// <summary>
        /// Writes a simple value assignment IL statement.
        /// </summary>
        /// <param name="variable">The name of the the variable target.</param>
        /// <param name="value">The value to assign to the variable target.</param>
        /// <param name="isDeclaration">if set to <see langword="true"/> [is declaration].</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteAssignment(string variable, string value, bool isDeclaration)
        {
            try
            {
                Guard.EmptyArgument(variable, "variable");
                Guard.EmptyArgument(value, "value");

                var variableKeyword = string.Empty;

                if (isDeclaration)
                {
                    variableKeyword = ProcessIlKeywordProviderService.Var + " ";
                }

                /// Write the value assignement
                this.WriteVerbatimLine(variableKeyword + $"{variable} = {value}");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing assignment IL for variable [{0}]", variable);
                throw;
            }
        }

        /// <summary>
        /// Writes the list management IL.
        /// </summary>
        /// <param name="listActionType">Type of the list action.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="parameterValue">The value of the parameter.</param>
        /// <param name="parameterListVariable">The target list variable.</param>
        /// <param name="listItemTypeName">Name of the list item type.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteUiParameterListManagement(ListActionType listActionType, string parameterName, string parameterValue, string parameterListVariable, string listItemTypeName)
        {
            try
            {
                Guard.EmptyArgument(parameterListVariable, "parameterListVariable");
                Guard.EmptyArgument(parameterName, "parameterName");
                Guard.EmptyArgument(parameterValue, "parameterValue");

                switch (listActionType)
                {
                    case ListActionType.Add:
                        // Add is the only UI list action that is supported. Any other action
                        // throws, and is logged and rethrown below.
                        this.WriteLine("{0}.{1}( {2}, {3}( \"{4}\", {5} ){{}} )", ProcessIlKeywordProviderService.List, listActionType, parameterListVariable, listItemTypeName, parameterName, parameterValue);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("listActionType");
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing UI parameter addition for item [{0}] in list [{1}]", parameterName, parameterListVariable);
                throw;
            }
        }

        /// <summary>
        /// Writes the list management IL.
        /// </summary>
        /// <param name="listActionType">Type of the list action.</param>
        /// <param name="listItem">The list item.</param>
        /// <param name="sourceList">The target list variable.</param>
        /// <param name="listItemTypeEntityName">Name of the entity type of the list item.</param>
        /// <param name="sourceListType">Type of the source list.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteListManagement(ListActionType listActionType, string listItem, string sourceList, string listItemTypeEntityName, string sourceListType)
        {
            try
            {
                Guard.EmptyArgument(sourceList, "sourceList");

                switch (listActionType)
                {
                    case ListActionType.Add:
                    case ListActionType.Remove:
                    case ListActionType.Merge:
                    case ListActionType.AddRange:
                    case ListActionType.MergeRange:
                    case ListActionType.Replace:
                        // When no entity type name is given, the plain List keyword is used. When
                        // one is given, the EntityList form is used, with the entity name as an
                        // extra argument.
                        if (string.IsNullOrWhiteSpace(listItemTypeEntityName))
                        {
                            this.WriteLine("{0}.{1} ( {2}, {3} )", ProcessIlKeywordProviderService.List, listActionType, sourceList, listItem);
                        }
                        else
                        {
                            this.WriteLine("{0}.{1} ( {2}, {3}, {4} )", ProcessIlKeywordProviderService.EntityList, listActionType, sourceList, listItem, listItemTypeEntityName);
                        }

                        break;
                    // Clear takes the list's type instead of an item, written as List<Type>.
                    case ListActionType.Clear:
                        if (string.IsNullOrWhiteSpace(listItemTypeEntityName))
                        {
                            this.WriteLine("{0}.{1} ( {2}, List<{3}> )", ProcessIlKeywordProviderService.List, listActionType, sourceList, sourceListType);
                        }
                        else
                        {
                            this.WriteLine("{0}.{1} ( {2}, List<{3}>, {4} )", ProcessIlKeywordProviderService.EntityList, listActionType, sourceList, sourceListType, listItemTypeEntityName);
                        }

                        break;
                    default:
                        this.WriteLine("{0}.{1} ( {2}, {3} )", ProcessIlKeywordProviderService.List, listActionType, sourceList, listItem);
                        break;
                }
            }
            catch (Exception exception)
            {
                // The action name is built inside Try so that a failure while formatting it does
                // not hide the original exception.
                var listActionTypeAsString = ExceptionLogger.Try(() => Convert.ToString(listActionType));
                ExceptionLogger.LogException(exception, "writing list management IL for action [{0}] on item [{1}] in list [{2}]", listActionTypeAsString, listItem, sourceList);
                throw;
            }
        }

        /// <summary>
        /// Writes the variable initialization for entities and entity lists.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="typeDefinition">The type definition.</param>
        /// <param name="initializationKeyword">The initialization keyword.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="isDeclaration">if set to <see langword="true"/> [is declaration].</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteVariableInitializationIl(string variableName, ITypeDefinition typeDefinition, string initializationKeyword, Dictionary<string, string> properties, bool isDeclaration)
        {
            try
            {
                var variableKeyword = string.Empty;

                if (isDeclaration)
                {
                    variableKeyword = ProcessIlKeywordProviderService.Var + " ";
                }

                /// Create a variable initialization context for the variable type
                var context = new VariableInitializationContext();

                context.Translate(variableName, typeDefinition, initializationKeyword, properties, variableKeyword, this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing variable initialization IL for variable [{0}] of type [{1}]", variableName, typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Writes the data lookup retrieved value mapping IL.
        /// </summary>
        /// <param name="dataKeyword">The data keyword.</param>
        /// <param name="variableName">Name of the assigned variable.</param>
        /// <param name="source">The DataGroup to use as the source of the information.</param>
        /// <param name="sourceType">The Type defintion.</param>
        /// <param name="resultType">Whether the lookup returns all results, the first item or an array.</param>
        /// <param name="sortCriteriaCollection">The criteria to sort by.</param>
        /// <param name="criteriaExpressions">The criteria expressions of the lookup.</param>
        /// <param name="isDeclaration">if set to <see langword="true"/> [is declaration].</param>
        /// <param name="maximumResults">The maximum Results.</param>
        /// <param name="variables">The Variable Collection.</param>
        /// <param name="lookupCriteriaExpressionConverter">Converter for the underlying lookup criteria expression.</param>
        /// <param name="isSortCriteriaDynamic">Flag specifying whether sort criteria is dynamic</param>
        /// <param name="sortExpressionConverter">Converter for dynamic order by expressions.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLookup(string dataKeyword, string variableName, string source, IComplexTypeDefinition sourceType, ResultType resultType, IEnumerable<SortCriteria> sortCriteriaCollection, IEnumerable<BooleanExpression> criteriaExpressions, bool isDeclaration, string maximumResults, IVariableDefinitionCollection variables, Func<BooleanExpression, IComplexTypeDefinition, IVariableDefinitionCollection, string> lookupCriteriaExpressionConverter, bool isSortCriteriaDynamic, Func<IExpression, string> sortExpressionConverter)
        {
            try
            {
                Guard.EmptyArgument(variableName, "variableName");
                Guard.EmptyArgument(source, "source");
                Guard.NullArgument(criteriaExpressions, "criteriaExpressions");

                var declarationPrefixBuilder = string.Empty;

                if (isDeclaration)
                {
                    declarationPrefixBuilder = ProcessIlKeywordProviderService.Var + " ";
                }

                /// Write the first line of the look up, defer the normalized entity name structure to a lookup
                if (resultType == ResultType.Default)
                {
                    this.WriteLine("{0}{1} = {2}.{3} {{", declarationPrefixBuilder, variableName, dataKeyword,
                        ProcessIlKeywordProviderService.Lookup);
                }
                else if (resultType == ResultType.First)
                {
                    this.WriteLine("{0}{1} = {2}.{3} {{", declarationPrefixBuilder, variableName, dataKeyword,
                        ProcessIlKeywordProviderService.LookupFirstItem);
                }
                else
                {
                    this.WriteLine("{0}{1} = {2}.{3} {{", declarationPrefixBuilder, variableName, dataKeyword,
                        ProcessIlKeywordProviderService.LookupArray);
                }

                this.IncreaseIndent();
                this.WriteLine("{0} {1} \"{2}\"", ProcessIlKeywordProviderService.DataGroup,
                    ProcessIlKeywordProviderService.IsEqualTo, source);

                /// Write all of the criteria
                foreach (var criteriaExpression in criteriaExpressions)
                {
                    // Each criterion is turned into text by the caller's converter. The writer
                    // does not check what comes back and writes it as one line.
                    this.WriteLine(lookupCriteriaExpressionConverter(criteriaExpression, sourceType, variables));
                }

                /// Write the sort expression if it exists
                WriteOrderBy(sortCriteriaCollection, isSortCriteriaDynamic, sortExpressionConverter);

                /// Write the maximum results value if any supplied
                if (!string.IsNullOrWhiteSpace(maximumResults))
                {
                    this.WriteLine("{0} {1}", ProcessIlKeywordProviderService.MaximumNumberOfResults, maximumResults);
                }

                // This closes the block that was opened with the IncreaseIndent after the lookup
                // header. The header and this call must stay paired.
                this.WriteEndBlock();

            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing data lookup IL for variable [{0}]", variableName);
                throw;
            }
        }

        /// <summary>
        /// Writes the IL to create a new <see cref="IComplexDataQuery"/>
        /// </summary>
        /// <param name="variableName">Name of the assigned variable.</param>
        /// <param name="source">The DataGroup to use as the source of the information.</param>
        /// <param name="sourceType">The type definition of the source.</param>
        /// <param name="resultType">Whether the lookup returns all results, the first item or an array.</param>
        /// <param name="lookupCriteria">The lookup criteria.</param>
        /// <param name="sortCriteriaCollection">The criteria to sort by.</param>
        /// <param name="isDeclaration">if set to <see langword="true"/> [is declaration].</param>
        /// <param name="maximumResults">The maximum results.</param>
        /// <param name="pageSize">The page size.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="variables">The variable collection.</param>
        /// <param name="lookupCriteriaExpressionConverter">Converter for the lookup criteria.</param>
        /// <param name="isSortCriteriaDynamic">Flag specifying whether sort criteria is dynamic</param>
        /// <param name="sortExpressionConverter">Converter for dynamic order by expressions.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteComplexDataLookup(string variableName, string source, IComplexTypeDefinition sourceType, ResultType resultType, IList<ILookupCriterion> lookupCriteria, IEnumerable<SortCriteria> sortCriteriaCollection, bool isDeclaration, string maximumResults, string pageSize, string pageNumber, IVariableDefinitionCollection variables, Func<LookupCriterion, IComplexTypeDefinition, IVariableDefinitionCollection, string> lookupCriteriaExpressionConverter, bool isSortCriteriaDynamic, Func<IExpression, string> sortExpressionConverter)
        {
            try
            {
                Guard.EmptyArgument(variableName, nameof(variableName));
                Guard.EmptyArgument(source, nameof(source));
                Guard.NullArgument(lookupCriteria, nameof(lookupCriteria));

                var declarationPrefixBuilder = string.Empty;

                if (isDeclaration)
                {
                    declarationPrefixBuilder = ProcessIlKeywordProviderService.Var + " ";
                }

                /// Write the first line of the look up, defer the normalized entity name structure to a lookup
                if (resultType == ResultType.Default)
                {
                    this.WriteLine("{0}{1} = {2}.{3} {{", declarationPrefixBuilder, variableName,
                        ProcessIlKeywordProviderService.ComplexQuery, ProcessIlKeywordProviderService.Lookup);
                }
                else if (resultType == ResultType.First)
                {
                    this.WriteLine("{0}{1} = {2}.{3} {{", declarationPrefixBuilder, variableName,
                        ProcessIlKeywordProviderService.ComplexQuery, ProcessIlKeywordProviderService.LookupFirstItem);
                }
                else
                {
                    this.WriteLine("{0}{1} = {2}.{3} {{", declarationPrefixBuilder, variableName,
                        ProcessIlKeywordProviderService.ComplexQuery, ProcessIlKeywordProviderService.LookupArray);
                }

                this.IncreaseIndent();
                this.WriteLine("{0} {1} \"{2}\"", ProcessIlKeywordProviderService.DataGroup,
                    ProcessIlKeywordProviderService.IsEqualTo, source);

                /// Write all of the Lookup criteria that are not ComplexCriteria
                var simpleCriteria = lookupCriteria.OfType<SimpleCriterion>().Cast<ILookupCriterion>().ToList();
                // The list passed here contains only SimpleCriterion items, so the complex loop
                // inside WriteLookupCriteria finds nothing at this level.
                WriteLookupCriteria(simpleCriteria, sourceType, variables, lookupCriteriaExpressionConverter);

                /// Write the sort expression if it exists
                WriteOrderBy(sortCriteriaCollection, isSortCriteriaDynamic, sortExpressionConverter);

                /// Write the maximum results value if any supplied
                if (!string.IsNullOrWhiteSpace(maximumResults))
                {
                    this.WriteLine("{0} {1}", ProcessIlKeywordProviderService.MaximumNumberOfResults, maximumResults);
                }

                // Paging is written only when both the page size and the page number are supplied.
                // If only one is given, neither line is written.
                if (pageSize.IsNotEmpty() && pageNumber.IsNotEmpty())
                {
                    /// Write the page number and size
                    this.WriteLine("{0} {1}", ProcessIlKeywordProviderService.PageNumber, pageNumber);
                    this.WriteLine("{0} {1}", ProcessIlKeywordProviderService.PageSize, pageSize);
                }

                /// Write all of the Lookup criteria that are ComplexCriteria
                var complexCriteria = lookupCriteria.OfType<ComplexCriterion>().Cast<ILookupCriterion>().ToList();
                WriteLookupCriteria(complexCriteria, sourceType, variables, lookupCriteriaExpressionConverter);

                this.WriteEndBlock();

            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing complex data lookup IL for variable [{0}]",
                    variableName);
                throw;
            }
        }

        /// <summary>
        /// Writes the select options initialization.
        /// </summary>
        /// <param name="selectField">The select field.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteSelectOptionsInitialization(string selectField)
        {
            try
            {
                this.WriteLine("{0}.{1}.{2} = {3}<{4}> {{}}", selectField, ProcessIlKeywordProviderService.OptionDetail, ProcessIlKeywordProviderService.Options, ProcessIlKeywordProviderService.List, ProcessIlKeywordProviderService.Option);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing select options for select field [{0}]", selectField);
                throw;
            }
        }

        /// <summary>
        /// Writes the select option.
        /// </summary>
        /// <param name="sourceList">The source list.</param>
        /// <param name="selectField">The select field.</param>
        /// <param name="displayProperty">The display property.</param>
        /// <param name="valueProperty">The value property.</param>
        /// <param name="currentOption">The current option.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteSelectOption(string sourceList, string selectField, string displayProperty, string valueProperty, string currentOption)
        {
            try
            {
                this.WriteLine(ProcessIlKeywordProviderService.Var + " " + "{0} = {1} {{", currentOption, ProcessIlKeywordProviderService.Option);

                this.IncreaseIndent();
                this.WriteLine("{0} = {1}", ProcessIlKeywordProviderService.Display, displayProperty);
                this.WriteLine("{0} = {1}", ProcessIlKeywordProviderService.Value, valueProperty);
                this.WriteEndBlock();

                // The option is added to the select field's Options list, which
                // WriteSelectOptionsInitialization must have created earlier in the IL.
                sourceList = $"{sourceList}.{ProcessIlKeywordProviderService.OptionDetail}.{ProcessIlKeywordProviderService.Options}";

                // No entity type is passed, so the plain List.Add form is written.
                this.WriteListManagement(ListActionType.Add, currentOption, sourceList, null, null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing select options for select field [{0}]", selectField);
                throw;
            }
        }

        /// <summary>
        /// Writes the test condition.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="expressionIndex">Index of the expression.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTestCondition(string name, string expression, int expressionIndex)
        {
            try
            {
                // Guard.State is passed a condition that is true when the state is invalid, so a
                // null or empty name or expression stops the write.
                Guard.State(name.IsNullOrEmpty(), "The test condition's name cannot be null.");
                Guard.State(expression.IsNullOrEmpty(), "The test condition's expressions cannot be empty.");

                // The label is "Test" followed by the index, for example index 2 gives "Test2".
                // Indices must differ between conditions for the labels to be unique.
                this.WriteLine("{0}.{1} ( {2}, \"{3}{4}\", {5})", ProcessIlKeywordProviderService.Test, ProcessIlKeywordProviderService.Add, name, "Test", expressionIndex, expression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing test condition IL for condition [{0}]", name);
                throw;
            }
        }

        /// <summary>
        /// Writes the shape comment block to aid in debugging.
        /// </summary>
        /// <param name="processId">The process identifier of the process the shape resides on.</param>
        /// <param name="shapeId">The shape identifier of the shape.</param>
        /// <param name="description">The description</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteShapeCommentBlock(string processId, string shapeId, string description)
        {
            try
            {
                this.WriteLine();
                // Double quotes in the description are escaped so that the quoted Description
                // value in the comment stays intact. A null description is written as empty.
                this.WriteLine("// ShapeComment: Description = \"{0}\" ProcessId = \"{1}\" ID = \"{2}\"", description.AsNullSafe().Replace("\"", "\\\""), processId, shapeId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing shape comment IL for shape with ID [{0}]", shapeId);
                throw;
            }
        }

        /// <summary>
        /// Writes the references placeholder.
        /// </summary>
        /// <param name="indent">The indent.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteReferencesPlaceHolder(out string indent)
        {
            try
            {
                // The placeholder is written one level deeper, and that indent is returned so the
                // uses statements that replace it later line up at the same depth.
                this.IncreaseIndent();
                indent = this.CurrentIndent;
                this.WriteLine("$[UsesPlaceholder]$");
                this.DecreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing references placeholder");
                throw;
            }
        }

        /// <summary>
        /// Replaces the references placeholder.
        /// </summary>
        /// <param name="processIl">The process il.</param>
        /// <param name="referenceTracker">The reference tracker.</param>
        /// <param name="referencesIndent">The references indent.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The output</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReplaceReferencesPlaceholder(string processIl, IEnumerable<INamespaceProvider> referenceTracker, string referencesIndent, IOperatingContext operatingContext)
        {
            try
            {
                var referencesText = this.GenerateUsesStatements(referenceTracker, referencesIndent, operatingContext);
                // Every copy of the placeholder in the text is replaced. The marker must not
                // appear anywhere else in the generated IL.
                return processIl.Replace("$[UsesPlaceholder]$", referencesText);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "replacing references placeholder");
                throw;
            }
        }

        /// <summary>
        /// Writes the execute process instruction.
        /// </summary>
        /// <param name="runProcessType">The run process type.</param>
        /// <param name="modelVariableName">Optional variable containing either a entity or data transfer instance.</param>
        /// <param name="processOwnerName">The owner of the process to run.</param>
        /// <param name="processName">The name of the process to run.</param>
        /// <param name="resultVariableName">Name of the result variable.</param>
        /// <param name="outputAccessor">The output accessor.</param>
        /// <param name="suppressValidations">An indicator of whether to suppress validations or not.</param>
        /// <param name="inputVariableAssignmentCollection">The input variable assignments.</param>
        /// <param name="isEvent">if set to <see langword="true"/> [is event].</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteExecuteProcess(RunProcessType runProcessType, string modelVariableName, string processOwnerName, string processName, string resultVariableName, string outputAccessor, bool suppressValidations, NameValuePairCollection<string, string> inputVariableAssignmentCollection, bool isEvent)
        {
            try
            {
                // The kind code starts as the bare process name. The owner-qualified kinds (entity
                // static, element, view, data transfer, external) replace it with "Owner.Name"
                // inside RetrieveProcessRuntimeType.
                var processKindCode = processName;
                var processRuntimeType = RetrieveProcessRuntimeType(runProcessType, processOwnerName, processName, ref processKindCode);
                this.WriteLine("{0}.{1} {{", processRuntimeType, processKindCode);

                this.IncreaseIndent();
                // Instance runs name their target model before the inputs. The inputs are then
                // wrapped in an Inputs block by WriteAssignments.
                if (runProcessType == RunProcessType.EntityInstance)
                {
                    this.WriteLine("{0} = {1}", ProcessIlKeywordProviderService.Entity, modelVariableName);
                }

                if (runProcessType == RunProcessType.DataTransferInstance)
                {
                    this.WriteLine("{0} = {1}", ProcessIlKeywordProviderService.DataTransfer, modelVariableName);
                }

                this.WriteAssignments(runProcessType, inputVariableAssignmentCollection);

                this.WriteValidationOverride(suppressValidations);

                this.WriteEndBlock();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing execute process IL for process [{0}] on the owner [{1}]", processName, processOwnerName);
                throw;
            }
        }

        /// <summary>
        /// Writes the custom IL.
        /// </summary>
        /// <param name="ilText">The il text.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteCustomIl(string ilText)
        {
            try
            {
                Guard.EmptyArgument(ilText, "ilText");

                // The custom text is split only on Environment.NewLine, so it is split per line
                // only when it uses the platform's line ending. A text that uses bare "\n" on
                // Windows stays one piece and goes out in a single WriteLine call.
                var ilLines = ilText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                foreach (var ilLine in ilLines)
                {
                    this.WriteLine(this.RemoveCurlyBraces(ilLine));
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing custom IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the inputs section.
        /// </summary>
        /// <param name="variableDefinitionCollection">The variable definition collection.</param>
        /// <param name="processClassificationType">The process type.</param>
        /// <param name="retrievePageVersion">Defines whether the RetrievePageVersion should be set or not.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteInputsSection(IDictionary<string, IVariableDefinition> variableDefinitionCollection, ProcessClassificationType processClassificationType, bool retrievePageVersion)
        {
            try
            {
                // When no page version is requested the sub type is null, and the inputs header is
                // written without parentheses.
                var subType = retrievePageVersion ? ProcessIlKeywordProviderService.RetrievePageVersion : null;
                this.WriteSection(processClassificationType, ProcessIlKeywordProviderService.ProcessInputs, variableDefinitionCollection, subType);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing input declaration IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the outputs section.
        /// </summary>
        /// <param name="variableDefinitionCollection">The variable definition collection.</param>
        /// <param name="classificationType">The process type.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteOutputsSection(IDictionary<string, IVariableDefinition> variableDefinitionCollection, ProcessClassificationType classificationType)
        {
            try
            {
                // Redo processes are rejected because they have no outputs section. Reversal
                // processes use their own outputs keyword.
                Guard.State(classificationType.HasFlag(ProcessClassificationType.Redo), "Redo processes do not have an outputs section.");

                var keyword = classificationType.HasFlag(ProcessClassificationType.Reversal) ? ProcessIlKeywordProviderService.ReversalProcessOutputs : ProcessIlKeywordProviderService.ProcessOutputs;
                this.WriteSection(classificationType, keyword, variableDefinitionCollection);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing output declaration IL");
                throw;
            }
        }

        /// <summary>
        /// Writes for each loop.
        /// </summary>
        /// <param name="condition">The name of the source collection.</param>
        /// <param name="variable">The name of the arbitrary element.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteBeginForEachLoop(string condition, string variable)
        {
            try
            {
                Guard.EmptyArgument(condition, "condition");
                this.WriteLine("{0} {1} In {2} {{", ProcessIlKeywordProviderService.ForEach, variable, condition);
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing for each loop IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the IL for a while loop.
        /// </summary>
        /// <param name="condition">The name of the source collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteBeginWhileLoop(string condition)
        {
            try
            {
                Guard.EmptyArgument(condition, "condition");
                this.WriteLine("{0}( {1} ){{", ProcessIlKeywordProviderService.While, condition);
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing while loop IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the file IL for an if block.
        /// </summary>
        /// <param name="conditionalExpression">The conditional expression to evaluate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteBeginIfBlock(string conditionalExpression)
        {
            try
            {
                Guard.EmptyArgument(conditionalExpression, "conditionalExpression");
                this.WriteLine("{0}( {1} ) {2} {{", ProcessIlKeywordProviderService.If, conditionalExpression, ProcessIlKeywordProviderService.Then);
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing if block IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the file IL for an else if block.
        /// </summary>
        /// <param name="conditionalExpression">The conditional expression to evaluate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteBeginElseIfBlock(string conditionalExpression)
        {
            try
            {
                Guard.EmptyArgument(conditionalExpression, "conditionalExpression");
                this.WriteLine("{0}( {1} ) {2} {{", ProcessIlKeywordProviderService.ElseIf, conditionalExpression, ProcessIlKeywordProviderService.Then);
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing else if block IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the IL to retrieve a subset of the event history.
        /// </summary>
        /// <param name="isDeclaration">if set to <see langword="true"/> [is declaration].</param>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="retrieveKeyword">The retrieve keyword.</param>
        /// <param name="sourceEvent">The source event.</param>
        /// <param name="entityName">Name of the entity.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRetrieveEventHistory(bool isDeclaration, string variableName, string retrieveKeyword, string sourceEvent, string entityName)
        {
            try
            {
                var variableKeyword = isDeclaration
                    ? string.Format("{0} ", ProcessIlKeywordProviderService.Var)
                    : string.Empty;
                this.WriteLine("{0}{1} = {2}.{3}( {4}, {5} )", variableKeyword, variableName, ProcessIlKeywordProviderService.Event, retrieveKeyword, sourceEvent, entityName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing retrieve event history IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the IL for an else block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteBeginElseBlock()
        {
            try
            {
                this.WriteLine("{0} {{", ProcessIlKeywordProviderService.Else);
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing else block IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the IL to end a code block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteEndBlock()
        {
            try
            {
                this.DecreaseIndent();
                // The brace is doubled because WriteLine formats its text. The indent is reduced
                // first so that the closing brace lines up with its opening line.
                this.WriteLine("}}");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing end block IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the IL to schedule an event on an entity.
        /// </summary>
        /// <param name="eventSource">The event source.</param>
        /// <param name="effectiveDateExpression">The effective date expression.</param>
        /// <param name="processName">Name of the process.</param>
        /// <param name="userExpression">The user expression.</param>
        /// <param name="eventRegistrationVariable">The event registration variable.</param>
        /// <param name="inputVariableAssignmentCollection">The input variable assignment collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteScheduleEvent(string eventSource, string effectiveDateExpression, string processName, string userExpression, string eventRegistrationVariable, NameValuePairCollection<string, string> inputVariableAssignmentCollection)
        {
            try
            {
                Guard.EmptyArgument(eventSource, "eventSource");
                Guard.EmptyArgument(effectiveDateExpression, "effectiveDateExpression");

                var processEntityInstruction = new StringBuilder();

                // A null user expression or a null registration variable is written as the Empty
                // keyword, so the argument positions stay fixed. The effective date and the event
                // source are guarded as non-empty.
                processEntityInstruction.AppendFormat("{0}.{1}( {2}, {3}, {4}, {5}, {6} ", ProcessIlKeywordProviderService.Event, ProcessIlKeywordProviderService.ScheduleOnEntity, eventSource, userExpression ?? ProcessIlKeywordProviderService.Empty, effectiveDateExpression, eventRegistrationVariable ?? ProcessIlKeywordProviderService.Empty, processName);

                // With no input assignments, the call is closed on the same line. Otherwise the
                // assignments go into an indented brace block and ")" is written on its own line.
                // The two IncreaseIndent calls are undone by WriteEndBlock followed by
                // DecreaseIndent.
                if (inputVariableAssignmentCollection.IsNullOrEmpty())
                {
                    processEntityInstruction.Append(")");
                    this.WriteLine(Convert.ToString(processEntityInstruction));
                }
                else
                {
                    this.WriteLine(Convert.ToString(processEntityInstruction));
                    this.IncreaseIndent();
                    // This brace is doubled for the same reason, because WriteLine formats its
                    // text.
                    this.WriteLine("{{");
                    this.IncreaseIndent();

                    foreach (var pair in inputVariableAssignmentCollection)
                    {
                        this.WriteLine("{0} = {1}", pair.Name, pair.Value);
                    }

                    this.WriteEndBlock();

                    this.DecreaseIndent();
                    this.WriteLine(")");
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing schedule event IL for process [{0}] on entity [{1}]", processName, eventSource);
                throw;
            }
        }

        /// <summary>
        /// Writes the IL to post an event to an entity or to a view depending on the type.
        /// </summary>
        /// <param name="runEventType">The type of run event instruction to write.</param>
        /// <param name="userExpression">The user expression.</param>
        /// <param name="processName">Name of the process..</param>
        /// <param name="eventSource">The event source.</param>
        /// <param name="effectiveDateExpression">The effective date expression.</param>
        /// <param name="eventRegistrationVariable">The event registration variable.</param>
        /// <param name="inputVariableAssignmentCollection">The input variable assignment collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRunEvent(RunEventType runEventType, string userExpression, string processName, string eventSource, string effectiveDateExpression, string eventRegistrationVariable, NameValuePairCollection<string, string> inputVariableAssignmentCollection)
        {
            try
            {
                var processEntityInstruction = new StringBuilder();

                // A RunEventType other than Entity, View or All matches no case, so the builder
                // stays empty and only the closing ")" or the assignment block is written.
                switch (runEventType)
                {
                    case RunEventType.Entity:
                        Guard.EmptyArgument(eventSource, "eventSource");
                        Guard.EmptyArgument(userExpression, "userExpression");
                        Guard.EmptyArgument(processName, "processName");

                        processEntityInstruction.AppendFormat("{0}.{1}( {2}, {3}, {4}, {5}, {6} ", ProcessIlKeywordProviderService.Event, ProcessIlKeywordProviderService.ProcessEventOnEntity, eventSource, userExpression, effectiveDateExpression, eventRegistrationVariable ?? ProcessIlKeywordProviderService.Empty, processName);
                        break;
                    case RunEventType.View:
                        Guard.EmptyArgument(userExpression, "userExpression");
                        Guard.EmptyArgument(processName, "processName");

                        // The View form takes only the user expression and the process name. The
                        // event source, the effective date and the registration variable are
                        // ignored.
                        processEntityInstruction.AppendFormat("{0}.{1}( {2}, {3} ", ProcessIlKeywordProviderService.Event, ProcessIlKeywordProviderService.ProcessEventOnView, userExpression, processName);
                        break;
                    case RunEventType.All:
                        Guard.EmptyArgument(eventSource, "eventSource");

                        // The All form passes the user expression without a guard, so it can be
                        // written as empty text.
                        processEntityInstruction.AppendFormat("{0}.{1}( {2}, {3} ", ProcessIlKeywordProviderService.Event, ProcessIlKeywordProviderService.ProcessAllEventsOnEntity, eventSource, userExpression);
                        break;
                }

                if (inputVariableAssignmentCollection.IsNullOrEmpty())
                {
                    processEntityInstruction.Append(")");
                    this.WriteLine(Convert.ToString(processEntityInstruction));
                }
                else
                {
                    this.WriteLine(Convert.ToString(processEntityInstruction));
                    this.IncreaseIndent();
                    this.WriteLine("{{");
                    this.IncreaseIndent();

                    foreach (var pair in inputVariableAssignmentCollection)
                    {
                        this.WriteLine("{0} = {1}", pair.Name, pair.Value);
                    }

                    this.WriteEndBlock();

                    this.DecreaseIndent();
                    this.WriteLine(")");
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing run event instruction of the type [{0}] for process [{1}]", runEventType, processName);
                throw;
            }
        }

        /// <summary>
        /// Writes the IL to run an asynchronous event.
        /// </summary>
        /// <param name="eventSource">The event source.</param>
        /// <param name="effectiveDateExpression">The effective date.</param>
        /// <param name="processName">Name of the process.</param>
        /// <param name="executionPriorityExpression">The execution priority.</param>
        /// <param name="inputVariableAssignmentCollection">The input variable assignment collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRunAsynchronousEvent(string eventSource, string effectiveDateExpression, string processName, string executionPriorityExpression, NameValuePairCollection<string, string> inputVariableAssignmentCollection)
        {
            try
            {
                Guard.EmptyArgument(eventSource, "eventSource");
                Guard.EmptyArgument(effectiveDateExpression, "effectiveDateExpression");

                this.WriteLine("{0}.{1} {{", ProcessIlKeywordProviderService.Event, ProcessIlKeywordProviderService.ExecuteAsynchronousEvent);
                this.IncreaseIndent();

                var processEntityInstruction = new StringBuilder();
                // The result of the schedule call is assigned back to the Event keyword inside the
                // ExecuteAsynchronousEvent block. The user and registration slots are always
                // written as Empty.
                processEntityInstruction.AppendFormat("{0} = {0}.{1}( {2}, {3}, {4}, {5}, {6} ", ProcessIlKeywordProviderService.Event, ProcessIlKeywordProviderService.ScheduleOnEntity, eventSource, ProcessIlKeywordProviderService.Empty, effectiveDateExpression, ProcessIlKeywordProviderService.Empty, processName);

                if (inputVariableAssignmentCollection.IsNullOrEmpty())
                {
                    processEntityInstruction.Append(")");
                    this.WriteLine(Convert.ToString(processEntityInstruction));
                }
                else
                {
                    this.WriteLine(Convert.ToString(processEntityInstruction));
                    this.IncreaseIndent();
                    this.WriteLine("{{");
                    this.IncreaseIndent();

                    foreach (var pair in inputVariableAssignmentCollection)
                    {
                        this.WriteLine("{0} = {1}", pair.Name, pair.Value);
                    }

                    this.WriteEndBlock();

                    this.DecreaseIndent();
                    this.WriteLine(")");
                }

                // The execution priority is written after the schedule call and only when it is
                // supplied.
                if (executionPriorityExpression.IsNotEmpty())
                {
                    this.WriteLine("{0} = {1}", ProcessIlKeywordProviderService.ExecutionPriority,
                        executionPriorityExpression);
                }

                // This closes the outer ExecuteAsynchronousEvent block. The DecreaseIndent after
                // it takes away one more level than this method added, so the caller's indentation
                // ends one step lower.
                this.WriteEndBlock();

                this.DecreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing run asynchronous event IL for process [{0}] on entity [{1}]", processName, eventSource);
                throw;
            }
        }

        /// <summary>
        /// Writes the validation check.
        /// </summary>
        /// <param name="validationName">Name of the validation.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="errorFix">The error fix.</param>
        /// <param name="validationType">Type of the validation.</param>
        /// <param name="validationSeverity">The validation severity.</param>
        /// <param name="suppress">if set to <see langword="true"/> [suppress].</param>
        /// <param name="isOverridable">if set to <see langword="true"/> [is overridable].</param>
        /// <param name="autoOverride">if set to <see langword="true"/> [auto override].</param>
        /// <param name="conditions">The conditions.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteValidationCheck(string validationName, string errorMessage, string errorFix, string validationType, string validationSeverity, bool suppress, bool isOverridable, bool autoOverride, IEnumerable<string> conditions)
        {
            try
            {
                // Spaces are removed from the validation name so it forms one identifier, for
                // example "Check Age" becomes "CheckAge".
                this.WriteLine("ValidationCheck {0} {{", validationName.RemoveAll(" "));
                this.IncreaseIndent();
                this.WriteLine("Type = \"{0}\"", validationType);
                this.WriteLine("SeverityLevel = \"{0}\"", validationSeverity);
                // Message and Fix are written without quotes, so the caller must pass them already
                // as IL expressions or quoted literals.
                this.WriteLine("Message = {0}", errorMessage);
                this.WriteLine("Fix = {0}", errorFix);
                this.WriteLine("Suppress = \"{0}\"", suppress ? "Yes" : "No");
                this.WriteLine("Override = \"{0}\"", autoOverride ? "Yes" : "No");
                this.WriteLine("Overridable = \"{0}\"", isOverridable ? "Yes" : "No");
                this.WriteLine("Test {{");
                this.IncreaseIndent();

                /// Output all of the conditions
                foreach (var condition in conditions)
                {
                    this.WriteLine(condition);
                }

                // There are two closes: the first ends the Test block and the second ends the
                // ValidationCheck block.
                this.WriteEndBlock();
                this.WriteEndBlock();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing validation check IL for validation [{0}]", validationName);
                throw;
            }
        }

        /// <summary>
        /// Writes the do not reverse.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDoNotReverse(string entityName)
        {
            try
            {
                Guard.EmptyArgument(entityName, "entityName");
                this.WriteLine("DoNotReverse ( {0} )", entityName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing do not reverse IL for entity [{0}]", entityName);
                throw;
            }
        }

        /// <summary>
        /// Writes the reverse.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteReverse()
        {
            try
            {
                this.WriteLine();
                this.WriteLine("Event.Reverse()");
                this.WriteLine();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing reverse IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the validation check outcomes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRaiseValidationErrors()
        {
            try
            {
                this.WriteLine();
                this.WriteLine("{0}.{1}( {2}.{3} )", ProcessIlKeywordProviderService.Validation, ProcessIlKeywordProviderService.RaiseErrors, ProcessIlKeywordProviderService.Outputs, ProcessIlKeywordProviderService.Validations);
                this.WriteLine();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing raise validation errors IL");
                throw;
            }
        }

        /// <summary>
        /// Writes the IL to override the validation results of an existing event.
        /// </summary>
        /// <param name="userVariable">The user variable.</param>
        /// <param name="existingEventDetailVariable">The existing event detail variable.</param>
        /// <param name="overriddenValidationsVariable">The overridden validations variable.</param>
        /// <param name="convertedEventRegistrationsVariable">The converted event registrations variable.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteOverrideValidations(string userVariable, string existingEventDetailVariable, string overriddenValidationsVariable, string convertedEventRegistrationsVariable)
        {
            try
            {
                Guard.EmptyArgument(userVariable, "userVariable");
                Guard.EmptyArgument(overriddenValidationsVariable, "overriddenValidationsVariable");

                // Convert to a event registration to override the validation results
                this.WriteLine("var {0} = Event.ConvertToEventRegistration({1})", convertedEventRegistrationsVariable, existingEventDetailVariable);

                this.WriteLine("Event.OverrideValidationResults({0}, {1}, {2})", userVariable, convertedEventRegistrationsVariable, overriddenValidationsVariable);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing override validations.");
                throw;
            }
        }

        /// <summary>
        /// Writes the event parameter variable mapping.
        /// </summary>
        /// <param name="isDeclaration">if set to <see langword="true"/> [is declaration].</param>
        /// <param name="sourceVariableDefinition">The source variable definition.</param>
        /// <param name="targetVariableName">Name of the target variable.</param>
        /// <param name="intermediateVariableSuffix">The intermediate variable suffix.</param>
        /// <param name="eventRegistrationVariable">The event registration variable.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteEventParameterVariableMapping(bool isDeclaration, IVariableDefinition sourceVariableDefinition, string targetVariableName, string intermediateVariableSuffix, string eventRegistrationVariable)
        {
            try
            {
                Guard.NullArgument(sourceVariableDefinition, "sourceVariableDefinition");
                Guard.EmptyArgument(targetVariableName, "targetVariableName");

                // The inner type is read before the branch, so DataType.InnerTypeDefinition must
                // not be null even on the nullable built-in path, which never uses it.
                var inputType = sourceVariableDefinition.DataType.InnerTypeDefinition.Name;
                var variableKeyword = isDeclaration ? string.Format("{0} ", ProcessIlKeywordProviderService.Var) : string.Empty;

                // A nullable built-in value is first set to an empty instance. It is assigned from
                // the retrieved parameter only when that parameter is not missing, so the local is
                // never null afterwards.
                if (sourceVariableDefinition.DataType.IsBuiltIn() && sourceVariableDefinition.DataType.IsNullableWrapper())
                {
                    var intermediateName = string.Format("{0}{1}", targetVariableName, intermediateVariableSuffix);

                    /// Write the initial assignment of the local so that it is never null
                    this.WriteLine("{0}{1} = {2}{{}}", variableKeyword, targetVariableName, sourceVariableDefinition.DataType.Name);

                    // The intermediate name is the target name plus the suffix; for example
                    // "amount" with "Temp" gives "amountTemp". The suffix has to keep it from
                    // clashing with other locals.
                    this.WriteLine("{0} {1} = Event.RetrieveInputParameter( {2}, \"{3}\" )", ProcessIlKeywordProviderService.Var, intermediateName, eventRegistrationVariable, sourceVariableDefinition.MemberName);

                    this.WriteBeginIfBlock(string.Format("{0}( {1} )", ProcessIlKeywordProviderService.IsNotMissing, intermediateName));
                    this.WriteAssignment(targetVariableName, string.Format("<{0} {1}>{2}", ProcessIlKeywordProviderService.CastTo, sourceVariableDefinition.DataType.Name, intermediateName), false);
                    this.WriteEndBlock();
                }
                else
                {
                    this.WriteLine("{0}{1} = <{2} {3}>Event.RetrieveInputParameter( {4}, \"{5}\" )", variableKeyword, targetVariableName, ProcessIlKeywordProviderService.CastTo, inputType, eventRegistrationVariable, sourceVariableDefinition.MemberName);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing event parameter mapping");
                throw;
            }
        }

        /// <summary>
        /// Writes the save entity.
        /// </summary>
        /// <param name="currentUserExpression">The current user expression.</param>
        /// <param name="entityInstanceExpression">The entity instance expression.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteSaveEntity(string currentUserExpression, string entityInstanceExpression)
        {
            try
            {
                this.WriteLine("SaveEntities.Add( {0}, {1} )", currentUserExpression, entityInstanceExpression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing save entities");
                throw;
            }
        }

        /// <summary>
        /// Writes the delete entity.
        /// </summary>
        /// <param name="currentUserExpression">The current user expression.</param>
        /// <param name="entityInstanceExpression">The entity instance expression.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDeleteEntity(string currentUserExpression, string entityInstanceExpression)
        {
            try
            {
                this.WriteLine("DeleteEntities.Add( {0}, {1} )", currentUserExpression, entityInstanceExpression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing delete entities");
                throw;
            }
        }

        /// <summary>
        /// Writes the debug begin process IL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDebugBeginProcess()
        {
            try
            {
                this.WriteLine("Debug.BeginProcess()");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing debug begin process");
                throw;
            }
        }

        /// <summary>
        /// Writes the debug end process IL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDebugEndProcess()
        {
            try
            {
                this.WriteLine("Debug.EndProcess()");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing debug end process");
                throw;
            }
        }

        /// <summary>
        /// Writes the debug set variable value IL.
        /// </summary>
        /// <param name="memberName">The name of the variable to monitor.</param>
        /// <param name="qualifiedVariableName">The qualified object holding the variable.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDebugSetVariable(string memberName, string qualifiedVariableName)
        {
            try
            {
                this.WriteLine("Debug.SetVariableValue( \"{0}\", {1} )", memberName, qualifiedVariableName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing debug set variable value");
                throw;
            }
        }

        /// <summary>
        /// Writes the debug begin instruction IL.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="nodeId">The node id.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDebugBeginInstruction(string processId, string nodeId)
        {
            try
            {
                this.WriteLine("Debug.BeginInstruction( \"{0}\", \"{1}\" )", processId, nodeId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing debug begin instruction");
                throw;
            }
        }

        /// <summary>
        /// Writes the debug being block scope IL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDebugBeginBlockScope()
        {
            try
            {
                this.WriteLine("Debug.BeginBlockScope()");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing debug being block scope");
                throw;
            }
        }

        /// <summary>
        /// Writes the debug end block scope IL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDebugEndBlockScope()
        {
            try
            {
                this.WriteLine("Debug.EndBlockScope()");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing debug end block scope");
                throw;
            }
        }

        /// <summary>
        /// Writes the gRPC Service Endpoint
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteGrpcServiceEndpoint(string namespaceName)
        {
            try
            {
                this.WriteLine();
                this.WriteLine(ProcessIlKeywordProviderService.GrpcServiceEndpoint);
                this.WriteLine();
                this.IncreaseIndent();

                this.WriteLine("{0} = \"{1}\"", ProcessIlKeywordProviderService.Namespace, namespaceName);

                this.WriteLine();

                // The indent is reduced before the End line so that it lines up with the opening
                // keyword.
                this.DecreaseIndent();
                this.WriteEnd(ProcessIlKeywordProviderService.GrpcServiceEndpoint);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the gRPC Service Endpoint");
                throw;
            }
        }

        /// <summary>
        /// Writes the REST Service Endpoint
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteRestServiceEndpoint(string category, string title, string description, string serviceEndpointNamespace, string method, string uriTemplate, IProcessDefinition processDefinition)
        {
            try
            {
                this.WriteLine();
                this.WriteLine(ProcessIlKeywordProviderService.RestServiceEndpoint);
                this.WriteLine();
                this.IncreaseIndent();

                this.WriteLine("{0} = \"{1}\"", ProcessIlKeywordProviderService.Category, category);
                this.WriteLine("{0} = \"{1}\"", ProcessIlKeywordProviderService.Title, title);
                this.WriteLine("{0} = \"{1}\"", ProcessIlKeywordProviderService.Description, description);
                this.WriteLine("{0} = \"{1}\"", ProcessIlKeywordProviderService.Namespace, serviceEndpointNamespace);
                this.WriteLine("{0} = \"{1}\"", ProcessIlKeywordProviderService.Method, method);
                this.WriteLine("{0} = \"{1}\"", ProcessIlKeywordProviderService.UriTemplate, uriTemplate);

                // The header and query sections are written inside the endpoint block, after the
                // fixed properties.
                this.WriteRestServiceEndpointHeaderAndQueryVariables(processDefinition);

                this.WriteLine();

                this.DecreaseIndent();
                this.WriteEnd(ProcessIlKeywordProviderService.RestServiceEndpoint);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the REST Service Endpoint");
                throw;
            }
        }

        /// <summary>
        /// Retrieves the process runtime type.
        /// </summary>
        /// <param name="runProcessType">Type of the run process.</param>
        /// <param name="processKindCode">The process kind code.</param>
        /// <param name="processOwnerName">Name of the process owner.</param>
        /// <param name="processName">Name of the process.</param>
        /// <returns>The process runtime type keyword.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string RetrieveProcessRuntimeType(RunProcessType runProcessType, string processOwnerName, string processName, ref string processKindCode)
        {
            string processRuntimeType;
            switch (runProcessType)
            {
                case RunProcessType.ServiceProcess:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteSoapServiceProcess;
                    break;
                case RunProcessType.RenravelServiceProcess:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteRenravelSoapServiceProcess;
                    break;
                case RunProcessType.RestServiceProcess:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteRestServiceProcess;
                    break;
                case RunProcessType.RenravelRestServiceProcess:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteRenravelRestServiceProcess;
                    break;
                case RunProcessType.GrpcServiceProcess:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteGrpcServiceProcess;
                    break;
                case RunProcessType.RenravelGrpcServiceProcess:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteRenravelGrpcServiceProcess;
                    break;
                case RunProcessType.EntityStatic:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteEntityProcess;
                    // The static, element, view, data transfer and external kinds call the process
                    // through its owner, for example "Policy.Renew". Instance kinds keep the bare
                    // name because the target instance is written separately.
                    processKindCode = processOwnerName + "." + processName;
                    break;
                case RunProcessType.EntityInstance:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteDerivedProcess;
                    break;
                case RunProcessType.Element:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteElementProcess;
                    processKindCode = processOwnerName + "." + processName;
                    break;
                case RunProcessType.View:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteViewProcess;
                    processKindCode = processOwnerName + "." + processName;
                    break;
                case RunProcessType.DataTransfer:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteDataTransferProcess;
                    processKindCode = processOwnerName + "." + processName;
                    break;
                case RunProcessType.DataTransferInstance:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteDerivedDataTransferProcess;
                    break;
                case RunProcessType.ExternalReference:
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteExternalProcess;
                    processKindCode = processOwnerName + "." + processName;
                    break;
                default:
                    // Any run type not listed, including values added later, falls back to the
                    // generic ExecuteProcess keyword with the bare process name.
                    processRuntimeType = ProcessIlKeywordProviderService.ExecuteProcess;
                    break;
            }

            return processRuntimeType;
        }

        /// <summary>
        /// Writes the rest service endpoint header and query variables.
        /// </summary>
        /// <param name="processDefinition">The process definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteRestServiceEndpointHeaderAndQueryVariables(IProcessDefinition processDefinition)
        {
            try
            {
                // Retrieve the header input variables
                var inputVariables = processDefinition.RetrieveInputVariables().Where(variable => processDefinition.RestServiceEndpointDefinition.HeaderInputVariables.Any(headerVariable => headerVariable.VariableDefinitionId == variable.Id)).ToDictionary(variable => variable.MemberName);

                this.WriteSection(processDefinition.Classification, ProcessIlKeywordProviderService.HeaderInputs, inputVariables);

                // Retrieve the query input variables
                var queryVariables = processDefinition.RetrieveInputVariables().Where(variable => processDefinition.RestServiceEndpointDefinition.QueryInputVariables.Any(headerVariable => headerVariable.VariableDefinitionId == variable.Id)).ToDictionary(variable => variable.MemberName);

                this.WriteSection(processDefinition.Classification, ProcessIlKeywordProviderService.QueryInputs, queryVariables);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the Header Input Variables");
                throw;
            }
        }

        /// <summary>
        /// Writes the assignmen lines for the uses statement.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="inputTypeName">The name of the input type.</param>
        /// <param name="isDeclaration">if set to <see langword="true"/> [is declaration].</param>
        /// <param name="eventRegistrationVariable">The event registration variable.</param>
        /// <param name="inputVariableMemberName">Name of the input variable member.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteUsesVariableMapping(bool isDeclaration, string variableName, string inputTypeName, string eventRegistrationVariable, string inputVariableMemberName)
        {
            var variableKeyword = isDeclaration ? string.Format("{0} ", ProcessIlKeywordProviderService.Var) : string.Empty;

            this.WriteLine("{0}{1} = <{2} {3}>Event.RetrieveInputParameter( {4}, \"{5}\" )", variableKeyword, variableName, ProcessIlKeywordProviderService.CastTo, inputTypeName, eventRegistrationVariable, inputVariableMemberName);
        }

        /// <summary>
        /// Writes the section title and _out dictionary to the IL.
        /// </summary>
        /// <param name="classificationType">The classification of the process.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="variableDefinitionCollection">The variable definition collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSection(ProcessClassificationType classificationType, string sectionName, IDictionary<string, IVariableDefinition> variableDefinitionCollection)
        {
            WriteSection(classificationType, sectionName, variableDefinitionCollection, null);
        }

        /// <summary>
        /// Writes the section title and _out dictionary to the IL.
        /// </summary>
        /// <param name="classificationType">The classification of the process.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="variableDefinitionCollection">The variable definition collection.</param>
        /// <param name="subType">Adds an optional subType to the sectionName, e.g. PageInputs (RetrievePageVersion)</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSection(ProcessClassificationType classificationType, string sectionName, IDictionary<string, IVariableDefinition> variableDefinitionCollection, string subType)
        {
            Guard.EmptyArgument(sectionName, "sectionName");

            this.WriteLine();
            // With no sub type, sectionName itself is used as the format string and the extra
            // arguments are ignored. That only works while section keywords contain no braces.
            // With a sub type the header reads like "PageInputs (RetrievePageVersion)".
            this.WriteLine(String.IsNullOrEmpty(subType) ? sectionName : "{0} ({1})", sectionName, subType);
            this.WriteLine();

            // A null or empty collection still writes the section header and its End line, so
            // every section always appears with its closing keyword, even when it has no members.
            if (variableDefinitionCollection != null && variableDefinitionCollection.Count > 0)
            {
                /// Add on an indent since we're writing inputs.
                this.IncreaseIndent();

                /// Foreach input
                foreach (var variableDefinition in variableDefinitionCollection)
                {
                    var dataType = variableDefinition.Value.DataType;
                    var dataTypeName = dataType.NormalizedName();
                    var nullableSign = string.Empty;

                    // A nullable wrapper is declared by its inner item type plus a "?" suffix.
                    // Only containers that expose the nullable item type have their name swapped.
                    // Any other nullable wrapper keeps its own normalized name, and the "?" is
                    // still added.
                    if (dataType.IsNullableWrapper())
                    {
                        var nullableListTypeDefinition = dataType as INullableItemTypeDefinitionContainer;

                        if (nullableListTypeDefinition != null)
                        {
                            /// Grab the inner type of the nullable wrapper
                            dataTypeName = nullableListTypeDefinition.NullableItemTypeDefinition.NormalizedName();
                        }

                        nullableSign = "?";
                    }

                    /// Grab the classification of the data type
                    var classification = dataType.Classification;

                    /// Check if the input isn't a list and requires an abstract model property.
                    if (!classification.HasFlag(TypeDefinitionClassification.List) && this.IsModel(dataType))
                    {
                        if (variableDefinition.Value.SendUiParameters)
                        {
                            this.WriteLine("{0}<{1}{2}> {3}", ProcessIlKeywordProviderService.UiEntity, dataTypeName, nullableSign, variableDefinition.Value.MemberName);
                        }
                        else
                        {
                            this.WriteLine("{0}<{1}{2}> {3}", ProcessIlKeywordProviderService.Entity, dataTypeName, nullableSign, variableDefinition.Value.MemberName);
                        }
                    }
                    /// Check if the input is a list and a requires an abstract model property.
                    else if (classification.HasFlag(TypeDefinitionClassification.List) && IsModel(dataType))
                    {
                        var dataTypeInnerTypeName = dataType.InnerTypeDefinition.NormalizedName();

                        // The UiEntityList form is chosen only when the list type supports UI list
                        // conversion and the process classification matches one of the view or
                        // event handler combinations in IsUiConversion. Otherwise the plain
                        // EntityList form is written.
                        if (classification.HasFlag(TypeDefinitionClassification.SupportsUiListConversion) && this.IsUiConversion(classificationType))
                        {
                            this.WriteLine("{0}<{1}{2}> {3}", ProcessIlKeywordProviderService.UiEntityList, dataTypeInnerTypeName, nullableSign, variableDefinition.Value.MemberName);
                        }
                        else
                        {
                            this.WriteLine("{0}<{1}{2}> {3}", ProcessIlKeywordProviderService.EntityList, dataTypeInnerTypeName, nullableSign, variableDefinition.Value.MemberName);
                        }
                    }
                    else
                    {
                        this.WriteLine("{0}{1} {2}", dataTypeName, nullableSign, variableDefinition.Value.MemberName);
                    }
                }

                this.DecreaseIndent();
                this.WriteLine();
            }

            this.WriteEnd(sectionName);
        }

        /// <summary>
        /// Determines whether the type definition generates a model interface in a class property section.
        /// </summary>
        /// <param name="typeDefinition">The type definition.</param>
        /// <returns>
        ///   <c>true</c> if generates abstract model; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsModel(ITypeDefinition typeDefinition)
        {
            return typeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.Entity, TypeDefinitionClassification.Enum) || typeDefinition.IsInstanceOf<EventDetailTypeDefinition>();
        }

        /// <summary>
        /// Determines whether this instance is UI conversion.
        /// </summary>
        /// <param name="classificationType">Type of the classification.</param>
        /// <returns>
        ///   <c>true</c> if this instance is UI conversion; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsUiConversion(ProcessClassificationType classificationType)
        {
            // Each argument is a combined pair of flags. Assuming HasAnyFlag matches a whole
            // combination, a View process has to be an Initialization or an EventHandler as well,
            // not just a View.
            return classificationType.HasAnyFlag(ProcessClassificationType.View | ProcessClassificationType.Initialization, ProcessClassificationType.View | ProcessClassificationType.EventHandler, ProcessClassificationType.ViewElement | ProcessClassificationType.EventHandler, ProcessClassificationType.ViewElementPack | ProcessClassificationType.EventHandler);
        }

        /// <summary>
        /// Writes the validation override il.
        /// </summary>
        /// <param name="suppressValidations">if set to <see langword="true"/> [suppress validations].</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteValidationOverride(bool suppressValidations)
        {
            if (suppressValidations)
            {
                /// Write the validation handler
                this.WriteLine("ValidationResultHandler {{");
                this.IncreaseIndent();
                this.WriteLine("ValidationResult.Suppress()");
                this.WriteEndBlock();
            }
        }

        /// <summary>
        /// Writes the assignments.
        /// </summary>
        /// <param name="runProcessType">Type of the run process.</param>
        /// <param name="inputVariableAssignmentCollection">The input variable assignment collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteAssignments(RunProcessType runProcessType, NameValuePairCollection<string, string> inputVariableAssignmentCollection)
        {
            // Only instance runs wrap their assignments in an Inputs block. The same condition is
            // checked again below to close it.
            if (runProcessType == RunProcessType.EntityInstance || runProcessType == RunProcessType.DataTransferInstance)
            {
                this.WriteLine("{0} {{", ProcessIlKeywordProviderService.Inputs);
                this.IncreaseIndent();
            }

            // When there are no assignments, a blank line is written so that the block is never
            // left with no body.
            if (inputVariableAssignmentCollection != null && inputVariableAssignmentCollection.Count > 0)
            {
                foreach (var assignment in inputVariableAssignmentCollection)
                {
                    this.WriteLine("{0} = {1}", assignment.Name, assignment.Value);
                }
            }
            else
            {
                this.WriteLine();
            }

            if (runProcessType == RunProcessType.EntityInstance || runProcessType == RunProcessType.DataTransferInstance)
            {
                this.WriteEndBlock();
            }
        }

        /// <summary>
        /// Writes the lookup criteria.
        /// </summary>
        /// <param name="lookupCriteria">The lookup criteria.</param>
        /// <param name="sourceType">The source type.</param>
        /// <param name="variables">The variables.</param>
        /// <param name="lookupCriteriaExpressionConverter">The lookup criteria expression converter.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteLookupCriteria(IList<ILookupCriterion> lookupCriteria, IComplexTypeDefinition sourceType, IVariableDefinitionCollection variables, Func<LookupCriterion, IComplexTypeDefinition, IVariableDefinitionCollection, string> lookupCriteriaExpressionConverter)
        {
            // Simple criteria are written before complex ones, so within any nesting level flat
            // conditions always come before the nested ExistQuery blocks.
            foreach (var criteriaExpression in lookupCriteria.OfType<SimpleCriterion>())
            {
                this.WriteLine(lookupCriteriaExpressionConverter(criteriaExpression, sourceType, variables));
            }

            // Each complex criterion opens a nested ExistQuery lookup block that ties the inner
            // data group to the outer one by Id. The join direction depends on the kind of
            // criterion.
            foreach (var criteriaExpression in lookupCriteria.OfType<ComplexCriterion>())
            {
                this.WriteLine();

                this.WriteLine(ProcessIlKeywordProviderService.ExistQuery + ".{0} {{", ProcessIlKeywordProviderService.LookupArray);
                this.IncreaseIndent();

                if (criteriaExpression is ListCriterion listCriterion)
                {
                    this.WriteLine("{0} {1} \"{2}\"", ProcessIlKeywordProviderService.DataGroup, ProcessIlKeywordProviderService.IsEqualTo, listCriterion.DataGroup);
                    this.WriteLine("{0}.{1}.Id {2} {3}.Id", ProcessIlKeywordProviderService.InnerLookup, listCriterion.RootDataGroup, ProcessIlKeywordProviderService.IsEqualTo, ProcessIlKeywordProviderService.OuterLookup);
                }
                else if (criteriaExpression is DescendantCriterion)
                {
                    this.WriteLine("{0} {1} \"{2}\"", ProcessIlKeywordProviderService.DataGroup, ProcessIlKeywordProviderService.IsEqualTo, criteriaExpression.DataGroup);
                    this.WriteLine("{0}.Id {1} {2}.Id", ProcessIlKeywordProviderService.InnerLookup, ProcessIlKeywordProviderService.IsEqualTo, ProcessIlKeywordProviderService.OuterLookup);
                }
                else
                {
                    this.WriteLine("{0} {1} \"{2}\"", ProcessIlKeywordProviderService.DataGroup, ProcessIlKeywordProviderService.IsEqualTo, criteriaExpression.DataGroup);
                    if (criteriaExpression.IsChild && criteriaExpression.ParentEntity != null)
                    {
                        if (criteriaExpression.IsChildMember)
                        {
                            // For a child member, the inner row holds a foreign key named after
                            // the parent entity. For example, with a parent "Policy" the written
                            // line is InnerLookup.PolicyId equal to OuterLookup.Id.
                            this.WriteLine("{0}.{1}Id {2} {3}.Id", ProcessIlKeywordProviderService.InnerLookup, criteriaExpression.ParentEntity.Name, ProcessIlKeywordProviderService.IsEqualTo, ProcessIlKeywordProviderService.OuterLookup);
                        }
                        else if (criteriaExpression.IsChildListProperty)
                        {
                            // For a child list property, the outer row's member holds the Id that
                            // the inner row must match.
                            this.WriteLine("{0}.Id {1} {2}.{3}.Id", ProcessIlKeywordProviderService.InnerLookup, ProcessIlKeywordProviderService.IsEqualTo, ProcessIlKeywordProviderService.OuterLookup, criteriaExpression.MemberName);
                        }
                        else
                        {
                            this.WriteLine("{0}.{1}Id {2} {3}.{4}.Id", ProcessIlKeywordProviderService.InnerLookup, criteriaExpression.ParentEntity.Name, ProcessIlKeywordProviderService.IsEqualTo, ProcessIlKeywordProviderService.OuterLookup, criteriaExpression.MemberName);
                        }
                    }
                    else
                    {
                        this.WriteLine("{0}.Id {1} {2}.{3}.Id", ProcessIlKeywordProviderService.InnerLookup, ProcessIlKeywordProviderService.IsEqualTo, ProcessIlKeywordProviderService.OuterLookup, criteriaExpression.MemberName);
                    }
                }

                // The criterion's inner criteria are written recursively inside the same block, so
                // nesting depth follows the criterion tree. The block must be closed only after
                // this call returns.
                WriteLookupCriteria(criteriaExpression.InnerCriteriaCollection, sourceType, variables, lookupCriteriaExpressionConverter);

                this.WriteEndBlock();
            }
        }

        /// <summary>
        /// Gets the process kind keyword based on the process
        /// </summary>
        /// <param name="processDefinition">The process definition.</param>
        /// <returns>The string to use for the keyword.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetProcessTypeKeyword(IProcessDefinition processDefinition)
        {
            ProcessClassificationType processClassification = processDefinition.Classification;

            // The checks run in priority order. Redo wins over Reversal, and both win over the UI
            // and data transfer checks. A data transfer owner that is missing or not a data
            // transfer definition, or a service reference of another type, falls through to the
            // plain Process keyword.
            if (processClassification.HasFlag(ProcessClassificationType.Redo))
            {
                return ProcessIlKeywordProviderService.RedoProcess;
            }

            if (processClassification.HasFlag(ProcessClassificationType.Reversal))
            {
                return ProcessIlKeywordProviderService.ReversalProcess;
            }

            if (processClassification.IsUiProcess())
            {
                return ProcessIlKeywordProviderService.ViewProcess;
            }

            if (processClassification.HasFlag(ProcessClassificationType.DataTransfer))
            {
                var dtd = processDefinition.Owner as IDataTransferDefinition;
                if (dtd != null)
                {
                    // A data transfer that has no service reference originator is treated as
                    // external.
                    var serviceReferenceDefinition = dtd.Originator as IServiceReferenceDefinition;
                    if (serviceReferenceDefinition != null)
                    {
                        switch (serviceReferenceDefinition.ReferenceType)
                        {
                            case ServiceReferenceType.Rest:
                                return ProcessIlKeywordProviderService.RestDataTransferProcess;
                            case ServiceReferenceType.Soap:
                                return ProcessIlKeywordProviderService.SoapDataTransferProcess;
                            case ServiceReferenceType.Grpc:
                                return ProcessIlKeywordProviderService.GrpcDataTransferProcess;
                        }
                    }
                    else
                    {
                        return ProcessIlKeywordProviderService.ExternalDataTransferProcess;
                    }
                }
            }

            return ProcessIlKeywordProviderService.Process;
        }

        /// <summary>
        /// Writes the end.
        /// </summary>
        /// <param name="sectionName">The name of the item to close.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteEnd(string sectionName)
        {
            Guard.EmptyArgument(sectionName, "sectionName");
            // The closing line is the End keyword joined directly to the section name, with no
            // space between them.
            this.WriteLine(ProcessIlKeywordProviderService.End + sectionName);
        }

        /// <summary>
        /// Removes the curly braces as curly braces are used in .NET framework as formatting place holders.
        /// Just encapsulate curly braces into another curly braces i.e {} => {{}}
        /// </summary>
        /// <param name="original">The original text to remove the curly braces from.</param>
        /// <returns>The text with the curly braces encapsulated in curly braces.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RemoveCurlyBraces(string original)
        {
            // The text is written through the base class's formatting WriteLine, so a literal
            // brace in custom IL has to be doubled first; otherwise a "{" in the input is read as
            // a format placeholder and the write throws a FormatException. For example "If(x) {"
            // becomes "If(x) {{" and is written back out as "If(x) {".
            original = original.Replace("{", "{{");
            return original.Replace("}", "}}");
        }

        /// <summary>
        /// Writes the order by expression using the dynamic order expressions, if they are supplied.
        /// </summary>
        /// <param name="orderByCollection">The order by expressions.</param>
        /// <param name="isSortCriteriaDynamic">Flag specifying whether sort criteria is dynamic</param>
        /// <param name="sortExpressionConverter">Converter for dynamic order by expressions.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteOrderBy(IEnumerable<SortCriteria> orderByCollection, bool isSortCriteriaDynamic, Func<IExpression, string> sortExpressionConverter)
        {
            // With no sort criteria at all, the order by block is left out completely instead of
            // being written empty.
            if (orderByCollection != null && orderByCollection.Any())
            {
                var orderByKeyword = isSortCriteriaDynamic ? ProcessIlKeywordProviderService.DynamicOrderBy : ProcessIlKeywordProviderService.OrderBy;
                this.WriteLine(orderByKeyword + " {{");
                this.IncreaseIndent();

                // Sort criteria are written by ascending SortPriority. Because OrderBy is a stable
                // sort, entries with equal priority keep the order they were given in.
                foreach (var orderByCriteria in orderByCollection.OrderBy(_ => _.SortPriority))
                {
                    var normalizedOrderByPropertyName = isSortCriteriaDynamic ? sortExpressionConverter(orderByCriteria.PropertyName) : Convert.ToString(orderByCriteria.PropertyName);
                    // In static mode the direction is written as Direction.<enum name>, for
                    // example "Direction.Ascending". In dynamic mode both the property and the
                    // direction come from the converter, so the converter must not be null when
                    // the flag is set.
                    var sortOrder = isSortCriteriaDynamic ? sortExpressionConverter(orderByCriteria.DynamicOrderExpression) : $"Direction.{Enum.GetName(typeof(SortOrderType), orderByCriteria.SortOrderType)}";

                    this.WriteLine("{0}, {1}", normalizedOrderByPropertyName, sortOrder);
                }

                this.WriteEndBlock();
            }
        }
        #endregion Methods
    }
}
