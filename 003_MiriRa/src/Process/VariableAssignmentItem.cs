using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Represents the assignment of a value to a variable.
    /// </summary>
    public class VariableAssignmentItem
    {
        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        public IExpression Name { get; set; }

        /// <summary>
        ///     Gets or sets the value.
        /// </summary>
        public IExpression Value { get; set; }

        /// <summary>
        /// An assignment to the member of a type, e.g. a property of the type being created.
        /// </summary>
        public VariableAssignmentItem(ITypeDefinition sourceType, string memberName, IExpression variableValue)
            : this(MemberAccessExpression.CreateFromTypeMember(sourceType, memberName), variableValue)
        {
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="VariableAssignmentItem" /> class.
        /// </summary>
        public VariableAssignmentItem(IExpression variableName, IExpression variableValue)
        {
            Name = variableName;
            Value = variableValue;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            return $"Name: {Name}, Value: {Value}";
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object other)
        {
            // Equality is by value: two items are equal when both Name and Value are equal, with
            // null equal to null.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime types must match, so a subclass instance never equals a base
            // instance even with the same Name and Value.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((VariableAssignmentItem)other);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The 397 multiplier keeps the hash order-sensitive, so swapping Name and Value
                // usually changes it. unchecked lets the product wrap around instead of throwing
                // on overflow.
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Value != null ? Value.GetHashCode() : 0);
            }
        }

        /// <summary>
        ///     Equals the given other variable-assignment-item.
        /// </summary>
        /// <param name="other">   The other. </param>
        /// <returns>
        ///     True if it succeeds, false if it fails.
        /// </returns>
        protected bool Equals(VariableAssignmentItem other)
        {
            // This uses the static object.Equals, which handles a null Name or Value without
            // throwing.
            return Equals(Name, other.Name) && Equals(Value, other.Value);
        }
    }
}
