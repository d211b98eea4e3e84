/*
 * Abstract base for SOAP, REST and gRPC bodies that builds parse child 0 as the uses statements
 * and child 1 as the variable assignments. It also offers a lookup that subclasses call after this
 * Init to read named settings from those assignments.
 */
using System.Linq;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class ServiceProcessBodyNodeBase : AstNodeBase<SourceCodeContext>
{
    public string ServiceMethod { get; set; }

    public UsesStatementsNode UsesStatementsNode { get; set; }

    public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.UsesStatementsNode = (UsesStatementsNode)AddChild("Uses Statements", treeNode.ChildNodes[0]);
        this.VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[1]);

        this.AsString = "Service Process Body";
    }

    /// <summary>
    /// Returns the value of the first assignment whose name equals variableName exactly (ordinal
    /// and case-sensitive), so any later duplicate is ignored. When nothing matches, it returns
    /// string.Empty.
    /// </summary>
    protected string PopulateServiceVariable(VariableAssignmentsNode variableAssignmentsNode, string variableName)
    {
        string variableValue = string.Empty;

        VariableAssignmentNode variableAssignmentNode = variableAssignmentsNode.VariableAssignmentNodes
            .FirstOrDefault(currentVariableAssignmentNode => currentVariableAssignmentNode.VariableName == variableName);

        if (variableAssignmentNode != null)
        {
            variableValue = variableAssignmentNode.VariableValue;
        }

        return variableValue;
    }
}
