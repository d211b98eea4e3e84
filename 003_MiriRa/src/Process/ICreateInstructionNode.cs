#region

using System;
using System.Collections.Generic;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// Creates an instance and stores it in VariableDefinition, setting the values in Properties.
    /// </summary>
    public interface ICreateInstructionNode : IInstructionNode
    {
        IEnumerable<VariableAssignmentItem> Properties { get; set; }

        ITypeDefinition TypeDefinition { get; set; }

        IVariableDefinition VariableDefinition { get; set; }

        /// <summary>
        ///  Gets or sets whether or not the created instance will be based on the provided data type, or on a runtime expression or added by the repeat instruction
        /// </summary>
        Boolean IsDynamic { get; set; }

        /// <summary>
        /// The expression that will provide the type definition to use when creating
        /// </summary>
        IExpression DynamicTypeProvider { get; set; }
    }
}
