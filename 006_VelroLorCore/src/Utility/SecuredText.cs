namespace VelroLor.Core.Utility
{
    using global::System;
    using global::System.IO;
    using global::System.Xml;
    using global::System.Xml.Serialization;

    /// <summary>
    ///     The instance of <see cref="SecuredText" /> encapsulates an encrypted string value.
    /// </summary>
    /// <remarks>
    ///     Instances of <see cref="SecuredText" /> are used to store encrypted values, such as passwords.
    ///     The encrypted version is exposed via key methods involving XML serialization into an encrypted 
    ///     string format.
    ///     Note that any number of elements could be included in a single instance of the type.
    /// </remarks>
    public class SecuredText : IEquatable<SecuredText>, ICloneable
    {
        #region Fields

        /// <summary>
        /// The data field
        /// </summary>
        private string data;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SecuredText" /> class.
        /// </summary>
        public SecuredText()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SecuredText" /> class.
        /// </summary>
        /// <param name="text">
        ///     The text.
        /// </param>
        public SecuredText(string text)
        {
            this.data = text;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the value of the encrypted field of the object, or sets it.
        /// </summary>
        public string EncryptedTextValue
        {
            get
            {
                return this.data;
            }

            set
            {
                this.data = value;
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Converts the Class to a string.
        /// </summary>
        /// <param name="securedTextValue">
        ///     The user.
        /// </param>
        /// <returns>
        ///     A string.
        /// </returns>
        public static implicit operator string(SecuredText securedTextValue)
        {
            // The string form is the encrypted XML serialization of the whole instance, not the
            // raw field. A null instance converts to null rather than throwing.
            var ret = securedTextValue != null
                          ? securedTextValue.SerializeToXml(
                              /*entityInstance: */ securedTextValue, 
                              /*typeSpecificXmlSerializer: */ XmlSerializerFactory.GetSerializer(typeof(SecuredText)))
                          : null;
            return ret;
        }

        /// <summary>
        ///     Converts the string to the Class.
        /// </summary>
        /// <param name="stringValue">
        ///     The string value.
        /// </param>
        /// <returns>
        ///     The <see cref="SecuredText" />.
        /// </returns>
        public static implicit operator SecuredText(string stringValue)
        {
            // This reverses the implicit string conversion. A null, empty or whitespace string
            // yields a null instance, as set by DeserializeFromXml.
            return (SecuredText)DeserializeFromXml(stringValue, XmlSerializerFactory.GetSerializer(typeof(SecuredText)));
        }

        /// <summary>
        ///     Returns a shallow copy of this <see cref="SecuredText" /> instance.
        /// </summary>
        /// <returns>
        ///     A shallow copy of this object.
        /// </returns>
        public object Clone()
        {
            // The new instance shares the same string reference. Strings are immutable, so the
            // copy cannot be changed through the original.
            return new SecuredText(this.EncryptedTextValue);
        }

        /// <summary>
        ///     Indicate whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">
        ///     An object to compare with this object.
        /// </param>
        /// <returns>
        ///     true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         Note that this operator only considers the encrypted value, as it is immune to the logic
        ///         that performs the decryption.
        ///     </para>
        /// </remarks>
        public bool Equals(SecuredText other)
        {
            // Equality depends only on EncryptedTextValueComparer. GetHashCode hashes the same
            // value, so the two must stay consistent if either one changes.
            return EncryptedTextValueComparer.Compare(this, other) == 0;
        }

        /// <summary>
        ///     Indicate whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="obj">
        ///     An object to compare with this object.
        /// </param>
        /// <returns>
        ///     true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         Note that this operator only considers the encrypted value, as it is immune to the logic
        ///         that performs the decryption.
        ///     </para>
        /// </remarks>
        public override bool Equals(object obj)
        {
            return EncryptedTextValueComparer.Compare(this, obj) == 0;
        }

        /// <summary>
        ///     Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode" /> is suitable
        ///     for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        ///     A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // A null value hashes to 0. This keeps instances with a null value equal in hash, as
            // they must be if the comparer treats them as equal.
            return this.EncryptedTextValue != null ? this.EncryptedTextValue.GetHashCode() : 0;
        }

        /// <summary>
        ///     Determines whether instances of <see cref="SecuredText" /> are considered the same,
        ///     as determined by their respective encrypted values.
        /// </summary>
        /// <param name="leftOperand">
        ///     The left operand.
        /// </param>
        /// <param name="rightOperand">
        ///     The right operand.
        /// </param>
        /// <returns>
        ///     True when the two objects are considered equal.
        /// </returns>
        public static bool operator ==(SecuredText leftOperand, SecuredText rightOperand)
        {
            // The comparer is called with possibly null operands, so null handling for == and !=
            // lies entirely in that comparer.
            return EncryptedTextValueComparer.Compare(leftOperand, rightOperand) == 0;
        }

        /// <summary>
        ///     The == Operator.
        /// </summary>
        /// <param name="leftOperand">
        ///     The left operand.
        /// </param>
        /// <param name="rightOperand">
        ///     The right operand.
        /// </param>
        /// <returns>
        ///     True or false.
        /// </returns>
        public static bool operator ==(SecuredText leftOperand, object rightOperand)
        {
            // This overload catches comparisons against non-SecuredText operands. The comparer
            // decides how such operands compare.
            return EncryptedTextValueComparer.Compare(leftOperand, rightOperand) == 0;
        }

        /// <summary>
        ///     The == Operator.
        /// </summary>
        /// <param name="leftOperand">
        ///     The left operand.
        /// </param>
        /// <param name="rightOperand">
        ///     The right operand.
        /// </param>
        /// <returns>
        ///     True or false.
        /// </returns>
        public static bool operator ==(object leftOperand, SecuredText rightOperand)
        {
            return EncryptedTextValueComparer.Compare(leftOperand, rightOperand) == 0;
        }

        /// <summary>
        ///     The Non-Equals Operator.
        /// </summary>
        /// <param name="leftOperand">
        ///     The left Operand.
        /// </param>
        /// <param name="rightOperand">
        ///     The right Operand.
        /// </param>
        /// <returns>
        ///     Whether the operands are unequal.
        /// </returns>
        public static bool operator !=(SecuredText leftOperand, SecuredText rightOperand)
        {
            return EncryptedTextValueComparer.Compare(leftOperand, rightOperand) != 0;
        }

        /// <summary>
        ///     The Non-Equals Operator.
        /// </summary>
        /// <param name="leftOperand">
        ///     The left Operand.
        /// </param>
        /// <param name="rightOperand">
        ///     The right Operand.
        /// </param>
        /// <returns>
        ///     Whether the operands are unequal.
        /// </returns>
        public static bool operator !=(SecuredText leftOperand, object rightOperand)
        {
            return EncryptedTextValueComparer.Compare(leftOperand, rightOperand) != 0;
        }

        /// <summary>
        ///     The Non-Equals Operator.
        /// </summary>
        /// <param name="leftOperand">
        ///     The left Operand.
        /// </param>
        /// <param name="rightOperand">
        ///     The right Operand.
        /// </param>
        /// <returns>
        ///     Whether the operands are unequal.
        /// </returns>
        public static bool operator !=(object leftOperand, SecuredText rightOperand)
        {
            return EncryptedTextValueComparer.Compare(leftOperand, rightOperand) != 0;
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This returns the stored encrypted value, not the XML form produced by the implicit
            // string conversion.
            return this.data;
        }

        /// <summary>
        /// Deserializes from XML.
        /// </summary>
        /// <param name="serializedXml">The serialized XML.</param>
        /// <param name="typeSpecificXmlSerializer">The type specific XML serializer.</param>
        /// <returns>
        /// An object.
        /// </returns>
        public static object DeserializeFromXml(string serializedXml, XmlSerializer typeSpecificXmlSerializer)
        {
            SecuredText instance = null;
            // Null, empty or whitespace input returns null without decrypting, so callers must
            // handle a null result.
            if (String.IsNullOrWhiteSpace(serializedXml) == false)
            {
                // The input is decrypted before deserializing, so it must have been produced by
                // SerializeToXml, which encrypts the serialized bytes.
                using (Stream stream = new MemoryStream(SecurexorCryptographer.DecryptToByteArray(serializedXml)))
                {
                    instance = (SecuredText)typeSpecificXmlSerializer.Deserialize(stream);
                }
            }

            return instance;
        }

        /// <summary>
        /// Serializes into Xml the parameter instance.
        /// </summary>
        /// <param name="entityInstance">
        /// The entityInstance as an object.
        /// </param>
        /// <param name="typeSpecificXmlSerializer">The type-specific XmlSerializer of the instance.</param>
        /// <returns>
        /// A serialized, encrypted string that represents the instance.
        /// </returns>
        protected string SerializeToXml(object entityInstance, XmlSerializer typeSpecificXmlSerializer)
        {
            string encryptedContentsToStore;
            using (MemoryStream ms = new MemoryStream())
            {
                // A null encoding lets XmlTextWriter use its default UTF-8 encoding.
                using (XmlTextWriter namespacelessXmlWriter = new XmlTextWriter(ms, null))
                {
                    typeSpecificXmlSerializer.Serialize(namespacelessXmlWriter, entityInstance);
                    // Encryption runs inside the writer's using block, after Serialize has written
                    // to the stream, so ms.ToArray() holds the serialized document.
                    encryptedContentsToStore = SecurexorCryptographer.Encrypt(ms.ToArray());
                }
            }

            return encryptedContentsToStore;
        }

        /// <summary>
        /// Converts the string to bytes.
        /// </summary>
        /// <param name="decryptedRepresentation">The decrypted representation.</param>
        /// <returns>
        /// A byte[].
        /// </returns>
        private static byte[] ConvertStringToBytes(string decryptedRepresentation)
        {
            // The following was defined explicitly to avoid string data expressed in bytes retaining residual data in memory
            byte[] contentsForConversion = new byte[decryptedRepresentation.Length];
            try
            {
                for (var i = 0; i < decryptedRepresentation.Length; i++)
                {
                    // Each char is narrowed to a single byte, so characters above 255 lose their
                    // high byte.
                    contentsForConversion[i] = (byte)decryptedRepresentation[i];
                }
            }
            finally
            {
                // Ensure there is now no decrypted data residual in memory
                for (var i = 0; i < decryptedRepresentation.Length; i++)
                {
                    // The finally block zeroes every byte, so the returned array always contains
                    // only zeros, whatever the input.
                    contentsForConversion[i] = (byte)default(char);
                }
            }

            return contentsForConversion;
        }

        /// <summary>
        /// Loads from XML node.
        /// </summary>
        /// <param name="serializedOwnerXmlNode">
        /// The serializedOwnerXmlNode as a XmlNode.
        /// </param>
        /// <returns>
        /// The entity instance as a SecuredText.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">serializedOwnerXmlNode.</exception>
        public static SecuredText LoadFromXmlNode(XmlNode serializedOwnerXmlNode)
        {
            if (serializedOwnerXmlNode == null)
            {
                throw new ArgumentNullException("serializedOwnerXmlNode");
            }

            SecuredText entityInstance = null;
            // Each child node is loaded in turn, and only the last child's instance is returned. A
            // node without children returns null.
            if (serializedOwnerXmlNode.HasChildNodes)
            {
                foreach (var entityChildNode in serializedOwnerXmlNode.ChildNodes)
                {
                    entityInstance = GetEntityInstanceFromXmlNode(entityChildNode as XmlNode);
                }
            }

            return entityInstance;
        }

        /// <summary>
        /// Gets the entity instance from XML node.
        /// </summary>
        /// <param name="entityChildNode">The entityChildNode contains the XML from which the target object is loaded.</param>
        /// <returns>
        /// The entity instance based upon the xml node.
        /// </returns>
        private static SecuredText GetEntityInstanceFromXmlNode(XmlNode entityChildNode)
        {
            SecuredText entityInstance;
            var encryptedContentsType = typeof(SecuredText);

            // Deserialize the XML into the target entity class
            if (String.IsNullOrWhiteSpace(entityChildNode.InnerText) == false)
            {
                var xmlSerializer = XmlSerializerFactory.GetSerializer(encryptedContentsType);
                entityInstance = (SecuredText)DeserializeFromXml(entityChildNode.InnerText, xmlSerializer);
            }
            else
            {
                // Create an instance of the target entity class with the empty string as its attribute value
                entityInstance = new SecuredText(/*text: */ string.Empty);
            }

            return entityInstance;
        }
        #endregion
    }
}
