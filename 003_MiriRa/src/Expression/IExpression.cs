#region

using System;
using System.Collections.Generic;
using MiriRa.Common;
using Renravel.Common.Attribute;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Expression
{
    /// <summary>
    /// Expressions must be compared with Equals through IEquatable, not with the == operator, which
    /// compares references only.
    /// </summary>
    [CannotApplyEqualityOperator]
    public interface IExpression : IEquatable<IExpression>
    {
        ITypeDefinition DataType { get; set; }

        List<String> DataTypeErrors { get; set; }

        /// <summary>
        /// Character offset where this expression ends in the parsed source text, or null when the
        /// expression was not produced from text.
        /// </summary>
        Int32? EndOffset { get; set; }

        String ErrorMessage { get; set; }

        /// <summary>
        /// Read-only identifier of this expression node.
        /// </summary>
        Int32 Id { get; }

        /// <summary>
        /// When a namespace provider is added to this collection, it denotes that it must be included in all references to this expression
        /// </summary>
        List<INamespaceProvider> ReferencePaths { get; }

        /// <summary>
        /// Character offset where this expression starts in the parsed source text, or null when it
        /// has no source position.
        /// </summary>
        Int32? StartOffset { get; set; }

        void Accept(IExpressionVisitor visitor);
    }
}
