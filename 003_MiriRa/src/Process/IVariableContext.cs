using System;
using System.Collections.Generic;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines members applicable to a diagram context that has variables.
    /// </summary>
    public interface IVariableContext
        : ICloneable
    {
        #region Properties

        /// <summary>
        ///     Gets a collection of variable definitions in this diagram context.
        /// </summary>
        IVariableDefinitionCollection VariableDefinitions { get; }

        #endregion

        #region Methods

        /// <summary>
        ///     Locates a variable by its name in the OperatingContext.VariableDefinitions collection.
        /// </summary>
        IVariableDefinition FindVariable(string variableName);

        /// <summary>
        /// Same lookup, taking the variable from an expression.
        /// </summary>
        IVariableDefinition FindVariable(IExpression variableExpression);

        /// <summary>
        /// Adds a variable visible only in this scope, recording the node that assigns it.
        /// </summary>
        void RegisterLocalVariable(string variableName, ITypeDefinition dataType, IProcessNode assignmentOrigin);

        /// <summary>
        /// The origin node is kept so the variable can be dropped when that node no longer assigns
        /// it.
        /// </summary>
        void RegisterVariable(string variableName, ITypeDefinition dataType, IProcessNode assignmentOrigin, VariableType variableType);
        /// <summary>
        /// Removes this node's claim on the variable; the variable itself may still exist through
        /// other origins.
        /// </summary>
        void RemoveVariableAssignmentOrigin(IProcessNode assignmentOriginator, string variableName);
        void RemoveVariableAssignmentOrigin(IProcessNode assignmentOriginator, IExpression variableExpression);

        /// <summary>
        ///     Retrieves the input and output variables of this context.
        /// </summary>
        List<IVariableDefinition> RetrieveInputOutputVariables();

        /// <summary>
        /// Removes the variable whatever its origins.
        /// </summary>
        void UnRegisterVariable(string variableName);

        void UnRegisterVariable(IExpression variableExpression);
        /// <summary>
        /// Replaces this context's input and output variables with the given set.
        /// </summary>
        void UpdateInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions);

        /// <summary>
        /// Call when an assigning node renames its target or changes its type, so the origin stays
        /// correct.
        /// </summary>
        void UpdateVariableAssignmentOrigin(IProcessNode assignmentOriginator, string originalVariableName, string newVariableName, ITypeDefinition dataType);

        #endregion
    }
}
