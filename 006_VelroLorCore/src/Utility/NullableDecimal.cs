using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Reference wrapper around a decimal? that may hold no value. Its only operators are == and
    /// !=. Unlike NullableDate, it declares no ordering operators and implements only the
    /// non-generic IComparable.
    /// </summary>
    public class NullableDecimal : ICloneable, IComparable
    {
        #region Member Declarations

        /// <summary>
        /// The raw underlying value of type <see cref="decimal" />.
        /// </summary>
        private decimal? rawDecimal;

        #endregion // Member Declarations

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableDecimal"/> class.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NullableDecimal()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableDecimal"/> class with a value of type <see cref="decimal"/>.
        /// </summary>
        /// <param name="decimalValue">The <see cref="decimal"/> value to be used to initialize this instance value.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public NullableDecimal(decimal decimalValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableDecimal"/> class - private version for system use only.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private NullableDecimal(decimal? decimalValue)
        {
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Gets or sets the raw underlying value of type <see cref="decimal" /> used by this instance internally.
        /// </summary>
        public decimal? RawDecimal
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return rawDecimal; }
            // Instances are reference types, so setting RawDecimal changes the value seen by every
            // holder of the same instance.
            [MethodImplAttribute(MethodImplOptions.NoInlining)] set { rawDecimal = value; }
        }

        #endregion // Properties

        #region Operator Overrides

        /// <summary>
        /// Provides an implicit conversion from the <see cref="decimal"/> type operator to this type.
        /// </summary>
        /// <param name="decimalValue">The raw <c>decimal</c> value to be converted to this type.</param>
        /// <returns><see cref="NullableDecimal"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator NullableDecimal(decimal decimalValue)
        {
            // Lets a plain decimal be assigned to a NullableDecimal. Each conversion allocates a
            // new instance.
            return new NullableDecimal(decimalValue);
        }

        /// <summary>
        /// Provides an implicit conversion from the nullable <see cref="decimal"/> type operator to this type.
        /// </summary>
        /// <param name="decimalValue">The raw nullable <c>decimal</c> value to be converted to this type.</param>
        /// <returns><see cref="NullableDecimal"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator NullableDecimal(decimal? decimalValue)
        {
            // A null decimal? still yields a non-null NullableDecimal reference.
            return new NullableDecimal(decimalValue);
        }

        /// <summary>
        /// Provides an implicit conversion to the <see cref="decimal"/> type operator from this type.
        /// </summary>
        /// <param name="nullableDecimalValue">This instance.</param>
        /// <returns>A <see cref="decimal"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator decimal(NullableDecimal nullableDecimalValue)
        {
            // If a developer tries to get the value when it is null, throw a helpful exception.
            return (decimal)nullableDecimalValue.rawDecimal;
        }

        /// <summary>
        /// Provides an implicit conversion to the nullable <see cref="decimal"/> type operator from this type.
        /// </summary>
        /// <param name="nullableDecimalValue">This instance.</param>
        /// <returns>A a nullable <see cref="decimal"/> value.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static implicit operator decimal?(NullableDecimal nullableDecimalValue)
        {
            // An empty value comes back as null, and a null NullableDecimal reference throws
            // NullReferenceException on the field access. The conversion to decimal above instead
            // throws InvalidOperationException for an empty value.
            return nullableDecimalValue.rawDecimal;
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

        /// <param name="nullableDecimalValue">The <see cref="NullableDecimal"/> to compare with this instance.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool Equals(NullableDecimal nullableDecimalValue)
        {
            return true;
        }

        #region Common Comparison (==, !=)

        /// <summary>
        /// Determines whether two <see cref="NullableDecimal"/> values are equal.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableDecimal"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableDecimal"/>.</param>
        /// <returns>The result of the equality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator ==(NullableDecimal leftOperand, NullableDecimal rightOperand)
        {
            // A null reference or an empty value on either side gives false, unless both sides are
            // null references. So two empty values are not equal, and "x == null" is true only
            // when x is null.
            if (leftOperand?.rawDecimal == null || rightOperand?.rawDecimal == null)
            {
                return ReferenceEquals(leftOperand, null) && ReferenceEquals(rightOperand, null);
            }

            // Decimal equality compares numeric value, not scale: 1.0m == 1.00m is true.
            return leftOperand.rawDecimal == rightOperand.rawDecimal;
        }

        /// <summary>
        /// Determines whether two <see cref="NullableDecimal"/> values are not equal.
        /// </summary>
        /// <param name="leftOperand">The left <see cref="NullableDecimal"/>.</param>
        /// <param name="rightOperand">The right <see cref="NullableDecimal"/>.</param>
        /// <returns>The result of the inequality comparison.</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator !=(NullableDecimal leftOperand, NullableDecimal rightOperand)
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
