using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Provides a type that represents a nullable Integer value.
    /// </summary>
    public class NullableInteger : ICloneable, IComparable
    {
        #region Member Declarations

        /// <summary>
        /// The raw underlying value of type <see cref="int" />.
        /// </summary>
        private int? rawInteger;

        #endregion // Member Declarations

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableInteger"/> class.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NullableInteger()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableInteger"/> class with a value of type <see cref="int"/>.
        /// </summary>
        /// <param name="integerValue">The <see cref="int"/> value.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NullableInteger(int integerValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableInteger"/> class - private version for system use only.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private NullableInteger(int? integerValue)
        {
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Gets or sets the raw underlying value of type <see cref="int" /> used by this instance internally.
        /// </summary>
        public int? RawInteger
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return rawInteger; }

            // Instances are shared by reference, so setting RawInteger is visible to every holder
            // of the same instance.
            [MethodImplAttribute(MethodImplOptions.NoInlining)] set { rawInteger = value; }
        }

        #endregion // Properties

        #region Operator Overrides

        /// <summary>
        /// Provides an implicit conversion from the <see cref="int"/> type operator to this type.
        /// </summary>
        /// <param name="integerValue">The raw <c>int</c> value to be converted to this type.</param>
        /// <returns><see cref="NullableInteger"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator NullableInteger(int integerValue)
        {
            // Lets a plain int be assigned to a NullableInteger. Each conversion allocates a new
            // instance.
            return new NullableInteger(integerValue);
        }

        /// <summary>
        /// Provides an implicit conversion from the nullable <see cref="int"/> type operator to this type.
        /// </summary>
        /// <param name="integerValue">The raw nullable <c>int</c> value to be converted to this type.</param>
        /// <returns><see cref="NullableInteger"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator NullableInteger(int? integerValue)
        {
            // A null int? still yields a non-null NullableInteger reference.
            return new NullableInteger(integerValue);
        }

        /// <summary>
        /// Provides an implicit conversion to the <see cref="int"/> type operator from this type.
        /// </summary>
        /// <param name="nullableIntegerValue">This value.</param>
        /// <returns>A <see cref="int"/> type value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator int(NullableInteger nullableIntegerValue)
        {
            // If a developer tries to get the value when it is null, throw a helpful exception.
            return (int)nullableIntegerValue.rawInteger;
        }

        /// <summary>
        /// Provides an implicit conversion to the nullable <see cref="int"/> type operator from this type.
        /// </summary>
        /// <param name="nullableIntegerValue">This value.</param>
        /// <returns>A a nullable <see cref="int"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator int?(NullableInteger nullableIntegerValue)
        {
            // An empty value comes back as null, and a null reference throws
            // NullReferenceException on the field access. The conversion to int above throws
            // InvalidOperationException for an empty value.
            return nullableIntegerValue.rawInteger;
        }

        /// <summary>
        /// Provides an implicit conversion to the <see cref="long"/> type operator from this type.
        /// </summary>
        /// <param name="nullableIntegerValue">This value.</param>
        /// <returns>A <see cref="long"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator long(NullableInteger nullableIntegerValue)
        {
            // Unlike the int and decimal conversions, which throw InvalidOperationException, this
            // maps an empty value to 0. An empty value and a stored 0 therefore both read as 0L. A
            // null reference still throws NullReferenceException.
            if (nullableIntegerValue.rawInteger == null) return 0;
            // This cast cannot throw, because the null case returned above. The int then widens to
            // long without loss; for example, -5 becomes -5L.
            return (int)nullableIntegerValue.rawInteger;
        }

        /// <summary>
        /// Provides an implicit conversion to the <see cref="decimal"/> type operator from this type.
        /// </summary>
        /// <param name="nullableIntegerValue">This value.</param>
        /// <returns>A <see cref="decimal"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator decimal(NullableInteger nullableIntegerValue)
        {
            // If a developer tries to get the value when it is null, throw a helpful exception.
            return (decimal)nullableIntegerValue.rawInteger;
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
            return true;
        }

        /// <param name="nullableIntegerValue">The <see cref="NullableInteger"/> to compare with this instance.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool Equals(NullableInteger nullableIntegerValue)
        {
            return true;
        }

        #region Common Comparison (==, !=)

        /// <summary>
        /// Determines whether two <see cref="NullableInteger"/> values are equal.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableInteger"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableInteger"/>.</param>
        /// <returns>The result of the equality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator ==(NullableInteger leftOperand, NullableInteger rightOperand)
        {
            // A null reference or an empty value on either side gives false, unless both sides are
            // null references. So two empty values are not equal, and "x == null" is true only
            // when x is null.
            if (leftOperand?.rawInteger == null || rightOperand?.rawInteger == null)
            {
                return ReferenceEquals(leftOperand, null) && ReferenceEquals(rightOperand, null);
            }

            // Both values are present here, so this is a plain int comparison.
            return leftOperand.rawInteger == rightOperand.rawInteger;
        }

        /// <summary>
        /// Determines whether two <see cref="NullableInteger"/> values are not equal.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableInteger"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableInteger"/>.</param>
        /// <returns>The result of the inequality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator !=(NullableInteger leftOperand, NullableInteger rightOperand)
        {
            // Negation of ==, so this is true whenever either side is empty or only one side is
            // null.
            return !(leftOperand == rightOperand);
        }

        #endregion // Common Comparison (==, !=)

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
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
