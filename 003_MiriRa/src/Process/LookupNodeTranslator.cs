/*
 * Turns a lookup node into an instruction node. Subclasses validate the node, create the
 * instruction node and its variables, and name the variable that criteria are reached through.
 * Translate then rewrites each filter criterion's left side against those variables and copies the
 * criteria and sort settings across. A failure is logged with the node and its process and
 * rethrown wrapped in an IlTranslationException.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
  public abstract class LookupNodeTranslator<TLookupNode, TInstructionNode> : ProcessNodeTranslatorBase where TLookupNode : LookupNode where TInstructionNode : LookupInstructionNode
  {
    protected LookupNodeTranslator(IInstructionNodeFactory instructionNodeFactory) : base(instructionNodeFactory)
    {
    }

    protected abstract string TypeAccessorVariableName { get; }

    public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
    {
      try
      {
        // A node of another type fails this cast and ends up in the catch below, like any other
        // translation error.
        var lookupNode = (TLookupNode)sourceNode;
        ValidateSourceNode(lookupNode);
        var instructionNode = CreateInstructionNode(lookupNode, context, processNodePath);
        // The variables are built before the criteria loop because each rewritten left side is
        // parsed against this collection.
        IVariableDefinitionCollection variableDefinitionCollection = CreateVariables(lookupNode, context);
        var criteriaCollection = new List<BooleanExpression>();

        foreach (BooleanExpression criteria in lookupNode.CriteriaCollection)
        {
          // Example: with accessor variable item and a left side printing as Price, the text
          // item.Price is parsed. The operator, right side, type check and optional flag carry
          // over unchanged.
          IExpression parsedLeftHandSideExpression = ExpressionParser.Current.Parse(QualifyLeftHandSideExpression(criteria.LeftHandSideExpression, criteria.OperatorType), variableDefinitionCollection, context.OperatingContext);
          var newCriteria = new BooleanExpression(criteria.OperatorType, parsedLeftHandSideExpression, criteria.RightHandSideExpression, criteria.TypeCheckTypeDefinition, criteria.IsOptional);
          criteriaCollection.Add(newCriteria);
        }

        // Does nothing by default. The same sort collection object is then handed to the
        // instruction node, so any qualifying has to change it in place.
        QualifySortCriteria(lookupNode.SortCriteriaCollection, context);

        instructionNode.VariableDefinitions = variableDefinitionCollection;                                     // to pass in variables created by lookup node
        instructionNode.CriteriaExpressions = criteriaCollection;                                               // where criteria
        instructionNode.SortCriteriaCollection = lookupNode.SortCriteriaCollection;                             // order criteria
        instructionNode.IsSortCriteriaDynamic = lookupNode.IsSortCriteriaDynamic;
        return instructionNode;
      }
      catch (Exception ex)
      {
        var currentNode = sourceNode;
        var processDefinition = ExceptionLogger.Try(() => currentNode.DiagramContext.ProcessDefinition);
        ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", currentNode, processDefinition);
        throw new IlTranslationException("Error translating node", ex)
        {
          TranslationErrorDescription = ExceptionLogger.Try(() => currentNode.Description)
        };
      }
    }

    /// <summary>
    /// The default ignores the operator type; overrides receive it and may build the path
    /// differently.
    /// </summary>
    protected virtual string QualifyLeftHandSideExpression(IExpression leftExpression, BooleanOperatorType operatorType)
    {
      return string.Format("{0}.{1}", TypeAccessorVariableName, leftExpression);
    }

    protected abstract void ValidateSourceNode(TLookupNode processNode);

    protected virtual void QualifySortCriteria(IEnumerable<SortCriteria> sortCriteriaCollection, TranslationContext context)
    {
    }

    protected abstract TInstructionNode CreateInstructionNode(TLookupNode lookupNode, TranslationContext context, ProcessNodePath processNodePath);

    protected abstract IVariableDefinitionCollection CreateVariables(TLookupNode lookupNode, TranslationContext context);
  }
}
