#region

using System;

#endregion

namespace MiriRa.Expression
{
    /// <summary>
    /// EnumerationType is read-only, so the kind of enumeration is fixed once the expression
    /// exists.
    /// </summary>
    public interface ISystemEnumerationExpression : IExpression, IEquatable<IExpression>
    {
        /// <summary>
        /// The type of system enumeration accessed by this expression.
        /// </summary>
        SystemEnumerationType EnumerationType { get; }

        /// <summary>
        /// The properties accessed from the system enumeration, if any.
        /// </summary>
        IMemberAccessComponent PropertyChain { get; set; }

        /// <summary>
        /// The root identifier of the system enumeration access, i.e. Views.
        /// </summary>
        IIdentifierExpression Root { get; set; }
    }
}
