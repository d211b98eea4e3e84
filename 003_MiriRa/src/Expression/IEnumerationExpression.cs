#region

using System;

#endregion

namespace MiriRa.Expression
{
    /// <summary>
    /// Represents a usage of a user-defined enumeration.
    /// </summary>
    public interface IEnumerationExpression : IExpression, IEquatable<IExpression>
    {
        /// <summary>
        /// The unqualified name of the enumeration, e.g. "UserState".
        /// </summary>
        string EnumerationName { get; set; }

        /// <summary>
        /// The name of the enumeration value within the enumeration, e.g. "Suspended".
        /// </summary>
        string EnumerationValue { get; set; }
    }
}
