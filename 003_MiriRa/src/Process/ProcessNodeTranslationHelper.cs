/*
 * Builds the pieces that process-node translators need for one source node: generated variable
 * names, local variables registered in the translation context, instruction nodes, and parsed
 * expressions. Every generated name derives from the source node's Id, so repeated calls for the
 * same node and prefix produce the same name. Instructions come from an IInstructionNodeFactory
 * that is resolved through the service locator, and each is built with the node, its
 * ProcessNodePath and the context's ScopeRegistry. Expressions are parsed against the context's
 * variable definitions and operating context. Each public method logs any exception with its
 * inputs and rethrows it unchanged.
 */
using System;
using System.Text.RegularExpressions;
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public class ProcessNodeTranslationHelper<TSourceNode> where TSourceNode : IProcessNode
    {
        /// <summary>
        /// Shared by all the helper methods: it supplies the variable context, scope registry,
        /// operating context and diagram model.
        /// </summary>
        private readonly TranslationContext context;
        private readonly ProcessNodePath processNodePath;
        private readonly TSourceNode sourceNode;

        public TranslationContext Context
        {
            get { return context; }
        }

        public TSourceNode SourceNode
        {
            get { return sourceNode; }
        }

        /// <summary>
        /// Walks DiagramModel, then DiagramContext, then ProcessDefinition, then Owner on every
        /// read, so a null anywhere along that chain throws at the moment of access.
        /// </summary>
        public MiriRa.Common.IModelDefinition ProcessOwner
        {
            get { return context.DiagramModel.DiagramContext.ProcessDefinition.Owner; }
        }

        /// <summary>
        /// A new lookup through ServiceFactory.Current runs on every access rather than once per
        /// helper.
        /// </summary>
        private IInstructionNodeFactory InstructionNodeFactory
        {
            get { return ServiceFactory.Current.Create<IInstructionNodeFactory>(); }
        }

        public ProcessNodeTranslationHelper(TSourceNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            this.sourceNode = sourceNode;
            this.context = context;
            this.processNodePath = processNodePath;
        }

        /// <summary>
        /// Generates a (reasonably) unique name based on a prefix and node Id
        /// </summary>
        /// <param name="prefix">The prefix for the name</param>
        /// <returns>The resulting variable name</returns>
        public string GenerateDynamicVariableName(string prefix)
        {
            try
            {
                // For prefix "tmp" the result is "tmp" followed by the hash of the node Id, so the
                // name is fixed for a given node and prefix.
                return prefix + GenerateDynamicVariableNameSuffix();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating dynamic variable name with prefix [{0}]", prefix);
                throw;
            }
        }

        /// <summary>
        /// Generates the dynamic variable name suffix based on the node id.
        /// </summary>
        /// <returns>The variable name suffix</returns>
        public string GenerateDynamicVariableNameSuffix()
        {
            try
            {
                // The Id is converted to a string before hashing, so equal Ids always give the
                // same suffix.
                return StringUtil.Md5Hash(Convert.ToString(sourceNode.Id));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating dynamic variable name suffic");
                throw;
            }
        }

        /// <summary>
        /// Registers a local variable owned by SourceNode under the generated name and returns the
        /// definition that the variable context then holds for that name.
        /// </summary>
        public IVariableDefinition CreateDynamicVariable(string prefix, ITypeDefinition variableType)
        {
            try
            {
                string variableName = GenerateDynamicVariableName(prefix);
                // The same node and prefix always give the same name, so unregistering first lets
                // a repeated call replace the earlier entry instead of registering the name twice.
                context.VariableContext.UnRegisterVariable(variableName);
                context.VariableContext.RegisterLocalVariable(variableName, variableType, SourceNode);
                // The definition is read back from the context rather than built here, so the
                // caller gets the registered instance.
                return context.VariableContext.FindVariable(variableName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating a dynamic variable name of type [{0}]", variableType);
                throw;
            }
        }

        public IVariableDefinition FindVariable(string variableName)
        {
            try
            {
                // Searches the variable definitions by member name and casts the result, which
                // goes through the context's searcher rather than the VariableContext.FindVariable
                // used above.
                return (IVariableDefinition)context.VariableContext.VariableDefinitions.Searcher.FindMember(variableName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding variable with name [{0}]", variableName);
                throw;
            }
        }

        public TInstruction CreateInstruction<TInstruction>() where TInstruction : IInstructionNode
        {
            try
            {
                // Creates a standalone instruction; unlike AppendNewInstruction it links the new
                // node to nothing.
                return InstructionNodeFactory.CreateNode<TInstruction>(sourceNode, processNodePath, context.ScopeRegistry);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating instruction " + typeof(TInstruction).Name);
                throw;
            }
        }

        public TInstruction AppendNewInstruction<TInstruction>(IInstructionNode appendTo) where TInstruction : IInstructionNode
        {
            try
            {
                TInstruction instruction = InstructionNodeFactory.CreateNode<TInstruction>(sourceNode, processNodePath, context.ScopeRegistry);
                // The new instruction becomes the next instruction of appendTo and is returned so
                // further instructions can be chained after it.
                appendTo.AppendNextInstruction(instruction);
                return instruction;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating instruction " + typeof(TInstruction).Name);
                throw;
            }
        }

        public IExpression CreateExpressionForVariable(IVariableDefinition variableDefinition)
        {
            try
            {
                // The variable's VariableId is used as the expression text, so the result refers
                // to that variable by its id.
                return ExpressionParser.Current.Parse(variableDefinition.VariableId, context.VariableContext.VariableDefinitions, context.OperatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating an expression for [{0}]", variableDefinition);
                throw;
            }
        }

        public VariableAssignmentItem CreatePropertyAssignment(string name, string assignmentValue)
        {
            try
            {
                // An empty value yields default(VariableAssignmentItem) instead of an assignment;
                // any other text is turned into a quoted string-literal expression first.
                return assignmentValue.IsNotEmpty()
                           ? CreatePropertyAssignment(name, CreateStringLiteralExpression(assignmentValue))
                           : default(VariableAssignmentItem);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating a property assignment with name [{0}] and value [{1}]", name, assignmentValue);
                throw;
            }
        }

        public VariableAssignmentItem CreatePropertyAssignment(string name, IExpression assignmentValue)
        {
            try
            {
                // The target is an IdentifierExpression built from name; a null expression yields
                // default(VariableAssignmentItem), so callers can skip absent values.
                return assignmentValue != null
                           ? new VariableAssignmentItem(new IdentifierExpression(name), assignmentValue)
                           : default(VariableAssignmentItem);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating a property assignment with name [{0}] and value [{1}]", name, assignmentValue);
                throw;
            }
        }

        public IExpression CreateStringLiteralExpression(string stringLiteral)
        {
            try
            {
                // Text already wrapped in one pair of double quotes with none inside is kept as
                // is; anything else gets its quotes escaped and quotes added. For example abc
                // becomes "abc" and a"b becomes "a\"b", while "abc" is unchanged.
                if (!Regex.IsMatch(stringLiteral, @"^\""[^\""]*\""$"))
                {
                    stringLiteral = "\"" + stringLiteral.Replace("\"", "\\\"") + "\"";
                }
                // The quoted text is parsed in the same variable and operating context as every
                // other expression this helper creates.
                return ExpressionParser.Current.Parse(stringLiteral, context.VariableContext.VariableDefinitions, context.OperatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating a string literal expression from [{0}]", stringLiteral);
                throw;
            }
        }
    }
}
