/*
 * ListSubsetItem is an immutable pair of a position and an arbitrary value, compared by both.
 * Empty is the default instance, with index 0 and a null value.
 */
namespace Debugging
{
    public struct ListSubsetItem
    {
        private static readonly ListSubsetItem empty;

        private readonly int index;
        private readonly object value;

        public static ListSubsetItem Empty
        {
            get { return empty; }
        }

        public int Index
        {
            get { return index; }
        }

        public object Value
        {
            get { return value; }
        }

        public ListSubsetItem(int index, object value)
        {
            this.index = index;
            this.value = value;
        }

        public static bool operator ==(ListSubsetItem left, ListSubsetItem right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ListSubsetItem left, ListSubsetItem right)
        {
            return !left.Equals(right);
        }

        public bool Equals(ListSubsetItem other)
        {
            // The static object.Equals handles null values and otherwise calls the value's own
            // Equals, so two boxed 5s compare equal.
            return index == other.index && Equals(value, other.value);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            return other is ListSubsetItem && Equals((ListSubsetItem)other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // For index 2 and a null value the hash is 2 * 397 ^ 0 = 794. The unchecked block
                // lets large indexes wrap instead of throwing.
                return (index * 397) ^ (value != null ? value.GetHashCode() : 0);
            }
        }
    }
}
