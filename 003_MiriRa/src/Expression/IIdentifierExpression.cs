#region

using System;
using ActiproSoftware.Text.Parsing;
using MiriRa.Common;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Expression
{
    /// <summary>
    /// A bare name that can start or continue a member access chain.
    /// </summary>
    public interface IIdentifierExpression : IMemberAccessComponent, IExpression, IEquatable<IExpression>, IAstNode
    {
        /// <summary>
        ///     The name of the variable that this expression accesses.
        /// </summary>
        string StringValue { get; set; }

        /// <summary>
        ///     The actual variable that this expression accesses.
        /// </summary>
        IVariableDefinition VariableDefinition { get; set; }
    }
}
