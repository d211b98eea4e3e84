/*
 * Holds a value under a dot-separated path, with value equality and XML conversion through
 * ValueSerializer. ToXml writes a Variable element with a Path attribute and the serialized value
 * as a child. FromXml reads the path back and passes the same element to
 * ValueSerializer.Deserialize. A value of type Undefined marks a variable with no value.
 */
using System.Linq;
using System.Xml.Linq;

namespace Debugging
{
    public struct Variable
    {
        /// <summary>
        /// Never assigned, so this is the default struct, with a null path and a null value.
        /// </summary>
        private static readonly Variable EmptyVariable;

        public static Variable Empty
        {
            get { return EmptyVariable; }
        }

        public string Name
        {
            // Returns the last path segment, so "a.b.c" gives "c"; it throws when VariablePath is
            // null, as in Empty.
            get { return VariablePath.Split('.').LastOrDefault(); }
        }

        public string VariablePath { get; private set; }

        public object Value { get; private set; }

        public bool IsUndefined
        {
            get { return Value is Undefined; }
        }

        public Variable(string variablePath, object value)
            : this()
        {
            VariablePath = variablePath;
            Value = value;
        }

        public static bool operator ==(Variable left, Variable right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Variable left, Variable right)
        {
            return !left.Equals(right);
        }

        public static Variable CreateUndefined(string variableName)
        {
            return new Variable(variableName, Undefined.Value);
        }

        public override string ToString()
        {
            return string.Format("Path: {0}, IsUndefined: {1}, Value: {2}", VariablePath, IsUndefined, Value);
        }

        public bool Equals(Variable other)
        {
            // Paths compare by ordinal string equality and values by object.Equals, so two Empty
            // variables are equal.
            return string.Equals(VariablePath, other.VariablePath) && object.Equals(Value, other.Value);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }
            return other is Variable && Equals((Variable)other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null part hashes as zero; multiplying the path hash by 397 before the XOR
                // keeps path and value from cancelling symmetrically.
                return ((VariablePath != null ? VariablePath.GetHashCode() : 0) * 397) ^ (Value != null ? Value.GetHashCode() : 0);
            }
        }

        internal static Variable FromXml(XElement element)
        {
            XElement variableElement = element;
            // Accepts either the Variable element itself or a parent holding one; a parent with no
            // Variable child makes the attribute read below throw.
            if (element.Name != "Variable")
            {
                variableElement = element.Element("Variable");
            }
            string path = (string)variableElement.Attribute("Path");
            object value = ValueSerializer.Deserialize(variableElement);
            return new Variable(path, value);
        }

        /// <summary>
        /// startIndex and count are handed to the value serializer to pick which items of a
        /// collection value are written.
        /// </summary>
        internal XElement ToXml(int startIndex = 0, int count = ValueSerializer.DEFAULT_ENUMERABLE_COUNT)
        {
            XElement variableElement = new XElement("Variable", new XAttribute("Path", VariablePath));
            XElement valueElement = ValueSerializer.Serialize(Value, startIndex, count);
            variableElement.Add(valueElement);
            return variableElement;
        }
    }
}
