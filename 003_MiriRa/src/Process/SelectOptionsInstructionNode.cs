/*
 * Instruction node carrying the data a visitor needs for a select-options lookup: the display and
 * value properties, the variables involved, and the option source type or list.
 */
using System;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process;

public class SelectOptionsInstructionNode : LookupInstructionNode, ISelectOptionsInstructionNode
{
    public IExpression DisplayProperty { get; set; }

    public bool IsListSource { get; set; }
    public EntityDefinitionProperty ValueProperty { get; set; }

    public IVariableDefinition SelectFieldVariable { get; set; }
    public IVariableDefinition OptionSourceVariable { get; set; }
    public IVariableDefinition OptionLoopVariable { get; set; }
    public IVariableDefinition CurrentOptionVariable { get; set; }
    public IComplexTypeDefinition Source { get; set; }
    public IExpression SourceList { get; set; }

    /// <summary>
    /// Dispatches to the visitor's overload for this node type.
    /// </summary>
    public override void Accept(IInstructionNodeVisitor visitor)
    {
        try
        {
            visitor.Visit(this);
        }
        catch (Exception exception)
        {
            // The node is formatted into the log message, and the bare throw keeps the original
            // stack trace.
            ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);
            throw;
        }
    }
}
