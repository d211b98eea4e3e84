/*
 * Mutable generic name and value pair; the parameterless constructor leaves both at their type
 * defaults.
 */
namespace Renravel.Common.Collection
{
    public sealed class NameValuePair<TName, TValue>
    {
        public TName Name { get; set; }

        public TValue Value { get; set; }

        public NameValuePair()
        {}

        public NameValuePair(TName name, TValue value)
        {
            Name = name;
            Value = value;
        }
    }
}
