using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Provides a type that represents a nullable Date value.
    /// </summary>
    public class NullableDate : ICloneable, IComparable, IComparable<NullableDate>
    {
        #region Member Declarations

        /// <summary>
        /// The raw underlying value of type <see cref="DateTime"/>.
        /// </summary>
        private DateTime? rawDate;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableDate"/> class.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NullableDate()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableDate"/> class with a value of type <see cref="DateTime"/>.
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/> to be used to initialize this instance value.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NullableDate(DateTime dateTime)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableDate"/> class - private version for internal use.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private NullableDate(DateTime? dateTime)
        {
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Gets or sets the raw underlying value of type <see cref="DateTime" /> used by this instance internally.
        /// </summary>
        public DateTime? RawDate
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return rawDate; }
            // NullableDate is a class, so changing RawDate is seen through every variable and
            // collection that holds the same instance.
            [MethodImplAttribute(MethodImplOptions.NoInlining)] set { rawDate = value; }
        }

        #endregion // Properties

        #region Operator Overrides

        /// <summary>
        /// Provides an implicit conversion from the <see cref="DateTime"/> type operator to this type.
        /// </summary>
        /// <param name="dateTime">The raw <c>DateTime</c> value to be converted to this type.</param>
        /// <returns><see cref="NullableDate"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator NullableDate(DateTime dateTime)
        {
            // Assigning a DateTime to a NullableDate variable calls this implicitly, and each
            // conversion allocates a new instance.
            return new NullableDate(dateTime);
        }

        /// <summary>
        /// Provides an implicit conversion from the nullable <see cref="DateTime"/> type operator to this type.
        /// </summary>
        /// <param name="dateTime">The raw nullable <c>DateTime</c> value to be converted to this type.</param>
        /// <returns><see cref="NullableDate"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator NullableDate(DateTime? dateTime)
        {
            // A null DateTime? still produces a non-null NullableDate reference. Code that
            // converts and then tests the reference for null never sees null.
            return new NullableDate(dateTime);
        }

        /// <summary>
        /// Provides an implicit conversion to the <see cref="DateTime"/> type operator from this type.
        /// </summary>
        /// <param name="nullableDateValue">This instance.</param>
        /// <returns>A <see cref="DateTime"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator DateTime(NullableDate nullableDateValue)
        {
            // Throws InvalidOperationException when no date is held, and NullReferenceException
            // when the reference itself is null. Because the conversion is implicit, this can
            // happen in a plain assignment with no visible cast. Use the DateTime? conversion or
            // RawDate when the date may be missing.
            return (DateTime)nullableDateValue.rawDate;
        }

        /// <summary>
        /// Provides an implicit conversion to the nullable <see cref="DateTime"/> type operator from this type.
        /// </summary>
        /// <param name="nullableDateValue">This instance.</param>
        /// <returns>A a nullable <see cref="DateTime"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator DateTime?(NullableDate nullableDateValue)
        {
            // An empty value comes back as a null DateTime?. A null NullableDate reference still
            // throws NullReferenceException on the field access.
            return nullableDateValue.rawDate;
        }

        #endregion // Operator Overrides

        #region Methods

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return 0;
        }

        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            return Equals(obj as NullableDate);
        }

        /// <param name="nullableDateValue">The <see cref="NullableDate"/> to compare with this instance.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool Equals(NullableDate nullableDateValue)
        {
            return (object)nullableDateValue != null && Nullable.Equals(rawDate, nullableDateValue.rawDate);
        }

        #region Common Comparison (==, !=)

        /// <summary>
        /// Determines whether two <see cref="NullableDate"/> values are equal.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableDate"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableDate"/>.</param>
        /// <returns>The result of the equality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator ==(NullableDate leftOperand, NullableDate rightOperand)
        {
            // A null reference or a missing date on either side makes the result false, unless
            // both sides are null references. So two empty values are never equal, an empty
            // instance is not equal to itself, and "x == null" is true only when x is null.
            if (leftOperand?.rawDate == null || rightOperand?.rawDate == null)
            {
                return ReferenceEquals(leftOperand, null) && ReferenceEquals(rightOperand, null);
            }

            // Both dates are present here. DateTime equality compares ticks only and ignores Kind,
            // so a UTC value and a Local value with the same ticks are equal.
            return leftOperand?.rawDate == rightOperand?.rawDate;
        }

        /// <summary>
        /// Determines whether a <see cref="NullableDate"/> is equal
        /// to a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableDate"/>.</param>
        /// <param name="rightOperand">The right <see cref="DateTime"/>.</param>
        /// <returns>The result of the equality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator ==(NullableDate leftOperand, DateTime rightOperand)
        {
            // An empty or null left operand gives false. Otherwise this is the same tick
            // comparison as above.
            return leftOperand?.rawDate != null && leftOperand?.rawDate == rightOperand;
        }

        /// <summary>
        /// Determines whether a <see cref="DateTime"/> is equal
        /// to a <see cref="NullableDate"/>.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="DateTime"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableDate"/>.</param>
        /// <returns>The result of the equality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator ==(DateTime leftOperand, NullableDate rightOperand)
        {
            // Mirror of the overload above with the operands swapped.
            return rightOperand?.rawDate != null && rightOperand?.rawDate == leftOperand;
        }

        /// <summary>
        /// Determines whether two <see cref="NullableDate"/> values are not equal.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableDate"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableDate"/>.</param>
        /// <returns>The result of the inequality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator !=(NullableDate leftOperand, NullableDate rightOperand)
        {
            // Defined as the negation of ==, so this returns true whenever either side is empty or
            // only one side is null. Two empty values count as not equal.
            return !(leftOperand == rightOperand);
        }

        /// <summary>
        /// Determines whether a <see cref="NullableDate"/> is not equal
        /// to a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableDate"/>.</param>
        /// <param name="rightOperand">The right <see cref="DateTime"/>.</param>
        /// <returns>The result of the inequality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator !=(NullableDate leftOperand, DateTime rightOperand)
        {
            // Same negation rule. An empty left operand is never equal to a DateTime, so this
            // returns true.
            return !(leftOperand == rightOperand);
        }

        /// <summary>
        /// Determines whether a <see cref="DateTime"/> is not equal
        /// to a <see cref="NullableDate"/>.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="DateTime"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableDate"/>.</param>
        /// <returns>The result of the inequality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator !=(DateTime leftOperand, NullableDate rightOperand)
        {
            // Same negation rule with the operands swapped.
            return !(leftOperand == rightOperand);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is greater than another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator >(NullableDate leftOperand, NullableDate rightOperand)
        {
            // The lifted > on DateTime? is false when either side is null, so an empty or null
            // operand on either side gives false. In that case a > b and a <= b are both false, so
            // the ordering operators are not complements of each other.
            return leftOperand?.rawDate != null && leftOperand?.rawDate > rightOperand?.rawDate;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is greater than another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="DateTime"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator >(NullableDate leftOperand, DateTime rightOperand)
        {
            // An empty left operand gives false. Otherwise this is an ordinary tick comparison.
            return leftOperand?.rawDate != null && leftOperand?.rawDate > rightOperand;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> is greater than the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="DateTime"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator >(DateTime leftOperand, NullableDate rightOperand)
        {
            // Written as right < left, which is the same test as left > right. An empty right
            // operand gives false.
            return rightOperand?.rawDate != null && rightOperand?.rawDate < leftOperand;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is lesser than another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator <(NullableDate leftOperand, NullableDate rightOperand)
        {
            // Same empty rule as for >: an empty operand on either side gives false.
            return leftOperand?.rawDate != null && leftOperand?.rawDate < rightOperand?.rawDate;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is lesser than another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="DateTime"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator <(NullableDate leftOperand, DateTime rightOperand)
        {
            // An empty left operand gives false.
            return leftOperand?.rawDate != null && leftOperand?.rawDate < rightOperand;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> is lesser than the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="DateTime"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator <(DateTime leftOperand, NullableDate rightOperand)
        {
            // Written as right > left, which is the same test as left < right.
            return rightOperand?.rawDate != null && rightOperand?.rawDate > leftOperand;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is greater than or equal to another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator >=(NullableDate leftOperand, NullableDate rightOperand)
        {
            // This is not the inverse of <. With an empty left value and a date on the right, a <
            // b and a >= b are both false. Two empty values are not >= each other either, even
            // though >= normally includes equality.
            return leftOperand?.rawDate != null && leftOperand?.rawDate >= rightOperand?.rawDate;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is greater than or equal to another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="DateTime"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator >=(NullableDate leftOperand, DateTime rightOperand)
        {
            // An empty left operand gives false, even though >= otherwise includes the equal case.
            return leftOperand?.rawDate != null && leftOperand?.rawDate >= rightOperand;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> is greater than or equal to the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="DateTime"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator >=(DateTime leftOperand, NullableDate rightOperand)
        {
            // Written as right <= left, which is the same test as left >= right.
            return rightOperand?.rawDate != null && rightOperand?.rawDate <= leftOperand;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is lesser than or equal to another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator <=(NullableDate leftOperand, NullableDate rightOperand)
        {
            // An empty operand on either side gives false, so a <= a is false for an empty
            // instance.
            return leftOperand?.rawDate != null && leftOperand?.rawDate <= rightOperand?.rawDate;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/> is lesser than or equal to another specified <see cref="DateTime"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="NullableDate"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="DateTime"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator <=(NullableDate leftOperand, DateTime rightOperand)
        {
            // An empty left operand gives false.
            return leftOperand?.rawDate != null && leftOperand?.rawDate <= rightOperand;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DateTime"/> is lesser than or equal to the specified <see cref="DateTime"/> from a nullable <see cref="NullableDate"/>.
        /// </summary>
        /// <param name="leftOperand">The left value <see cref="DateTime"/> to compare.</param>
        /// <param name="rightOperand">The right value <see cref="NullableDate"/> to compare.</param>
        /// <returns>A <see cref="bool"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator <=(DateTime leftOperand, NullableDate rightOperand)
        {
            // Written as right >= left, which is the same test as left <= right.
            return rightOperand?.rawDate != null && rightOperand?.rawDate >= leftOperand;
        }

        #endregion // Common Comparison (==, !=)

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int Day()
        {
            return 0;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int Month()
        {
            return 0;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int Year()
        {
            return 0;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DateTime AddDays(int value)
        {
            return new DateTime();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DateTime AddMonths(int value)
        {
            return new DateTime();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DateTime AddYears(int value)
        {
            return new DateTime();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
        {
            return 0;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int CompareTo(NullableDate other)
        {
            return 0;
        }

        /// <summary>
        /// Derived member from <see cref="ICloneable" /> interface.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static object DeserializeFromXml(string serializedXml, XmlSerializer typeSpecificXmlSerializer)
        {
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected string SerializeToXml(object entityInstance, XmlSerializer typeSpecificXmlSerializer)
        {
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static byte[] GetBytesFromString(string value)
        {
            return null;
        }

        #endregion // Methods
    }
}
