/*
 * An immutable value that pairs a source identifier with a replacement identifier, used to say
 * that one identifier is overridden by another. Empty is the default struct value, whose two
 * identifiers are both null. Equality, the == and != operators and the hash code are all based on
 * the same two identifiers.
 */
namespace MiriRa.Entity {
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using System.Runtime.CompilerServices;

    public struct OverrideMapping {
        /// <summary>
        /// Never assigned, so it keeps the default value with both identifiers null. Empty returns
        /// it.
        /// </summary>
        private static readonly OverrideMapping empty;

        private readonly Identifier fromId;
        private readonly Identifier toId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static OverrideMapping() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OverrideMapping(Identifier fromId, Identifier toId) : this() {
            Guard.NullArgument(fromId, nameof(fromId));
            Guard.NullArgument(toId, nameof(toId));

            this.fromId = fromId;
            this.toId = toId;
        }

        public static OverrideMapping Empty {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return empty;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(OverrideMapping left, OverrideMapping right) {
            return left.Equals(right);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(OverrideMapping left, OverrideMapping right) {
            return !left.Equals(right);
        }

        public Identifier FromId {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return fromId;
            }
        }

        public Identifier ToId {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return toId;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(OverrideMapping other) {
            // The two-argument Equals here is the static object.Equals, so two null identifiers
            // count as equal. As a result, Empty equals any mapping whose two identifiers are
            // null.
            return Equals(fromId, other.fromId) && Equals(toId, other.toId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other) {
            if (other == null) { return false; }

            // A boxed OverrideMapping compares by its identifiers; an object of any other type
            // gives false.
            return other is OverrideMapping && Equals((OverrideMapping) other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode() {
            // Combines the two hashes with the multiplier 397 and XOR, counting a null identifier
            // as 0. For Empty this gives (0 * 397) ^ 0 = 0.
            return ((fromId != null ? fromId.GetHashCode() : 0) * 397) ^ (toId != null ? toId.GetHashCode() : 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() {
            return $"FromId: {FromId}, ToId: {ToId}";
        }
    }
}
