/*
 * Function call node in the expression tree. It holds a name, an argument list and a method
 * definition, and it can act as a link in a member access chain because it extends
 * IMemberAccessComponent.
 */
#region

using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Parsing;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Expression
{
    public interface IFunctionCallExpression : IMemberAccessComponent, IExpression, IEquatable<IExpression>, IAstNode
    {
        IList<IExpression> Arguments { get; }

        bool HasArguments { get; }

        IMethodDefinition MethodDefinition { get; set; }

        string Name { get; set; }
    }
}
