/*
 * Holds one named editor option as a key and a string value and compares options by content. The
 * key is fixed after construction, while the value stays writable. The constructor rejects a null
 * key or value through Guard. Clone rebuilds the option through that same constructor, so a copy
 * passes the same checks. Equals and GetHashCode both use the key and value together, so equal
 * options land in the same hash bucket.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.View
{
    /// <summary>
    /// Represent different control behaviour scenarios.
    /// Defined, what kind of binding pattern controls must follow,
    /// or/and what labels to use.
    /// </summary>
    public class ViewElementDisplayFieldEditorParameter : ICloneable
    {
        private string _key;

        private string _value;

        public string Key
        {
            get
            {
                return _key;
            }
            private set
            {
                _key = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Key has a private setter, so this is the only place a key is assigned.
        /// </summary>
        public ViewElementDisplayFieldEditorParameter(string key, string value)
        {
            Guard.NullArgument(key, "key");
            Guard.NullArgument(value, "value");
            Key = key;
            Value = value;
        }

        public object Clone()
        {
            try
            {
                return new ViewElementDisplayFieldEditorParameter(Key, Value);
            }
            catch (Exception e)
            {
                // The failure is logged with this option's text, which is its Value, and then
                // rethrown unchanged.
                ExceptionLogger.LogException(e, "cloning [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gives only the value, so two options with different keys but the same value print the
        /// same.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

        public override bool Equals(object viewFieldEditorOption)
        {
            if (viewFieldEditorOption == null)
            {
                return false;
            }
            if (ReferenceEquals(this, viewFieldEditorOption))
            {
                return true;
            }
            ViewElementDisplayFieldEditorParameter viewFieldEditorOption2 = viewFieldEditorOption as ViewElementDisplayFieldEditorParameter;
            // The cast rejects any object of another type.
            return viewFieldEditorOption2 != null && Equals(viewFieldEditorOption2);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (KeyHash * 397) ^ ValueHash; for
            // key hash 1 and value hash 2 the result is 397 ^ 2 = 399.
            return Key.GetHashCode() * 397 ^ Value.GetHashCode();
        }

        private bool Equals(ViewElementDisplayFieldEditorParameter other)
        {
            // string.Equals compares ordinally and case-sensitively, so "Label" and "label" are
            // different keys.
            if (string.Equals(Key, other.Key))
            {
                return string.Equals(Value, other.Value);
            }
            return false;
        }
    }
}
